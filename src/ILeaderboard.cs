/// <summary>
/// A list of scores, best first under its Sorting: the save game's own, or one of the server's.
/// </summary>
public interface ILeaderboard
{
}
