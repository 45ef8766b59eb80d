using UnityEngine;

/// <summary>
/// One player's points in a multiplayer run, with the player's name when names are shown; a
/// powerup used on the player flies its icon here.
/// </summary>
public class GUIElement_GameNetPlayerPoints : GUIElement_Base
{
	public UISprite avatarSprite;
	public UILabel pointsLabel;
	public UILabel nameLabel;
	public UISprite powerupSprite;
	public GUITransition powerupTransition;

	public int PlayerUID { get; private set; }

	public void Setup(BlackboardPlayer player, bool showName)
	{
		PlayerUID = player.uid;
		avatarSprite.spriteName = player.GetAvatarIconName();
		pointsLabel.text = player.points.ToString("N0");
		nameLabel.text = player.displayName;
		nameLabel.gameObject.SetActive(showName);
	}

	/// <summary>
	/// Shows the powerup's icon at this player, starting from the icon on the powerup piece.
	/// </summary>
	public void ReceivePowerup(Powerup powerup, UISprite fromIcon)
	{
		powerupSprite.spriteName = powerup.iconName;
		powerupSprite.transform.position = fromIcon.transform.position;
		Go.to(powerupSprite.transform, 0.5f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut));
		powerupTransition.SnapShow();
		powerupTransition.Hide();
	}
}
