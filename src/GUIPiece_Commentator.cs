/// <summary>
/// The commentator character beside the speech bubbles.
/// </summary>
public class GUIPiece_Commentator : GUIPiece
{
}
