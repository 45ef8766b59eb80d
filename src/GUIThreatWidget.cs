/*
 * Holds a glow sprite reference for other code to drive.
 */
using UnityEngine;

public class GUIThreatWidget : MonoBehaviour {
	public UISprite glow;
}
