using UnityEngine;

/// <summary>
/// The pause button over the run.
/// </summary>
public class GUIPiece_GamePauseToggle : GUIPiece
{
	public GUIButton button;

	private void OnButtonClicked(GUIButton button)
	{
		if (Mission.Instance)
		{
			Mission.Instance.Pause();
		}
	}

	void Awake()
	{
		button.Clicked += OnButtonClicked;
	}
}
