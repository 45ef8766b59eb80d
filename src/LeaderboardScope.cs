/// <summary>
/// Whose scores a leaderboard covers: friends only, or everyone globally.
/// </summary>
public enum LeaderboardScope
{
	Friends,
	Global,
}
