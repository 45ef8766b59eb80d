using System;
using UnityEngine;

/// <summary>
/// A pool of commentator lines; each Speak says one at random, never the same line twice in a row.
/// </summary>
[Serializable]
public class CommentMessageBag
{
	public CommentMessage[] messages;

	private int m_lastIndex = -1;

	public void Speak()
	{
		if (messages == null || messages.Length == 0 || !CommentManager.Instance)
		{
			return;
		}

		int index = UnityEngine.Random.Range(0, messages.Length);
		if (index == m_lastIndex && messages.Length > 1)
		{
			index = (index + 1) % messages.Length;
		}
		m_lastIndex = index;

		CommentManager.Instance.ShowMessages(new CommentMessage[] { messages[index] }, false);
	}
}
