using UnityEngine;

/// <summary>
/// 2D helpers on the x-y plane; angles in degrees, counter-clockwise about z.
/// </summary>
public static class GeometryUtils
{
	/// <summary>
	/// The same angle in the range -180 to 180.
	/// </summary>
	public static float NormaliseAngle180(float angle)
	{
		return Mathf.Repeat(angle + 180f, 360f) - 180f;
	}

	/// <summary>
	/// The vector turned a quarter clockwise, e.g. up becomes right: the way along a surface
	/// whose normal is v.
	/// </summary>
	public static Vector2 RotateRight(Vector2 v)
	{
		return new Vector2(v.y, -v.x);
	}

	/// <summary>
	/// The z rotation that turns up onto the given direction.
	/// </summary>
	public static float RotationFromUp(Vector2 up)
	{
		return Mathf.Atan2(-up.x, up.y) * Mathf.Rad2Deg;
	}

	public static Quaternion QuaternionFromUp(Vector2 up)
	{
		return Quaternion.Euler(0f, 0f, RotationFromUp(up));
	}

	public static Quaternion QuaternionFromRight(Vector2 right)
	{
		return Quaternion.Euler(0f, 0f, Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg);
	}
}
