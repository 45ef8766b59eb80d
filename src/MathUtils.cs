using UnityEngine;

public static class MathUtils
{
	/// <summary>
	/// The value at time of an ease from from to to over duration; at or past the end it is to.
	/// Eases that overshoot (back, elastic) may go beyond the two values on the way.
	/// </summary>
	public static float Ease(float from, float to, GoEaseType easeType, float time, float duration)
	{
		if (time >= duration)
			return to;

		GoTweenUtils.EaseFunc easeFunc = GoTweenUtils.easeFunctionForType(easeType);
		return easeFunc(time, from, to - from, duration);
	}

	public static Vector3 Ease(Vector3 from, Vector3 to, GoEaseType easeType, float time, float duration)
	{
		float t = Ease(0f, 1f, easeType, time, duration);
		return from + (to - from) * t;
	}
}
