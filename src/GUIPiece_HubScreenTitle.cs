using UnityEngine;

/// <summary>
/// The title of the current hub screen.
/// </summary>
public class GUIPiece_HubScreenTitle : GUIPiece
{
	public UILabel titleLabel;

	public void SetTitleText(string term)
	{
		GUIUtils.SetTerm(titleLabel, term);
	}
}
