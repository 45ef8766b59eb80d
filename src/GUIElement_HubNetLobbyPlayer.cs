/*
 * Draws one versus-lobby slot from a BlackboardPlayer that the caller passes in; the slot itself
 * keeps only the player's uid. Colours and the ping icon change only when UpdateColours and
 * UpdatePingState are called. Whether the slot is the local player is looked up again on every
 * call, from the connected NetClient's blackboard.
 */
using UnityEngine;

/// <summary>
/// A player slot in the versus lobby: the player's avatar, name, readiness and connection; a
/// PlayerUID of 0 is an empty slot.
/// </summary>
public class GUIElement_HubNetLobbyPlayer : GUIElement_Base
{
	public GUIButton button;
	public UISprite avatarSprite;
	public UILabel nameLabel;
	public UISprite backgroundSprite;
	public GameObject waitingObject;
	public UISprite pingSprite;

	public Color localPlayerColour = Color.yellow;
	public Color otherPlayerColour = Color.white;
	public Color lostPlayerColour = Color.grey;
	public Color emptyColour = new Color(1f, 1f, 1f, 0.5f);
	public string pingLowSpriteName = "ping_low";
	public string pingMediumSpriteName = "ping_medium";
	public string pingHighSpriteName = "ping_high";

	private int m_playerUID;

	public int PlayerUID
	{
		get { return m_playerUID; }
		set
		{
			m_playerUID = value;
			// Only uid 0 clears the name and avatar sprite; any other uid leaves both for the
			// caller to fill in.
			if (m_playerUID == 0)
			{
				PlayerName = string.Empty;
				avatarSprite.spriteName = string.Empty;
			}
		}
	}

	public string PlayerName
	{
		get { return nameLabel.text; }
		set { nameLabel.text = value; }
	}

	public bool IsLocalPlayer
	{
		get
		{
			NetClient client = Singleton<NetClient>.Instance;
			// Without a client, or with one that is not connected, no slot counts as the local
			// player.
			if (m_playerUID == 0 || !client || !client.IsConnected)
			{
				return false;
			}
			BlackboardPlayer localPlayer = client.ClientBlackboard.GetLocalPlayer();
			return localPlayer != null && localPlayer.uid == m_playerUID;
		}
	}

	public bool IsWaiting
	{
		set { waitingObject.SetActive(value); }
	}

	public void UpdateColours(BlackboardPlayer player)
	{
		// The first matching case wins: no player gives the empty colour, any state other than
		// Connected (Negotiating included) gives the lost colour, and otherwise the local and
		// other colours are chosen by IsLocalPlayer.
		if (player == null)
		{
			backgroundSprite.color = emptyColour;
		}
		else if (player.connectionState != BlackboardPlayer.ConnectionState.Connected)
		{
			backgroundSprite.color = lostPlayerColour;
		}
		else
		{
			backgroundSprite.color = IsLocalPlayer ? localPlayerColour : otherPlayerColour;
		}
	}

	public void UpdatePingState(BlackboardPlayer player)
	{
		// The ping icon is hidden for an empty slot and for the local player, since there is
		// nothing to measure against yourself.
		pingSprite.gameObject.SetActive(player != null && !IsLocalPlayer);
		if (player == null)
		{
			return;
		}

		switch (player.pingState)
		{
			case BlackboardPlayer.PingState.Low:
				pingSprite.spriteName = pingLowSpriteName;
				break;
			case BlackboardPlayer.PingState.Medium:
				pingSprite.spriteName = pingMediumSpriteName;
				break;
			// Covers High and any value outside the enum.
			default:
				pingSprite.spriteName = pingHighSpriteName;
				break;
		}
	}
}
