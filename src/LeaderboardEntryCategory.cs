/// <summary>
/// Where a leaderboard row comes from: the server's list, the player's own best, or a mission
/// medal's target score.
/// </summary>
public enum LeaderboardEntryCategory
{
	Online,
	Personal,
	Medal,
}
