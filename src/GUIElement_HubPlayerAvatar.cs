using UnityEngine;

/// <summary>
/// An avatar the player can pick for the profile.
/// </summary>
public class GUIElement_HubPlayerAvatar : GUIElement_Base
{
	public GUIButton button;
	public UISprite iconSprite;

	private Item m_avatar;

	public Item Avatar { get { return m_avatar; } }

	public void Setup(Item avatar)
	{
		m_avatar = avatar;
		iconSprite.spriteName = avatar.iconName;
	}
}
