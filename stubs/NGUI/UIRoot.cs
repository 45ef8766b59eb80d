// Stand-in for NGUI's UIRoot: the top of the UI, scaled so that the screen is manualHeight UI
// units high.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public int activeHeight { get { return manualHeight; } }

	/// <summary>UI units per screen pixel.</summary>
	public float pixelSizeAdjustment { get { return manualHeight / (float)Mathf.Max(1, Screen.height); } }

	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = go ? go.GetComponentInParent<UIRoot>() : null;
		return root ? root.pixelSizeAdjustment : 1f;
	}
}
