using UnityEngine;

/// <summary>
/// Speech lines for an avatar's bubble. Speak says a random line after a delay; the host picks
/// lines for other players with ServerGetSpeechLine.
/// </summary>
public class SpeechBag : MonoBehaviour
{
	public GUISpeechBubble speechBubble;
	public string[] speechTerms;
	public FloatRange delay = new FloatRange(0f, 0f);

	private int m_lastIndex = -1;
	private string m_pendingTerm;
	private float m_speakTime;
	private float m_speakEndTime;

	/// <summary>
	/// True while a line waits for its delay or is still shown.
	/// </summary>
	public bool IsSpeaking
	{
		get { return m_pendingTerm != null || Time.realtimeSinceStartup < m_speakEndTime; }
	}

	//--- Methods ---
	public void Speak()
	{
		Speak(delay.GetRandomValue());
	}

	public void Speak(float delaySeconds)
	{
		m_pendingTerm = ServerGetSpeechLine();
		m_speakTime = Time.realtimeSinceStartup + delaySeconds;
	}

	public void CancelSpeak()
	{
		bool wasShowing = Time.realtimeSinceStartup < m_speakEndTime;
		m_pendingTerm = null;
		m_speakEndTime = 0f;
		if (wasShowing && speechBubble)
		{
			speechBubble.HideSpeech(true);
		}
	}

	/// <summary>
	/// Picks the next line without saying it; never the same line twice in a row.
	/// </summary>
	public string ServerGetSpeechLine()
	{
		if (speechTerms == null || speechTerms.Length == 0)
		{
			return string.Empty;
		}

		int index = Random.Range(0, speechTerms.Length);
		if (index == m_lastIndex && speechTerms.Length > 1)
		{
			index = (index + 1) % speechTerms.Length;
		}
		m_lastIndex = index;
		return speechTerms[index];
	}

	//--- MonoBehaviour ---
	private void Update()
	{
		if (m_pendingTerm != null && Time.realtimeSinceStartup >= m_speakTime)
		{
			if (speechBubble && !string.IsNullOrEmpty(m_pendingTerm))
			{
				speechBubble.ShowSpeech(m_pendingTerm, string.Empty);
				// Bubble pop-in, hold and pop-out.
				m_speakEndTime = Time.realtimeSinceStartup + speechBubble.speechDuration + 0.6f;
			}
			m_pendingTerm = null;
		}
	}
}
