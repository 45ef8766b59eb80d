using UnityEngine;

/// <summary>
/// A row of a GUILeaderboard: place, icon, name and score.
/// </summary>
public class GUIElement_LeaderboardEntry : GUIElement_Base
{
	public UILabel placeLabel;
	public UISprite iconSprite;
	public UILabel nameLabel;
	public UILabel scoreLabel;

	public void Setup(int place, ILeaderboardEntry entry)
	{
		placeLabel.text = (entry.Category == LeaderboardEntryCategory.Medal) ? string.Empty : place.ToString();
		iconSprite.spriteName = entry.IconName;
		nameLabel.text = entry.PlayerName;
		scoreLabel.text = entry.Score.ToString("N0");
	}
}
