using UnityEngine;

/// <summary>
/// A range between two values; min may be greater than max, which runs the range backwards.
/// </summary>
[System.Serializable]
public class FloatRange
{
	public float min;
	public float max;

	public FloatRange(float min, float max)
	{
		this.min = min;
		this.max = max;
	}

	public float GetValue(float t)
	{
		return Mathf.Lerp(min, max, t);
	}

	public float GetNormalisedValue(float value)
	{
		return Mathf.InverseLerp(min, max, value);
	}

	public float GetRandomValue()
	{
		return Random.Range(min, max);
	}

	public bool IsInRange(float value)
	{
		return value >= min && value <= max;
	}
}
