using UnityEngine;

/// <summary>
/// A button that switches the game to its language before its Clicked handlers run.
/// </summary>
public class GUIButton_Language : GUIButton
{
	public string languageName;

	protected override void OnClicked()
	{
		LocManager.SetLanguage(languageName);
	}
}
