using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one state of T and the time spent in it, real and scaled. The owner calls UpdateState
/// once a frame, which raises StateUpdated with those times.
/// </summary>
public class SimpleStateMachine<T>
{
	public event Action<T> StateEntered;
	public event Action<T, T> StateExited;
	public event Action<T, float, float> StateUpdated;

	private T m_state;
	private bool m_hasState;
	private float m_stateStartRealTime;
	private float m_stateStartGameTime;

	public T State { get { return m_state; } }
	public float StateRealTime { get { return Time.realtimeSinceStartup - m_stateStartRealTime; } }
	public float StateGameTime { get { return Time.time - m_stateStartGameTime; } }

	/// <summary>
	/// Setting the current state again does nothing unless forced; forcing exits and re-enters it
	/// and restarts its times. The first state set always enters (there is none to exit).
	/// </summary>
	public void SetState(T state, bool force = false)
	{
		if (!force && m_hasState && EqualityComparer<T>.Default.Equals(state, m_state))
			return;

		T previousState = m_state;
		if (StateExited != null && m_hasState)
		{
			StateExited(previousState, state);
		}
		m_hasState = true;

		m_state = state;
		m_stateStartRealTime = Time.realtimeSinceStartup;
		m_stateStartGameTime = Time.time;

		if (StateEntered != null)
		{
			StateEntered(state);
		}
	}

	public void UpdateState()
	{
		if (StateUpdated != null)
		{
			StateUpdated(m_state, StateRealTime, StateGameTime);
		}
	}
}
