/// <summary>
/// Two difficulty levels, Easy and Hard, as carried by leaderboard entries.
/// </summary>
public enum Difficulty
{
	Easy,
	Hard,
}
