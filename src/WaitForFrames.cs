using UnityEngine;

/// <summary>
/// A coroutine wait of a number of frames.
/// </summary>
public class WaitForFrames : CustomYieldInstruction
{
	private int m_frameCount;

	public WaitForFrames(int frameCount)
	{
		m_frameCount = frameCount;
	}

	public override bool keepWaiting
	{
		get { return m_frameCount -- > 0; }
	}
}
