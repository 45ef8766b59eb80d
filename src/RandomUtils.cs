/// <summary>
/// The seed a restarted run begins from.
/// </summary>
public static class RandomUtils
{
	private static int s_initialSeed;

	public static int InitialSeed
	{
		get { return s_initialSeed; }
		set { s_initialSeed = value; }
	}
}
