using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The run's score, and the pop-ups of the stunts that add to it: a new one shows at the stunt
/// anchor and moves those still showing up.
/// </summary>
public class GUIPiece_GameScore : GUIPiece
{
	public UILabel scoreLabel;
	public UIWidget stuntAnchor;
	public GUIGameScoreStunt stuntPrefab;
	public int stuntSpacing = 60;

	private List<GUIGameScoreStunt> m_stunts = new List<GUIGameScoreStunt>();

	public void ShowStunt(int points, int combo, string stuntName, bool ignited, GUIGameScoreStunt.PointsAddedCallbackDelegate callback)
	{
		foreach (GUIGameScoreStunt shown in m_stunts)
		{
			shown.AnimateMoveUp(stuntSpacing);
		}

		GUIGameScoreStunt stunt = GUIUtils.Instantiate(stuntPrefab, stuntAnchor);
		stunt.FinishedAnimating = OnStuntFinished;
		stunt.Setup(points, combo, stuntName, ignited, callback);
		stunt.AnimateAddPoints();
		m_stunts.Add(stunt);
	}

	private void OnStuntFinished(GUIGameScoreStunt stunt)
	{
		m_stunts.Remove(stunt);
		Pool.Despawn(stunt.gameObject);
	}

	void Update()
	{
		if (IsShowing && Mission.Instance)
		{
			scoreLabel.text = Mission.Instance.Score.ToString("N0");
		}
	}
}
