/// <summary>
/// Order a leaderboard ranks its scores in: descending or ascending.
/// </summary>
public enum LeaderboardSorting
{
	Descending,
	Ascending,
}
