using UnityEngine;
using I2.Loc;

/// <summary>
/// Helpers for the GUI: localised terms on labels, the UI's size, and effects spawned on widgets.
/// </summary>
public static class GUIUtils
{
	//--- Properties ---
	/// <summary>
	/// The UI's height in UI units (the UIRoot's), and its width at the screen's aspect.
	/// </summary>
	public static int UIHeight
	{
		get
		{
			UIRoot root = Object.FindObjectOfType<UIRoot>();
			return root ? root.activeHeight : Screen.height;
		}
	}

	public static int UIWidth { get { return Mathf.RoundToInt(UIHeight * (float)Screen.width / Mathf.Max(1, Screen.height)); } }

	//--- Methods ---
	public static string GetTermTranslation(string term)
	{
		return LocalizationManager.GetTermTranslation(term);
	}

	/// <summary>
	/// Shows the term's translation, formatted with args when there are any.
	/// </summary>
	public static void SetTerm(UILabel label, string term, params object[] args)
	{
		string text = GetTermTranslation(term);
		label.text = (args != null && args.Length > 0) ? string.Format(text, args) : text;
	}

	/// <summary>
	/// Spawns a prefab (a GameObject or a component of one) at a widget, parented to it. In front,
	/// its widgets draw above the parent's.
	/// </summary>
	public static T Instantiate<T>(T prefab, UIWidget parent, bool isInFront = true, bool pooled = true) where T : Object
	{
		GameObject prefabObject = (prefab is Component) ? (prefab as Component).gameObject : prefab as GameObject;
		GameObject instance = pooled ? Pool.Spawn(prefabObject, parent.transform.position, parent.transform.rotation) : Object.Instantiate(prefabObject, parent.transform.position, parent.transform.rotation);

		instance.transform.parent = parent.transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;

		if (isInFront)
		{
			foreach (UIWidget widget in instance.GetComponentsInChildren<UIWidget>(true))
			{
				widget.depth += parent.depth + 1;
			}
		}

		if (prefab is GameObject)
		{
			return instance as T;
		}
		return instance.GetComponent(typeof(T)) as T;
	}

	/// <summary>
	/// The height taken by the widgets under a transform.
	/// </summary>
	public static float CalculateHeight(Transform transform)
	{
		bool hasWidget = false;
		float min = 0f;
		float max = 0f;
		foreach (UIWidget widget in transform.GetComponentsInChildren<UIWidget>())
		{
			Vector3[] corners = widget.localCorners;
			float bottom = transform.InverseTransformPoint(widget.transform.TransformPoint(corners[0])).y;
			float top = transform.InverseTransformPoint(widget.transform.TransformPoint(corners[1])).y;
			min = hasWidget ? Mathf.Min(min, bottom) : bottom;
			max = hasWidget ? Mathf.Max(max, top) : top;
			hasWidget = true;
		}
		return max - min;
	}
}
