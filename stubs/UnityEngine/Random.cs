// Stand-in for Unity's Random: a seeded System.Random, so that runs repeat. The seed is the GAME_RANDOM_SEED
// environment variable (default 12345), so two copies of the game can differ. Range(int, int) excludes max,
// Range(float, float) includes it.
namespace UnityEngine
{
	public static class Random
	{
		internal const int DefaultSeed = 12345;
		internal const string SeedVariable = "GAME_RANDOM_SEED";

		private static System.Random s_random;
		private static int s_seed;

		static Random() { Reset(); }

		public static int seed { get { return s_seed; } }

		public static float value { get { return (float)s_random.NextDouble(); } }

		public static int Range(int min, int max)
		{
			if (min >= max) { return min; }
			return s_random.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)s_random.NextDouble() * (max - min);
		}

		internal static void Reset()
		{
			int seed;
			if (!int.TryParse(System.Environment.GetEnvironmentVariable(SeedVariable), out seed)) { seed = DefaultSeed; }
			s_seed = seed;
			s_random = new System.Random(seed);
		}
	}
}
