/// <summary>
/// The banner of an online event over the run.
/// </summary>
public class GUIPiece_GameEvent : GUIPiece
{
}
