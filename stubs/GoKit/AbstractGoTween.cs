// Stand-in for GoKit's AbstractGoTween: the running state shared by tweens and chains. The Go
// driver advances it each frame; play and restart put it back under the driver.
using System;
using System.Collections;

public enum GoTweenState
{
	Running,
	Paused,
	Complete,
	Destroyed
}

public abstract class AbstractGoTween
{
	public GoTweenState state { get; protected set; }
	public bool autoRemoveOnComplete = true;
	public int completedIterations { get; protected set; }
	public float duration { get; protected set; }
	public float delay { get; protected set; }

	protected float m_elapsed;
	protected Action<AbstractGoTween> m_onComplete;

	public void play()
	{
		state = GoTweenState.Running;
		Go.addTween(this);
	}

	public void pause()
	{
		if (state == GoTweenState.Running)
			state = GoTweenState.Paused;
	}

	/// <summary>Back to the start values and running again, optionally without waiting the delay.</summary>
	public void restart(bool skipDelay = true)
	{
		Rewind();
		m_elapsed = skipDelay ? delay : 0f;
		play();
	}

	public IEnumerator waitForCompletion()
	{
		while (state != GoTweenState.Complete && state != GoTweenState.Destroyed)
			yield return null;
	}

	//---------------------------------------------------------------------------

	/// <summary>Called by the driver each frame; returns true when the tween is done with the driver.</summary>
	internal bool Update(float deltaTime)
	{
		if (state != GoTweenState.Running)
			return state != GoTweenState.Paused;
		if (!IsTargetAlive())
		{
			state = GoTweenState.Destroyed;
			return true;
		}

		m_elapsed += deltaTime;
		if (Advance(deltaTime))
		{
			Finish();
			return autoRemoveOnComplete || state != GoTweenState.Running;
		}
		return false;
	}

	internal void Kill()
	{
		state = GoTweenState.Destroyed;
	}

	/// <summary>Runs the tween inside a chain, without the driver.</summary>
	internal void Begin()
	{
		state = GoTweenState.Running;
	}

	internal virtual bool HasTarget(object target) { return false; }
	internal virtual bool IsTargetAlive() { return true; }

	/// <summary>Sets the members for the elapsed time; returns true at the end.</summary>
	internal abstract bool Advance(float deltaTime);
	internal abstract void Rewind();

	void Finish()
	{
		completedIterations++;
		state = GoTweenState.Complete;
		if (m_onComplete != null)
			m_onComplete(this);
	}
}
