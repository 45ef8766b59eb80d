/*
 * Every frame while showing and connected, puts the name of the local player's held powerup in the
 * label, or clears it when none is found.
 */
using UnityEngine;

/// <summary>
/// Names the powerup the local player holds in a multiplayer run.
/// </summary>
public class GUIPiece_GameNetPowerupLabels : GUIPiece
{
	public UILabel powerupLabel;

	public void Reset()
	{
		powerupLabel.text = string.Empty;
	}

	void Update()
	{
		NetClient client = Singleton<NetClient>.Instance;
		// Returning early keeps the label's last text while the piece is hidden or the client is
		// disconnected.
		if (!IsShowing || !client || !client.IsConnected)
		{
			return;
		}

		BlackboardPlayer player = client.ClientBlackboard.GetLocalPlayer();
		Powerup powerup = (player != null) ? Singleton<PowerupManager>.Instance.FindPowerup(player.powerupName) : null;
		if (powerup)
		{
			GUIUtils.SetTerm(powerupLabel, powerup.displayName);
		}
		else
		{
			powerupLabel.text = string.Empty;
		}
	}
}
