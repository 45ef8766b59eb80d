using UnityEngine;

/// <summary>
/// A second-chance booster on the dead screen: its icon, and the count owned or its cost.
/// </summary>
public class GUIElement_GameBooster : GUIElement_Base
{
	public GUIButton button;
	public UISprite iconSprite;
	public UILabel countLabel;
	public UILabel costLabel;

	private Item_Booster m_boosterItem;

	public Item_Booster BoosterItem
	{
		get { return m_boosterItem; }
		set
		{
			m_boosterItem = value;
			iconSprite.spriteName = m_boosterItem.iconName;
			bool isOwned = m_boosterItem.CurrentCount > 0;
			countLabel.gameObject.SetActive(isOwned);
			costLabel.gameObject.SetActive(!isOwned);
			countLabel.text = m_boosterItem.CurrentCount.ToString();
			costLabel.text = m_boosterItem.CurrentCost.ToString("N0");
		}
	}
}
