/// <summary>
/// A swipe made where no widget took the touch, sent to the top screen.
/// </summary>
public enum GUIGestureType
{
	SwipeLeft,
	SwipeRight,
	SwipeUp,
	SwipeDown,
}
