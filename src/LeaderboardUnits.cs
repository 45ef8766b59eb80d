/// <summary>
/// Unit a leaderboard score is counted in: points or metres.
/// </summary>
public enum LeaderboardUnits
{
	Point,
	Metre,
}
