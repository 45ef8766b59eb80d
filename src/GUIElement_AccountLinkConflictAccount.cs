using UnityEngine;

/// <summary>
/// One account of a player in a link conflict; the account that would move is struck out.
/// </summary>
public class GUIElement_AccountLinkConflictAccount : GUIElement_Base
{
	public UISprite iconSprite;
	public UILabel nameLabel;
	public GameObject strikeOutObject;

	public void Setup(string accountName, string iconName, bool isStruckOut)
	{
		nameLabel.text = accountName;
		iconSprite.spriteName = iconName;
		strikeOutObject.SetActive(isStruckOut);
	}
}
