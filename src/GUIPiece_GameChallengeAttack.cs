using UnityEngine;

/// <summary>
/// The challenge-attack panel: the current challenge with its timer bar, the points a met
/// challenge earned, and an attention marker while a challenge runs.
/// </summary>
public class GUIPiece_GameChallengeAttack : GUIPiece
{
	public GUITransition challengeTransition;
	public UISprite iconSprite;
	public UILabel descriptionLabel;
	public UISprite timerSprite;
	public GUITransition attentionTransition;
	public GUITransition pointsTransition;
	public UILabel pointsLabel;

	public void SetChallenge(Challenge challenge)
	{
		iconSprite.spriteName = challenge.IconName;
		GUIUtils.SetTerm(descriptionLabel, challenge.Description);
		timerSprite.fillAmount = 1f;
		pointsTransition.SnapHide();
		challengeTransition.Show();
		attentionTransition.Show();
	}

	public void HideChallenge()
	{
		challengeTransition.Hide();
		attentionTransition.Hide();
		pointsTransition.Hide();
	}

	public void HideAttention()
	{
		attentionTransition.Hide();
	}

	/// <summary>
	/// The time left, 1 at the start of the challenge and 0 when it runs out.
	/// </summary>
	public void UpdateTimer(float ratio)
	{
		timerSprite.fillAmount = Mathf.Clamp01(ratio);
	}

	public void ShowChallengePoints(int points)
	{
		pointsLabel.text = "+" + points.ToString("N0");
		attentionTransition.Hide();
		pointsTransition.Show();
	}

	public override void Show()
	{
		base.Show();
		// The challenge parts come up with each challenge.
		challengeTransition.SnapHide();
		attentionTransition.SnapHide();
		pointsTransition.SnapHide();
	}
}
