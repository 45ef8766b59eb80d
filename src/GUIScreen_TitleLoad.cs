/*
 * Chooses where the game goes after the title load, advancing one step per frame. It runs only
 * while no transition, ad or gift piece is showing and a Location instance exists. In auto-start
 * missions it begins the mission, fading the hub background out first. Otherwise it picks the
 * first pending item in priority order, and once nothing is pending it synchronises the save game
 * and opens the title screen.
 */
using UnityEngine;

public class GUIScreen_TitleLoad : GUIScreen {

	// Constants

	public const string AdZoneId = "title";
	public const string CreditsShownForStarsKey = "credits_shown_for_stars";


	// GUIScreen_TitleLoad implementation

	public bool ShouldOpenOnRestart() {
		return InternalShouldOpenOnRestart();
	}

	public void ShowAndTransitionToHub() {
		GUIScreenManager.SetScreen<GUIScreen_TitleLoad>();
		// Set after SetScreen, because OnOpening clears this flag.
		m_shouldAutomaticallyOpenHub = true;
	}


	// GUIScreen overrides

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget) {
		currentTarget.pos = Mission.Instance.StartPos;
		currentTarget.ApplySettings(GUIScreen.Get<GUIScreen_Title>().cameraTargetSettings);
		return true;
	}

	public override void OnOpening() {
		base.OnOpening();

		// During a connected net game, points are shown in place of the title.
		if (NetClient.Instance.IsConnected && NetClient.Instance.ClientBlackboard.IsInGame) {
			GUIPiece.Get<GUIPiece_GameNetPoints>().Show();
			Title.Hide();
		} else {
			Title.Show(true);
		}

		if (PlayerPrefs.GetInt("has_shown_intro") != 0) {
			// actually has shown intro or skipped
			GUIScreen.Get<GUIScreen_Tutorials>().HasShownIntro = true;
		}

		m_transitionTimer = 0.0f;
		m_loadMissionAfterFadeIn = false;
		m_shouldAutomaticallyOpenHub = false;
		m_hasShownAd = false;
	}

	public override void OnClosing() {
		base.OnClosing();
	}

	public override void OnUpdate() {
		base.OnUpdate();

		if (!IsTransitioning && Location.Instance && !AdManager.IsShowingAd && !GUIPiece.Get<GUIPiece_Gift>().IsShowing) {
			UpdateTransitionToNextScreen();
		}
	}


	// Private methods

	private bool InternalShouldOpenOnRestart() {
		// open title by default
		AdManager.CacheAd(AdZoneId);
		return true;
	}

	private void UpdateTransitionToNextScreen() {
		TutorialManager.Instance.UpdateSkippedPageSets();

		// If the hub background is visible, it is snapped away and a fade-in starts. The mission
		// begins once that fade stops running; without the background it begins at once.
		if (Mission.Instance.StartAutomatically) {
			if (!m_loadMissionAfterFadeIn && GUIPiece.Get<GUIPiece_HubScreenBackground>().IsShowing) {
				m_loadMissionAfterFadeIn = true;
				GUIPiece.Get<GUIPiece_HubScreenBackground>().SnapHide();
				ScreenTransitionManager.Instance.FadeIn();
			}

			if (!m_loadMissionAfterFadeIn || !ScreenTransitionManager.Instance.IsRunning) {
				Mission.Instance.Begin();
			}
		} else {
			if (NotificationManager.CanOpenDeepLink()) {
				NotificationManager.OpenNextDeepLink();
			} else if (AdManager.HasPendingRewards()) {
				GUIScreen.Get<GUIScreen_HubGift>().ShowPendingAdRewards(false);
			} else if (GUIScreen.Get<GUIScreen_HubGift>().HasPendingRewards()) {
				GUIScreen.Get<GUIScreen_HubGift>().ShowPendingRewards();
			} else if (GUIScreen.Get<GUIScreen_AccountLinkConflict>().ShouldShow) {
				GUIScreenManager.PushScreen<GUIScreen_AccountLinkConflict>();
			} else if (GUIScreen.Get<GUIScreen_SaveGameConflict>().ShouldShow) {
				GUIScreenManager.PushScreen<GUIScreen_SaveGameConflict>();
				// Only this branch returns before the closing FadeIn call.
				return;
			} else if (GUIScreen.Get<GUIScreen_Tutorials>().HasNewTutorials) {
				// The timer grows only on frames that reach this branch, so tutorials are pushed
				// after 3 s of it by default.
				m_transitionTimer += Time.deltaTime;
				if (m_transitionTimer > tutorialShowDelay) {
					GUIScreenManager.PushScreen<GUIScreen_Tutorials>();
				}
			} else if (!GUIScreen_Rank.CanSkipScreen()) {
				GUIScreen_Rank.Show();
			} else if (GUIScreen.Get<GUIScreen_Rating>().ShouldShow) {
				// Rating is stacked on top of the title screen, so popping the rating screen lands
				// on the title.
				GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_Rating>(), GUIScreen.Get<GUIScreen_Title>());
			} else if (ChallengeManager.Instance.HasAllStars && SaveGameManager.GetProperty(CreditsShownForStarsKey) < ChallengeManager.Instance.TotalMaxStars) {
				SaveGameManager.SetProperty(CreditsShownForStarsKey, ChallengeManager.Instance.TotalMaxStars);
				MissionManager.Instance.StartTemporaryMission(MissionManager.Instance.creditsMission);
			} else if (m_shouldAutomaticallyOpenHub) {
				// Waits until the screen has been open autoShowHubDelay seconds (1 s by default).
				if (TimeSinceOpen >= autoShowHubDelay) {
					GUIScreen.Get<GUIScreen_Hub>().TransitionFromTitle(null, string.Empty);
				}
			} else if (!m_hasShownAd && AdManager.CanShowAd(AdZoneId)) {
				m_hasShownAd = true;
				AdManager.ShowAd(AdZoneId, null);
			} else {
				// Try syncronising here since we are in the main screen
				SaveGameManager.Synchronise (false);
				GUIScreenManager.SetScreen<GUIScreen_Title>();
			}
		}

		// Called on every frame this method runs, except in the save-conflict branch.
		ScreenTransitionManager.Instance.FadeIn();
	}

	public float tutorialShowDelay = 3.0f;
	public float autoShowHubDelay = 1.0f;

	private bool m_loadMissionAfterFadeIn;
	private bool m_shouldAutomaticallyOpenHub;
	private bool m_hasShownAd;
	private float m_transitionTimer;
}
