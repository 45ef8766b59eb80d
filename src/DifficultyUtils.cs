public static class DifficultyUtils
{
	/// <summary>
	/// Values that name no difficulty read as Easy.
	/// </summary>
	public static Difficulty DifficultyFromInt(int value)
	{
		return (value == (int)Difficulty.Hard) ? Difficulty.Hard : Difficulty.Easy;
	}
}
