// Stand-in for GoKit's GoTweenUtils: the ease functions, as (t, b, c, d) -> value where t is the
// elapsed time, b the start, c the change and d the duration.
using System;

/// <summary>
/// Returns the ease for a type, with Linear as the default case. GoTween calls it with b 0, c 1 and
/// t clamped to 0..d, so the result is the blend fraction; the Back eases go outside 0..1, and
/// Punch and ElasticPunch give 0 at t = d, leaving the member at its start.
/// </summary>
public static class GoTweenUtils
{
	public delegate float EaseFunc(float t, float b, float c, float d);

	const float BackOvershoot = 1.70158f;

	public static EaseFunc easeFunctionForType(GoEaseType easeType)
	{
		switch (easeType)
		{
			case GoEaseType.Linear50: return Linear50;
			case GoEaseType.SineInOut: return SineInOut;
			case GoEaseType.QuadIn: return QuadIn;
			case GoEaseType.QuadOut: return QuadOut;
			case GoEaseType.QuadInOut: return QuadInOut;
			case GoEaseType.CubicIn: return CubicIn;
			case GoEaseType.CubicOut: return CubicOut;
			case GoEaseType.CubicInOut: return CubicInOut;
			case GoEaseType.QuartOut: return QuartOut;
			case GoEaseType.QuintIn: return QuintIn;
			case GoEaseType.QuintOut: return QuintOut;
			case GoEaseType.BackIn: return BackIn;
			case GoEaseType.BackOut: return BackOut;
			case GoEaseType.BounceOut: return BounceOut;
			case GoEaseType.Punch: return Punch;
			case GoEaseType.ElasticPunch: return ElasticPunch;
			default: return Linear;
		}
	}

	//---------------------------------------------------------------------------

	static float Linear(float t, float b, float c, float d) { return c * (t / d) + b; }

	// Linear over the first half of the duration, then held at the end value.
	static float Linear50(float t, float b, float c, float d) { return c * Math.Min(1f, 2f * t / d) + b; }

	static float SineInOut(float t, float b, float c, float d) { return -c * 0.5f * ((float)Math.Cos(Math.PI * t / d) - 1f) + b; }

	static float QuadIn(float t, float b, float c, float d) { t /= d; return c * t * t + b; }
	static float QuadOut(float t, float b, float c, float d) { t /= d; return -c * t * (t - 2f) + b; }
	static float QuadInOut(float t, float b, float c, float d)
	{
		t /= d * 0.5f;
		if (t < 1f) return c * 0.5f * t * t + b;
		t -= 1f;
		return -c * 0.5f * (t * (t - 2f) - 1f) + b;
	}

	static float CubicIn(float t, float b, float c, float d) { t /= d; return c * t * t * t + b; }
	static float CubicOut(float t, float b, float c, float d) { t = t / d - 1f; return c * (t * t * t + 1f) + b; }
	static float CubicInOut(float t, float b, float c, float d)
	{
		t /= d * 0.5f;
		if (t < 1f) return c * 0.5f * t * t * t + b;
		t -= 2f;
		return c * 0.5f * (t * t * t + 2f) + b;
	}

	static float QuartOut(float t, float b, float c, float d) { t = t / d - 1f; return -c * (t * t * t * t - 1f) + b; }

	static float QuintIn(float t, float b, float c, float d) { t /= d; return c * t * t * t * t * t + b; }
	static float QuintOut(float t, float b, float c, float d) { t = t / d - 1f; return c * (t * t * t * t * t + 1f) + b; }

	static float BackIn(float t, float b, float c, float d) { t /= d; return c * t * t * ((BackOvershoot + 1f) * t - BackOvershoot) + b; }
	static float BackOut(float t, float b, float c, float d) { t = t / d - 1f; return c * (t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f) + b; }

	static float BounceOut(float t, float b, float c, float d)
	{
		t /= d;
		if (t < 1f / 2.75f) return c * (7.5625f * t * t) + b;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return c * (7.5625f * t * t + 0.75f) + b; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return c * (7.5625f * t * t + 0.9375f) + b; }
		t -= 2.625f / 2.75f;
		return c * (7.5625f * t * t + 0.984375f) + b;
	}

	// Punches towards b + c and swings back, settling at the start value b.
	static float Punch(float t, float b, float c, float d) { return DampedSwing(t / d, b, c, 10f, 0.3f); }
	static float ElasticPunch(float t, float b, float c, float d) { return DampedSwing(t / d, b, c, 6f, 0.2f); }

	static float DampedSwing(float p, float b, float c, float damping, float period)
	{
		if (p <= 0f || p >= 1f) return b;
		return b + c * (float)(Math.Pow(2, -damping * p) * Math.Sin(p * 2 * Math.PI / period));
	}
}
