/// <summary>
/// The seed a restarted run begins from.
/// </summary>
public static class RandomUtils
{
	public static int InitialSeed;
}
