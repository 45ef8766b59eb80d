public static class LeaderboardUtils
{
	/// <summary>
	/// Whether score is strictly better than reference under the sorting.
	/// </summary>
	public static bool IsScoreBetter(LeaderboardSorting sorting, int score, int reference)
	{
		return (sorting == LeaderboardSorting.Ascending) ? score < reference : score > reference;
	}
}
