/*
 * A serialisable 2D box from min to max that clamps each coordinate of a vector into it
 * separately.
 */
using UnityEngine;

[System.Serializable]
public class Vector2Range
{
	public Vector2 min;
	public Vector2 max;

	public Vector2Range(float minX, float minY, float maxX, float maxY)
	{
		min = new Vector2(minX, minY);
		max = new Vector2(maxX, maxY);
	}

	public Vector2 Clamp(Vector2 value)
	{
		return new Vector2(Mathf.Clamp(value.x, min.x, max.x), Mathf.Clamp(value.y, min.y, max.y));
	}
}
