using UnityEngine;

/// <summary>
/// A screen over a versus match's game between its rounds (a round's intro or result). Back does
/// nothing; a pause the server goes to while it shows opens over the game.
/// </summary>
public abstract class GUIScreen_GameNetOverlay : GUIScreen
{
	public override void OnUpdate()
	{
		base.OnUpdate();

		if (!IsTransitioning && Singleton<NetClient>.Instance.ClientBlackboard.ScreenState == BlackboardScreenState.Pause)
		{
			GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GamePause>(), GUIScreen.Get<GUIScreen_Game>());
		}
	}

	public override bool OnBack()
	{
		return true;
	}
}
