/*
 * Shows a prompt asking the player to rate the game, and tracks when it may appear again.
 * ShouldShow requires all of these: the store can be opened, the rank is 4 or more, at least two
 * missions have started since launch, the saved last-rated version is below currentVersion, and
 * the saved countdown has reached zero. Each mission start lowers that countdown and raises an
 * in-memory launch counter. The three buttons are hooked up in OnOpening and unhooked in
 * OnClosing.
 */
using UnityEngine;

public class GUIScreen_Rating : GUIScreen {

	// Constants

	private const int MinRank = 4;
	private const int MinRunsSinceLaunch = 2;
	private const int MinRunsSinceLastRating = 20;

	private const string RunsUntilNextRating = "runs_until_next_rating";
	private const string LastRatedVersionKey = "last_rated_version";


	// GUIScreen_Rating implementation

	public GUIButton okayButton;
	public GUIButton notNowButton;
	public GUIButton noThanksButton;

	public int currentVersion = 1;

	public bool ShouldShow {
		get {
			return StoreManager.Instance && StoreManager.Instance.CanOpenStore &&
				RankManager.Instance.CurrentRank >= MinRank && m_runsSinceLaunch >= MinRunsSinceLaunch &&
					SaveGameManager.GetProperty(LastRatedVersionKey) < currentVersion &&
						SaveGameManager.GetProperty(RunsUntilNextRating) <= 0;
		}
	}

	public override void OnOpening() {
		base.OnOpening();

		okayButton.Clicked += OnButtonClicked;
		notNowButton.Clicked += OnButtonClicked;
		noThanksButton.Clicked += OnButtonClicked;
	}

	public override void OnClosing() {
		base.OnClosing();

		okayButton.Clicked -= OnButtonClicked;
		notNowButton.Clicked -= OnButtonClicked;
		noThanksButton.Clicked -= OnButtonClicked;
	}

	private void OnButtonClicked(GUIButton button) {
		if (button == okayButton) {
			StoreManager.Instance.OpenStore();
			SaveGameManager.SetProperty(LastRatedVersionKey, currentVersion);
		} else if (button == notNowButton) {
			// "Not now" restarts the countdown at 20, so the prompt stays hidden until 20 more
			// missions have started.
			SaveGameManager.SetProperty(RunsUntilNextRating, MinRunsSinceLastRating);
		} else if (button == noThanksButton) {
			SaveGameManager.SetProperty(LastRatedVersionKey, currentVersion);
		}

		Title.Show(false);
		GUIScreenManager.PopScreen();
	}

	private void OnMissionStarted(Mission mission) {
		// The remaining countdown stops at 0 rather than going negative.
		int runsUntilNextRating = SaveGameManager.GetProperty(RunsUntilNextRating);
		if (runsUntilNextRating > 0) {
			SaveGameManager.SetProperty(RunsUntilNextRating, runsUntilNextRating - 1);
		}

		m_runsSinceLaunch++;
	}


	// GUIScreen overrides

	protected override void Awake() {
		base.Awake();

		// Subscribed in Awake rather than OnOpening, so missions are counted while the screen is
		// closed.
		Mission.MissionStarted += OnMissionStarted;
	}

	private int m_runsSinceLaunch;
}
