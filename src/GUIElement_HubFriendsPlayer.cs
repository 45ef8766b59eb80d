using UnityEngine;

/// <summary>
/// A player on the profile's friends tab: avatar, name, rank and stars. Selecting a friend shows
/// its remove button; the local player has none.
/// </summary>
public class GUIElement_HubFriendsPlayer : GUIElement_Base
{
	public GUIButton selectToggleButton;
	public GUIButton removeButton;
	public UISprite avatarSprite;
	public UILabel nameLabel;
	public UILabel rankLabel;
	public UILabel starCountLabel;

	private OnlinePlayer m_player;
	private bool m_isSelected;

	public OnlinePlayer Player { get { return m_player; } }

	public bool IsLocalPlayer { get { return m_player == OnlineManager.Instance.Player; } }

	public bool IsSelected
	{
		get { return m_isSelected; }
		set
		{
			m_isSelected = value && !IsLocalPlayer;
			selectToggleButton.IsSelected = m_isSelected;
			removeButton.gameObject.SetActive(m_isSelected);
		}
	}

	public void Setup(OnlinePlayer player)
	{
		m_player = player;

		Item avatar = ItemManager.Instance.GetItem("avatar", player.avatar);
		if (avatar)
		{
			avatarSprite.spriteName = avatar.iconName;
		}
		nameLabel.text = string.IsNullOrEmpty(player.name) ? SaveGameManager.DefaultPlayerName : player.name;
		rankLabel.text = player.rank.ToString();
		starCountLabel.text = player.stars.ToString();
	}

	/// <summary>
	/// The local player first, then by rank, stars and name.
	/// </summary>
	public int CompareTo(GUIElement_HubFriendsPlayer other)
	{
		if (IsLocalPlayer != other.IsLocalPlayer)
		{
			return IsLocalPlayer ? -1 : 1;
		}
		if (m_player.rank != other.m_player.rank)
		{
			return other.m_player.rank.CompareTo(m_player.rank);
		}
		if (m_player.stars != other.m_player.stars)
		{
			return other.m_player.stars.CompareTo(m_player.stars);
		}
		return string.Compare(m_player.name, other.m_player.name, System.StringComparison.OrdinalIgnoreCase);
	}
}
