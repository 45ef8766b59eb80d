using UnityEngine;

/// <summary>
/// The coins picked up in the run.
/// </summary>
public class GUIPiece_GameCoinCount : GUIPiece
{
	public UILabel coinLabel;

	void Update()
	{
		if (IsShowing && Mission.Instance)
		{
			coinLabel.text = Mission.Instance.CoinCount.ToString("N0");
		}
	}
}
