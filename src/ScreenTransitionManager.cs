using UnityEngine;
using System;

/// <summary>
/// Covers the screen while the game swaps what is behind it. FadeOut brings a cover in (the one
/// named by the mission's transition, else the first) and calls back once the screen is covered;
/// FadeIn takes the cover away. A FadeIn during a fade out is ignored, so the fade out always
/// reaches its callback.
/// </summary>
public class ScreenTransitionManager : Singleton<ScreenTransitionManager>
{
	private enum State
	{
		Clear,
		FadingOut,
		Covered,
		FadingIn,
	}

	[Serializable]
	public class Transition
	{
		public string name;
		public GUITransition cover;
	}

	public Transition[] transitions;

	private State m_state;
	private float m_timer;
	private Transition m_current;
	private Action m_onFadedOut;

	//--- Properties ---
	public bool IsRunning { get { return m_state == State.FadingOut || m_state == State.FadingIn; } }

	//--- Methods ---
	public void FadeOut(Action onFadedOut, string transitionName)
	{
		m_onFadedOut += onFadedOut;
		if (m_state == State.FadingOut)
		{
			return;
		}
		if (m_state == State.Covered)
		{
			FinishFadeOut();
			return;
		}

		m_current = FindTransition(transitionName);
		m_state = State.FadingOut;
		m_timer = (m_current != null && m_current.cover) ? m_current.cover.Show() : 0f;
	}

	public void FadeIn()
	{
		if (m_state != State.Covered)
		{
			return;
		}

		m_state = State.FadingIn;
		m_timer = (m_current != null && m_current.cover) ? m_current.cover.Hide() : 0f;
	}

	private Transition FindTransition(string transitionName)
	{
		if (transitions == null || transitions.Length == 0)
		{
			return null;
		}
		foreach (Transition transition in transitions)
		{
			if (transition.name == transitionName)
			{
				return transition;
			}
		}
		return transitions[0];
	}

	private void FinishFadeOut()
	{
		m_state = State.Covered;

		Action onFadedOut = m_onFadedOut;
		m_onFadedOut = null;
		if (onFadedOut != null)
		{
			onFadedOut();
		}
	}

	//--- MonoBehaviour ---
	void Update()
	{
		if (!IsRunning)
		{
			return;
		}

		m_timer -= Time.unscaledDeltaTime;
		if (m_timer > 0f)
		{
			return;
		}

		if (m_state == State.FadingOut)
		{
			FinishFadeOut();
		}
		else
		{
			m_state = State.Clear;
		}
	}
}
