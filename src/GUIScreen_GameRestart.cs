/*
 * Freezes game time and saves Unity's current random seed into RandomUtils when opened, then waits
 * for the open transition to end and starts a single fade out. When the fade completes, it removes
 * the local human player, stops music, increments the run count and raises ReadyToRestart. Game
 * time resumes when the screen closes.
 */
using System;
using UnityEngine;

public class GUIScreen_GameRestart : GUIScreen
{
	bool m_hasStartedScreenCapture = false;
	public System.Action ReadyToRestart;

	//----
	public override bool UseCameraShake()
	{
		return false;
	}

	//********************************
	public override void OnOpening()
	{
		base.OnOpening();

		TimeScaleManager.SetTimeScale( "game_restart", 0.0f );
		RandomUtils.InitialSeed = UnityEngine.Random.seed;

		m_hasStartedScreenCapture = false;
	}

	//----
	public override void OnClosed()
	{
		base.OnClosed();
		TimeScaleManager.SetTimeScale( "game_restart", 1.0f );
	}

	//----
	public override void OnUpdate()
	{
		base.OnUpdate();

		// The flag makes FadeOut run once per opening, and OnOpening resets it.
		if (!IsTransitioning && !m_hasStartedScreenCapture)
		{
			m_hasStartedScreenCapture = true;
			Singleton<ScreenTransitionManager>.Instance.FadeOut( OnFadedOut, Mission.Instance.transitionName );

		}
	}

	private void OnFadedOut()
	{
		PlayerManager.RemovePlayer( PlayerManager.PlayerType.Human_Local );
		SoundManager.Instance.StopMusic();

		CommentManager.Instance.IncrementRuns();

		// Actually load the mission behind the scenes
		if (ReadyToRestart != null)
		{
			// ReadyToRestart is optional, so it is checked for null before being called.
			ReadyToRestart();
		}
	}
}
