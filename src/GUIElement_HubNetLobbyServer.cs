using UnityEngine;

/// <summary>
/// A game found on the network; its button joins it.
/// </summary>
public class GUIElement_HubNetLobbyServer : GUIElement_Base
{
	public GUIButton button;
	public UISprite avatarSprite;
	public UILabel nameLabel;

	public string Address { get; private set; }

	public void Setup(NetDiscoveryServer server)
	{
		Address = server.Address;
		Item avatar = ItemManager.Instance.GetItem("avatar", server.AvatarName);
		if (avatar)
		{
			avatarSprite.spriteName = avatar.iconName;
		}
		nameLabel.text = server.ServerName;
	}
}
