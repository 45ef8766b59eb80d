// Stand-in for NGUI's NGUITools: adding children under UI objects, and measuring widgets.
using UnityEngine;

public static class NGUITools
{
	/// <summary>A copy of the prefab under the parent, at its origin, unrotated and unscaled, on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = Object.Instantiate(prefab);
		if (parent)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// The rectangle covering the active widgets under content (not on it), in its space; false when
	/// there are none.
	/// </summary>
	internal static bool CalculateRelativeBounds(Transform content, out Vector2 min, out Vector2 max)
	{
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		bool any = false;
		foreach (UIWidget widget in content.GetComponentsInChildren<UIWidget>())
		{
			if (widget.transform == content)
				continue;
			foreach (Vector3 corner in widget.localCorners)
			{
				Vector3 p = content.InverseTransformPoint(widget.transform.TransformPoint(corner));
				min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
				max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
			}
			any = true;
		}
		return any;
	}
}
