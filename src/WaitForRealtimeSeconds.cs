using UnityEngine;

/// <summary>
/// A coroutine wait in real time, so it runs on while the game is paused or slowed.
/// </summary>
public class WaitForRealtimeSeconds : CustomYieldInstruction
{
	private float m_endTime;

	public WaitForRealtimeSeconds(float seconds)
	{
		m_endTime = Time.realtimeSinceStartup + seconds;
	}

	public override bool keepWaiting
	{
		get { return Time.realtimeSinceStartup < m_endTime; }
	}
}
