using UnityEngine;

/// <summary>
/// The second-chance booster the player holds for the run, shown only when one can be used.
/// </summary>
public class GUIPiece_GameBooster : GUIPiece
{
	public UISprite iconSprite;
	public UILabel countLabel;

	public void ShowIfNeeded()
	{
		Mission mission = Mission.Instance;
		if (mission && mission.AllowSecondChanceItem && !mission.HasUsedSecondChance)
		{
			foreach (Item_Booster booster in mission.secondChanceBoosters)
			{
				if (booster.CurrentCount > 0)
				{
					iconSprite.spriteName = booster.iconName;
					countLabel.text = booster.CurrentCount.ToString();
					Show();
					return;
				}
			}
		}
		Hide();
	}
}
