using UnityEngine;

/// <summary>
/// The run's score.
/// </summary>
public class GUIPiece_GameScore : GUIPiece
{
	public UILabel scoreLabel;

	void Update()
	{
		if (IsShowing && Mission.Instance)
		{
			scoreLabel.text = Mission.Instance.Score.ToString("N0");
		}
	}
}
