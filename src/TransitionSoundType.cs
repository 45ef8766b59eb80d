/// <summary>
/// Which show and hide sounds a GUITransition plays; SoundManager's transition sounds are indexed
/// by it.
/// </summary>
public enum TransitionSoundType
{
	None,
	Window,
	Button,
	Label,
}
