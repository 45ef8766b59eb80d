using UnityEngine;

/// <summary>
/// The powerup the local player holds in a multiplayer run; its button uses it on the player in
/// the lead (or the next one when the local player leads).
/// </summary>
public class GUIPiece_GamePowerup : GUIPiece
{
	public UISprite powerupIcon;
	public GUIButton button;

	public void Reset()
	{
		powerupIcon.spriteName = string.Empty;
		button.IsDisabled = true;
	}

	private void OnButtonClicked(GUIButton button)
	{
		if (button.IsDisabled)
		{
			return;
		}

		ClientBlackboard blackboard = Singleton<NetClient>.Instance.ClientBlackboard;
		BlackboardPlayer localPlayer = blackboard.GetLocalPlayer();
		BlackboardPlayer target = null;
		foreach (BlackboardPlayer player in blackboard.Players)
		{
			if (player != localPlayer && (target == null || player.points > target.points))
			{
				target = player;
			}
		}

		if (target != null)
		{
			blackboard.UsePowerup(target.uid);
		}
	}

	void Update()
	{
		NetClient client = Singleton<NetClient>.Instance;
		if (!IsShowing || !client || !client.IsConnected)
		{
			return;
		}

		BlackboardPlayer player = client.ClientBlackboard.GetLocalPlayer();
		Powerup powerup = (player != null) ? Singleton<PowerupManager>.Instance.FindPowerup(player.powerupName) : null;
		powerupIcon.spriteName = powerup ? powerup.iconName : string.Empty;
		button.IsDisabled = !powerup;
	}

	void Awake()
	{
		button.Clicked += OnButtonClicked;
	}
}
