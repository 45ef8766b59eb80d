// Stand-in for GoKit's GoTweenChain: plays its tweens and delays one after another.
using System.Collections.Generic;

/// <summary>
/// Runs its items one after another without the driver, starting each only once the one before
/// completes; the item that follows a finished one is first advanced with zero time in the same
/// frame.
/// </summary>
public class GoTweenChain : AbstractGoTween
{
	List<AbstractGoTween> m_items = new List<AbstractGoTween>();
	int m_current;

	public GoTweenChain()
	{
		state = GoTweenState.Paused;
	}

	public GoTweenChain append(AbstractGoTween tween)
	{
		m_items.Add(tween);
		duration += tween.delay + tween.duration;
		return this;
	}

	public GoTweenChain appendDelay(float seconds)
	{
		return append(new GoDelayTween(seconds));
	}

	internal override bool Advance(float deltaTime)
	{
		while (m_current < m_items.Count)
		{
			var item = m_items[m_current];
			if (item.state != GoTweenState.Running)
				item.Begin();
			if (!item.Update(deltaTime) || item.state != GoTweenState.Complete)
				return false;
			m_current++;
			deltaTime = 0f;
		}
		return true;
	}

	internal override void Rewind()
	{
		m_elapsed = 0f;
		for (int i = m_items.Count - 1; i >= 0; i--)
			m_items[i].Rewind();
		m_current = 0;
	}

	//---------------------------------------------------------------------------

	class GoDelayTween : AbstractGoTween
	{
		public GoDelayTween(float seconds)
		{
			duration = seconds;
		}

		internal override bool Advance(float deltaTime) { return m_elapsed >= duration; }
		internal override void Rewind() { m_elapsed = 0f; }
	}
}
