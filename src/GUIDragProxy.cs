using UnityEngine;
using System;

/// <summary>
/// Passes NGUI's press and drag on this widget to whoever listens (e.g. turning the shop's model).
/// The drag delta is in screen pixels.
/// </summary>
public class GUIDragProxy : MonoBehaviour
{
	public Action<Vector2> Dragged;
	public Action<bool> Pressed;

	void OnPress(bool isPressed)
	{
		if (Pressed != null)
		{
			Pressed(isPressed);
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (Dragged != null)
		{
			Dragged(delta);
		}
	}
}
