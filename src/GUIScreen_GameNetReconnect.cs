using UnityEngine;

/// <summary>
/// Shown when a multiplayer run lost its connection. If the client is connected again within the
/// timeout the game goes on to the restart; otherwise, or on cancel, the client and any hosted game
/// are shut and the restart takes the player back to the versus screen.
/// </summary>
public class GUIScreen_GameNetReconnect : GUIScreen
{
	public GUIButton cancelButton;
	public float reconnectTimeout = 10f;

	private void GiveUp()
	{
		Singleton<NetClient>.Instance.Disconnect();
		Singleton<NetServer>.Instance.Shutdown();
		GUIScreenManager.SetScreen<GUIScreen_GameRestart>();
	}

	private void OnCancelButtonClicked(GUIButton button)
	{
		GiveUp();
	}

	//--- GUIScreen ---
	public override void OnUpdate()
	{
		base.OnUpdate();

		if (IsTransitioning)
		{
			return;
		}

		if (Singleton<NetClient>.Instance.IsConnected)
		{
			GUIScreenManager.SetScreen<GUIScreen_GameRestart>();
		}
		else if (TimeSinceOpen >= reconnectTimeout)
		{
			GiveUp();
		}
	}

	public override bool OnBack()
	{
		GiveUp();
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		cancelButton.Clicked += OnCancelButtonClicked;
	}
}
