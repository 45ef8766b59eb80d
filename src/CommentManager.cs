using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The commentator: shows queued lines one after another in its speech bubble, each for its own
/// duration in real time.
/// </summary>
public class CommentManager : Singleton<CommentManager>
{
	public GUISpeechBubble speechBubble;

	private List<CommentMessage> m_queue = new List<CommentMessage>();
	private CommentMessage m_currentMessage;
	private float m_currentTimeLeft;

	//--- Methods ---
	/// <summary>
	/// With interrupt the current line and the queue are dropped first; otherwise the lines wait
	/// their turn.
	/// </summary>
	public void ShowMessages(IList<CommentMessage> messages, bool interrupt)
	{
		if (interrupt)
		{
			m_queue.Clear();
			m_currentMessage = null;
		}

		if (messages != null)
		{
			m_queue.AddRange(messages);
		}

		if (m_currentMessage == null)
		{
			ShowNextMessage();
		}
	}

	public void Hide()
	{
		m_queue.Clear();
		m_currentMessage = null;
		if (speechBubble)
		{
			speechBubble.HideSpeech(true);
		}
	}

	/// <summary>
	/// A run begins again. No line depends on the number of runs, so there is nothing to count.
	/// </summary>
	public void IncrementRuns()
	{
	}

	private void ShowNextMessage()
	{
		m_currentMessage = null;
		if (m_queue.Count == 0)
		{
			return;
		}

		m_currentMessage = m_queue[0];
		m_queue.RemoveAt(0);
		m_currentTimeLeft = m_currentMessage.duration;

		if (speechBubble)
		{
			speechBubble.ShowSpeech(m_currentMessage.term, string.Empty);
		}
		if (m_currentMessage.sound)
		{
			SoundManager.Instance.PlaySound(m_currentMessage.sound, SoundGroup.VO);
		}
	}

	//--- MonoBehaviour ---
	private void Update()
	{
		if (m_currentMessage == null)
		{
			return;
		}

		m_currentTimeLeft -= Time.unscaledDeltaTime;
		if (m_currentTimeLeft <= 0f)
		{
			ShowNextMessage();
		}
	}
}
