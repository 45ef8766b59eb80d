using UnityEngine;

/// <summary>
/// Announces the multiplayer round's challenge over the game; the server keeps the round waiting
/// for TotalShowDuration.
/// </summary>
public class GUIScreen_GameNetChallengeIntro : GUIScreen_GameNetOverlay
{
	public UISprite iconSprite;
	public UILabel descriptionLabel;
	public float showDuration = 3f;

	public float TotalShowDuration { get { return showDuration; } }

	public override void OnOpening()
	{
		base.OnOpening();

		string challengeName = Singleton<NetClient>.Instance.ClientBlackboard.ChallengeName;
		Challenge challenge = Mission.Instance.challenges.Find(c => c.name == challengeName);
		if (challenge)
		{
			iconSprite.spriteName = challenge.IconName;
			GUIUtils.SetTerm(descriptionLabel, challenge.Description);
		}
	}
}
