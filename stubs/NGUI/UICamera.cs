// Stand-in for NGUI's UICamera: the UI's camera and its event state. Events reach objects as
// NGUI sends them, as messages: OnPress(bool), OnClick(), OnDrag(Vector2), OnSelect(bool) to the
// old and new selected object when the selection changes; touches that land on no widget go to
// fallThrough. The host delivers taps through Notify.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Touch,
		Controller,
	}

	static List<UICamera> s_cameras = new List<UICamera>();
	static GameObject s_selected;

	static UICamera()
	{
		EngineLoop.Resetting += () =>
		{
			s_cameras.Clear();
			s_selected = null;
			fallThrough = null;
		};
	}

	/// <summary>Input here is the touch screen's.</summary>
	public static ControlScheme currentScheme { get { return ControlScheme.Touch; } }

	/// <summary>Receives the events of touches that land on no widget.</summary>
	public static GameObject fallThrough;

	/// <summary>The camera of the first enabled UICamera.</summary>
	public static Camera mainCamera
	{
		get
		{
			foreach (var uiCamera in s_cameras)
			{
				if (uiCamera)
					return uiCamera.GetComponent<Camera>();
			}
			return null;
		}
	}

	public static GameObject selectedObject
	{
		get { return s_selected ? s_selected : null; }
		set
		{
			GameObject previous = selectedObject;
			if (previous == value)
				return;
			s_selected = value;
			Notify(previous, "OnSelect", false);
			Notify(value, "OnSelect", true);
		}
	}

	/// <summary>Sends the message to an active object.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go && go.activeInHierarchy)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	void OnEnable()
	{
		s_cameras.Add(this);
	}

	void OnDisable()
	{
		s_cameras.Remove(this);
	}
}
