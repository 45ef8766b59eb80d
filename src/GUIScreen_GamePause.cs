using UnityEngine;

/// <summary>
/// The run's pause: game time stops while it is open. Resume (or Back) goes on with the run,
/// Restart plays it again and Home ends it.
/// </summary>
public class GUIScreen_GamePause : GUIScreen
{
	public GUIButton resumeButton;
	public GUIButton restartButton;
	public GUIButton homeButton;

	private void OnButtonClicked(GUIButton button)
	{
		if (button == resumeButton)
		{
			Mission.Instance.Resume();
		}
		else if (button == restartButton)
		{
			Mission.Instance.Restart();
		}
		else if (button == homeButton)
		{
			Mission.Instance.End();
		}
	}

	//--- GUIScreen ---
	public override bool UseCameraShake()
	{
		return false;
	}

	public override void OnOpening()
	{
		base.OnOpening();

		TimeScaleManager.SetTimeScale("game_pause", 0f);
		restartButton.gameObject.SetActive(Mission.Instance.AllowRestart);
	}

	public override void OnClosing()
	{
		base.OnClosing();

		TimeScaleManager.SetTimeScale("game_pause", 1f);
	}

	public override bool OnBack()
	{
		Mission.Instance.Resume();
		return true;
	}

	protected override void Awake()
	{
		base.Awake();

		resumeButton.Clicked += OnButtonClicked;
		restartButton.Clicked += OnButtonClicked;
		homeButton.Clicked += OnButtonClicked;
	}
}
