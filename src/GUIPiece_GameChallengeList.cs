using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The run's challenges: shown for a while when the game screen opens (longer on a first run), and
/// for as long as the pause screen is up.
/// </summary>
public class GUIPiece_GameChallengeList : GUIPiece
{
	public GUIElementList challengeList;
	public float gameShowDuration = 4f;
	public float firstRunGameShowDuration = 8f;

	private bool m_hasRunBefore;
	private float m_hideTimer;

	public void SetChallenges(List<Challenge> challenges, bool hasRunBefore)
	{
		m_hasRunBefore = hasRunBefore;

		challengeList.ClearElements();
		foreach (Challenge challenge in challenges)
		{
			challengeList.AddElement<GUIElement_HubChallenge>().Challenge = challenge;
		}
		challengeList.UpdateElementPositions();
	}

	public void ShowForGame()
	{
		if (challengeList.ElementCount == 0)
		{
			return;
		}
		Show();
		m_hideTimer = m_hasRunBefore ? gameShowDuration : firstRunGameShowDuration;
	}

	public void ShowForPause()
	{
		Show();
		m_hideTimer = 0f;
	}

	void Update()
	{
		if (m_hideTimer > 0f)
		{
			m_hideTimer -= Time.deltaTime;
			if (m_hideTimer <= 0f)
			{
				Hide();
			}
		}
	}
}
