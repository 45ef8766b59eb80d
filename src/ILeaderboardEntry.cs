/// <summary>
/// Read-only view of one leaderboard row: player, score, icon, category, difficulty.
/// </summary>
public interface ILeaderboardEntry
{
	LeaderboardEntryCategory Category { get; }
	string IconName { get; }
	string PlayerId { get; }
	string PlayerName { get; }
	int Score { get; }
	Difficulty Difficulty { get; }
}
