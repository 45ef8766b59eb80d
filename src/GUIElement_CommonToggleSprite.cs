using UnityEngine;

/// <summary>
/// A sprite with an on and an off look (e.g. one filled slot of a booster count).
/// </summary>
public class GUIElement_CommonToggleSprite : GUIElement_Base
{
	public GameObject onObject;
	public GameObject offObject;

	public void SetToggled(bool toggled)
	{
		onObject.SetActive(toggled);
		offObject.SetActive(!toggled);
	}
}
