/// <summary>
/// A run for one player on this device: it spawns once loaded, pauses on the pause screen, and a
/// caught player goes to the dead screen for a second chance.
/// </summary>
public class Mission_Singleplayer : Mission
{
	protected override void OnGameLoaded()
	{
		base.OnGameLoaded();
		InvokeSpawnPlayer();
	}

	protected override void OnPlayerSpawned()
	{
		base.OnPlayerSpawned();
		GUIScreenManager.SetScreen<GUIScreen_Game>();
	}

	protected override void OnPlayerKilled()
	{
		base.OnPlayerKilled();
		GUIScreenManager.PushScreen<GUIScreen_GameDead>();
	}

	protected override void OnPauseMission()
	{
		base.OnPauseMission();
		if (GUIScreen.Get<GUIScreen_Game>().IsOpen)
		{
			GUIScreenManager.PushScreen<GUIScreen_GamePause>();
		}
	}

	protected override void OnResumeMission()
	{
		base.OnResumeMission();
		if (GUIScreen.Get<GUIScreen_GamePause>().IsOpen)
		{
			GUIScreenManager.PopScreen();
		}
	}
}
