/*
 * Shows one challenge. Setting Challenge fills in the icon and description once. The fill amount
 * and the complete marker are read again from the challenge every frame, so progress made while
 * the element is showing appears without the challenge being set again.
 */
using UnityEngine;

/// <summary>
/// A challenge with its icon, description and progress.
/// </summary>
public class GUIElement_HubChallenge : GUIElement_Base
{
	public UISprite iconSprite;
	public UILabel descriptionLabel;
	public UISprite progressSprite;
	public GameObject completeObject;

	private Challenge m_challenge;

	public Challenge Challenge
	{
		get { return m_challenge; }
		set
		{
			m_challenge = value;
			iconSprite.spriteName = m_challenge.IconName;
			GUIUtils.SetTerm(descriptionLabel, m_challenge.Description);
			UpdateProgress();
		}
	}

	private void UpdateProgress()
	{
		progressSprite.fillAmount = m_challenge.CompletionRatio;
		completeObject.SetActive(m_challenge.IsComplete);
	}

	void Update()
	{
		// Nothing is refreshed until a challenge has been assigned.
		if (m_challenge)
		{
			UpdateProgress();
		}
	}
}
