/*
 * Combines named slow-down requests into Unity's global Time.timeScale: each request id keeps its
 * latest value clamped to 0..1, and the slowest request wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeScaleManager : Singleton<TimeScaleManager>
{
	public Dictionary<string, float> m_requests = new Dictionary<string, float>();


	public static void SetTimeScale(string requestId, float timeScale)
	{
		Instance.m_requests[requestId] = Mathf.Clamp01(timeScale);
		Instance.UpdateTimeScale();
	}

	public static void Reset()
	{
		Instance.m_requests.Clear();
		Instance.UpdateTimeScale();
	}

	private void UpdateTimeScale()
	{
		// With no requests time runs at 1; requests of 0.5 and 0.2 give 0.2.
		float desiredTimeScale = 1.0f;
		foreach (var kvPair in m_requests)
		{
			desiredTimeScale = Mathf.Min(kvPair.Value, desiredTimeScale);
		}

		Time.timeScale = desiredTimeScale;
	}


	protected override void Awake()
	{
		base.Awake();
	}

}
