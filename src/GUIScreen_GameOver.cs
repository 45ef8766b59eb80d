using UnityEngine;

/// <summary>
/// After a finished run with no objective to finalise: the score, the coins won and the best
/// score. Restart plays again; Home (or Back) goes back through the restart screen; Photos opens
/// the album.
/// </summary>
public class GUIScreen_GameOver : GUIScreen
{
	public UILabel scoreLabel;
	public UILabel coinsLabel;
	public UILabel bestScoreLabel;
	public GameObject newBestObject;
	public GUIButton restartButton;
	public GUIButton homeButton;
	public GUIButton photosButton;

	private void OnButtonClicked(GUIButton button)
	{
		if (button == restartButton)
		{
			Mission.Instance.Restart();
		}
		else if (button == homeButton)
		{
			GUIScreenManager.SetScreen<GUIScreen_GameRestart>();
		}
		else if (button == photosButton)
		{
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_HubPhotos>(), "photos");
		}
	}

	//--- GUIScreen ---
	public override void OnOpening()
	{
		base.OnOpening();

		Mission mission = Mission.Instance;
		scoreLabel.text = mission.Score.ToString("N0");
		coinsLabel.text = mission.CoinCount.ToString("N0");

		SaveGameLeaderboard leaderboard = SaveGameManager.GetLeaderboard(mission.MissionId);
		int bestScore = (leaderboard != null && leaderboard.EntryCount > 0) ? leaderboard.GetEntry(0).Score : mission.Score;
		bestScoreLabel.text = bestScore.ToString("N0");
		newBestObject.SetActive(mission.HasLeaderboard && bestScore == mission.Score);

		restartButton.gameObject.SetActive(mission.AllowRestart);
		photosButton.gameObject.SetActive(ScreenshotManager.Instance.ScreenshotCount > 0);
	}

	public override bool OnBack()
	{
		GUIScreenManager.SetScreen<GUIScreen_GameRestart>();
		return true;
	}

	protected override void Awake()
	{
		base.Awake();

		restartButton.Clicked += OnButtonClicked;
		homeButton.Clicked += OnButtonClicked;
		photosButton.Clicked += OnButtonClicked;
	}
}
