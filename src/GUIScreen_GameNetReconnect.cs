using UnityEngine;

/// <summary>
/// Shown when a multiplayer run lost its connection. The client tries again to reach the game it
/// lost, every retryInterval; if it is connected again within the timeout the game goes on to the
/// restart, which takes it back into the match; otherwise, or on cancel, the client and any hosted
/// game are shut and the restart takes the player back to the versus screen.
/// </summary>
public class GUIScreen_GameNetReconnect : GUIScreen
{
	public GUIButton cancelButton;
	public float reconnectTimeout = 10f;
	public float retryInterval = 1f;

	private float m_lastTryTime;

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
		else if (Singleton<NetClient>.Instance.IsReadyToConnect && Time.realtimeSinceStartup >= m_lastTryTime + retryInterval)
		{
			m_lastTryTime = Time.realtimeSinceStartup;
			Singleton<NetClient>.Instance.Reconnect();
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
