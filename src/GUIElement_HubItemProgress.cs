using UnityEngine;

/// <summary>
/// A location or item with the stars won out of its stars, on the profile's challenges tab; its
/// button leads to it.
/// </summary>
public class GUIElement_HubItemProgress : GUIElement_Base
{
	public GUIButton button;
	public UISprite iconSprite;
	public UILabel nameLabel;
	public PrefabReference starRef;

	private Item m_item;

	public Item Item
	{
		get { return m_item; }
		set
		{
			m_item = value;
			iconSprite.spriteName = m_item.iconName;
			GUIUtils.SetTerm(nameLabel, m_item.displayName);
			starRef.GetInstance<GUIElement_CommonStar>().Setup(m_item.CurrentStars, m_item.MaxStars);
		}
	}
}
