/*
 * Queues gifts and shows them one at a time. m_current is null exactly when no gift is showing,
 * and ShowGift uses that to decide whether to start at once. Each reward is given when its gift is
 * shown, not when it is dismissed, so a gift skipped with the button has still been given.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Shows gifts one after another; each is given to the player as it is shown. A gift goes after
/// showDuration or when the continue button is pressed; after the last, FinishedShowingGifts.
/// </summary>
public class GUIPiece_Gift : GUIPiece
{
	private class Gift
	{
		public Reward reward;
		public string transactionId;
		public string description;
	}

	public UISprite iconSprite;
	public UILabel descriptionLabel;
	public GUIButton continueButton;
	public float showDuration = 2f;

	public Action FinishedShowingGifts;

	private List<Gift> m_queue = new List<Gift>();
	private Gift m_current;
	/// <summary>
	/// Real seconds the current gift has been on screen.
	/// </summary>
	private float m_timer;

	public void ShowGift(Reward reward, string transactionId, string description)
	{
		m_queue.Add(new Gift() { reward = reward, transactionId = transactionId, description = description });
		if (m_current == null)
		{
			// While a gift is showing, new gifts only join the queue and wait their turn.
			ShowNextGift();
		}
	}

	private void ShowNextGift()
	{
		// Needs a non-empty queue; both callers make sure of that first.
		m_current = m_queue[0];
		m_queue.RemoveAt(0);
		m_timer = 0f;

		m_current.reward.GiveToPlayer(m_current.transactionId);

		iconSprite.spriteName = m_current.reward.iconName;
		// An empty description clears the label instead of looking up a term.
		if (string.IsNullOrEmpty(m_current.description))
		{
			descriptionLabel.text = string.Empty;
		}
		else
		{
			GUIUtils.SetTerm(descriptionLabel, m_current.description);
		}
		Show();
	}

	private void FinishGift()
	{
		// The next gift takes the current one's place without hiding the piece, so
		// FinishedShowingGifts fires only after the last gift.
		if (m_queue.Count > 0)
		{
			ShowNextGift();
			return;
		}

		m_current = null;
		Hide();
		if (FinishedShowingGifts != null)
		{
			FinishedShowingGifts();
		}
	}

	private void OnContinueButtonClicked(GUIButton button)
	{
		if (m_current != null)
		{
			FinishGift();
		}
	}

	void Update()
	{
		if (m_current != null)
		{
			// Unscaled time keeps gifts moving while the game's time scale is 0; with showDuration
			// 2, a gift leaves after 2 real seconds.
			m_timer += Time.unscaledDeltaTime;
			if (m_timer >= showDuration)
			{
				FinishGift();
			}
		}
	}

	void Awake()
	{
		continueButton.Clicked += OnContinueButtonClicked;
	}
}
