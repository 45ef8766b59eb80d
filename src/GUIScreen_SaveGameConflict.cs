/*
 * Fades the screen out while a save-game download reports an ID conflict. Once the fade has
 * finished, no transition is running and delayBeforeResolve seconds have passed, it asks the
 * current download task to resolve the conflict. If that task is no longer current, it returns to
 * the title-load screen instead.
 */
using UnityEngine;

public class GUIScreen_SaveGameConflict : GUIScreen {

	// GUIScreen_SaveGameConflict overrides

	public override void OnOpening() {
		base.OnOpening();

		// Cleared on every opening, so a reopened screen waits for its own new fade before
		// resolving.
		m_hasFadedOut = false;
		Singleton<ScreenTransitionManager>.Instance.FadeOut(OnFadedOut, Mission.Instance.transitionName);
	}

	public override void OnUpdate() {
		base.OnUpdate();

		if (m_hasFadedOut && !IsTransitioning && TimeSinceOpen > delayBeforeResolve) {
			OnlineTask_DownloadSaveGame task = OnlineManager.Instance.CurrentTask as OnlineTask_DownloadSaveGame;
			if (task != null) {
				task.ResolveIdConflict();
			} else {
				GUIScreenManager.SetScreen<GUIScreen_TitleLoad>();
			}
		}
	}


	// GUIScreen_SaveGameConflict implementation

	public GUITransition loadingTransition;
	public float delayBeforeResolve = 2.0f;

	public bool ShouldShow {
		get {
			OnlineTask_DownloadSaveGame task = OnlineManager.Instance.CurrentTask as OnlineTask_DownloadSaveGame;
			return task != null && task.HasIdConflict;
		}
	}

	private void OnFadedOut() {
		m_hasFadedOut = true;
	}

	private bool m_hasFadedOut;
}
