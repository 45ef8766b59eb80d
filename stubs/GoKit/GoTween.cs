// Stand-in for GoKit's GoTween: drives the configured members of one target from their values
// when it starts to the end values (or the reverse for Go.from) over its duration, with its ease.
using UnityEngine;

public class GoTween : AbstractGoTween
{
	public object target { get; private set; }

	GoTweenConfig m_config;
	GoTweenUtils.EaseFunc m_ease;
	bool m_isFrom;
	bool m_prepared;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		m_config = config;
		delay = config.delay;
		m_ease = GoTweenUtils.easeFunctionForType(config.easeType);
		m_onComplete = config.onCompleteHandler;
		state = GoTweenState.Paused;
	}

	internal bool isFrom
	{
		set { m_isFrom = value; }
	}

	internal override bool HasTarget(object target)
	{
		return Equals(this.target, target);
	}

	internal override bool IsTargetAlive()
	{
		var unityObject = target as Object;
		return (object)unityObject == null || unityObject;
	}

	internal override bool Advance(float deltaTime)
	{
		if (!m_prepared)
		{
			foreach (var property in m_config.properties)
				property.Prepare(target, m_isFrom);
			m_prepared = true;
		}

		float t = m_elapsed - delay;
		if (t < 0f && !m_isFrom)
			return false;

		bool done = t >= duration;
		float eased = duration > 0f ? m_ease(Mathf.Clamp(t, 0f, duration), 0f, 1f, duration) : 1f;
		foreach (var property in m_config.properties)
			property.Apply(target, eased);
		return done;
	}

	internal override void Rewind()
	{
		m_elapsed = 0f;
		if (m_prepared && IsTargetAlive())
		{
			foreach (var property in m_config.properties)
				property.Apply(target, 0f);
		}
	}
}
