using UnityEngine;

/// <summary>
/// The multiplayer round's challenge, with a marker that stays up over the pause screen.
/// </summary>
public class GUIPiece_GameNetChallenge : GUIPiece
{
	public UISprite iconSprite;
	public UILabel descriptionLabel;
	public GUITransition pauseTransition;

	public void ShowChallenge(Challenge challenge)
	{
		iconSprite.spriteName = challenge.IconName;
		GUIUtils.SetTerm(descriptionLabel, challenge.Description);
		Show();
		pauseTransition.SnapHide();
	}

	public void ShowPauseTransition()
	{
		if (IsShowing)
		{
			pauseTransition.Show();
		}
	}

	public void HidePauseTransition()
	{
		pauseTransition.Hide();
	}
}
