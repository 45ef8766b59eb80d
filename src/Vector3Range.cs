/*
 * A serialisable 3D range from min to max, giving a point interpolated between the corners or a
 * random point inside the box.
 */
using UnityEngine;

[System.Serializable]
public class Vector3Range
{
	public Vector3 min;
	public Vector3 max;

	public Vector3Range()
	{
	}

	public Vector3Range(Vector3 min, Vector3 max)
	{
		this.min = min;
		this.max = max;
	}

	public Vector3Range(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
	{
		min = new Vector3(minX, minY, minZ);
		max = new Vector3(maxX, maxY, maxZ);
	}

	public Vector3 GetValue(float t)
	{
		// Vector3.Lerp clamps t to 0..1, so values outside that range give min or max.
		return Vector3.Lerp(min, max, t);
	}

	/// <summary>
	/// Each component is picked on its own.
	/// </summary>
	public Vector3 GetRandomValue()
	{
		// Unity's float Random.Range includes both ends.
		return new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), Random.Range(min.z, max.z));
	}

	public void GetRandomValue(ref Vector3 value)
	{
		value = GetRandomValue();
	}
}
