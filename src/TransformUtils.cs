using UnityEngine;

public static class TransformUtils
{
	/// <summary>
	/// A copy of prefab (a GameObject or a component of one) as a child of parent, with the
	/// prefab's own position, rotation and scale taken as local values.
	/// </summary>
	public static T Instantiate<T>(T prefab, Transform parent) where T : Object
	{
		return Instantiate(prefab, parent, false, false);
	}

	/// <summary>
	/// As above; resetPosition and resetRotation put the copy at the parent's origin and rotation.
	/// </summary>
	public static T Instantiate<T>(T prefab, Transform parent, bool resetPosition, bool resetRotation) where T : Object
	{
		T instance = Object.Instantiate(prefab);

		GameObject instanceObject = instance as GameObject;
		Transform transform = (instanceObject != null) ? instanceObject.transform : ((Component)(Object)instance).transform;

		transform.SetParent(parent, false);
		if (resetPosition)
		{
			transform.localPosition = Vector3.zero;
		}
		if (resetRotation)
		{
			transform.localRotation = Quaternion.identity;
		}
		return instance;
	}
}
