/// <summary>
/// The big Go button; the screen that shows it listens to its button.
/// </summary>
public class GUIPiece_CommonGoButton : GUIPiece
{
	public GUIButton button;
}
