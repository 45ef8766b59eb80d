/*
 * Turns raw touches into drag and zoom values held in MomentumScalar objects. Each frame it
 * averages all touch positions into a center. The center's movement goes to the active
 * single-touch drag set and, with two or more touches, to the multi-drag scalars, and the change
 * in average spread around the center goes to zoom. Movement is applied only on frames judged
 * stable, so a touch starting or ending, or a change in touch count, never turns into a jump.
 * Deltas are divided by Screen.height, so sensitivity is the same at any resolution, and named
 * DragSettings sets can be swapped with ApplyDragSettings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GUITouchInteraction : MonoBehaviour {

	/// <summary>
	/// A named pair of drag axes with per-axis sensitivity; allowMultipleTouches lets the touch
	/// center drive this set even with several fingers down.
	/// </summary>
	[Serializable]
	public class DragSettings
	{
		public string name;
		public MomentumScalar dragX;
		public MomentumScalar dragY;

		public bool allowMultipleTouches;

		public float dragSensitivityX = 1f;
		public float dragSensitivityY = 1f;
	}

	[Tooltip("Does this interaction require it to be pressed directly? Set to false if buttons may obscure it")]
	public bool requireOnPress = true;

	[Header("Single touch drag")]
	public List<DragSettings> dragSettings = new List<DragSettings>();

	[Header("Multi touch drag")]
	public bool allowMultiDrag = true;
	public MomentumScalar multiDragX;
	public MomentumScalar multiDragY;
	public float multiDragSensitivityX = 1f;
	public float multiDragSensitivityY = 1f;

	[Header("Zoom")]
	public bool allowZoom = true;
	public MomentumScalar zoom;
	public float zoomSensitivity = 1f;
	 
	public MomentumScalar DragX { get { return CurrentDragSettings.dragX; } }
	public MomentumScalar DragY { get { return CurrentDragSettings.dragY; } }

	public DragSettings CurrentDragSettings { get { return m_currentDragSettings; } }

	public Action<bool> Pressed;

	// Current state 
	bool m_isPressed;
	/// <summary>
	/// False on any frame where touches began, ended or were canceled, or where their count
	/// changed; such frames only record the new center and apply no movement.
	/// </summary>
	bool m_isTouchDataStable;
	public bool IsPressed
	{
		get {	return m_isPressed;	}
		set 
		{
			m_isPressed = value;
			m_isTouchDataStable = false;
		}
	}

	/// <summary>
	/// Setting IsPressed clears stability, so this becomes true only after a later UpdateTouches
	/// sees steady touches.
	/// </summary>
	public bool IsHeld {
		get {
			return m_isPressed && m_isTouchDataStable;
		}
	}

	// Touch data
	List<Vector2> m_touches = new List<Vector2>();
	Vector2 m_lastTouchCenter = Vector2.zero;
	float m_lastTouchCenterDist = 0f;
	public Vector2 LastTouchCenter { get { return m_lastTouchCenter; } }

	DragSettings m_currentDragSettings;

	/// <summary>
	/// An unknown name is ignored and the current set stays active.
	/// </summary>
	public void ApplyDragSettings(string name) {

		DragSettings set = dragSettings.Find(s => s.name == name);

		if (set != null) {
			m_currentDragSettings = set;
		}
	}

	public void ResetDrag(float xVal, float yVal) {
		if (m_currentDragSettings != null) {
			m_currentDragSettings.dragX.Reset(xVal);
			m_currentDragSettings.dragY.Reset(yVal);
		}
	}

	// Default the currentDragSettings to the 1st settings set, and reset all drag states, and clear touch data
	public void Reset() {
		// Awake calls this, so dragSettings needs at least one entry, or indexing the empty list
		// throws.
		m_currentDragSettings = dragSettings[0];

		foreach (var set in dragSettings) {
			set.dragX.Reset();
			set.dragY.Reset();
		}

		if (allowMultiDrag) {
			multiDragX.Reset();
			multiDragY.Reset();
		}

		if (allowZoom) {
			zoom.Reset();
		}

		m_lastTouchCenterDist = 0f;
	}

	void OnPress(bool pressed) {
		m_isPressed = pressed;
		m_isTouchDataStable = false;
		if (Pressed != null)
			Pressed.Invoke(pressed);
	}
	
	void UpdateTouches()
	{
		int prevTouchCount = m_touches.Count;
		m_touches.Clear();		// Clear current touches...

		// With requireOnPress, touches count only while this object holds a press; without it,
		// every screen touch drives it.
		if (!m_isPressed && requireOnPress)
		{
			m_lastTouchCenterDist = 0f;
			return; 
		}

		// Optimistically assume it's stable because I'm too lazy to do real checks everyframe
		m_isTouchDataStable = true;
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch touch = Input.GetTouch(i);
			m_touches.Add(touch.position);

			// consider it unstable if a new touch
			if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Canceled
			    || touch.phase == TouchPhase.Ended) 
			{
				m_isTouchDataStable = false;
			}
		}

		// also be unstable if the number of touches changed
		if (prevTouchCount != m_touches.Count) {
			m_isTouchDataStable = false;
		}

		Vector2 centerPos = Vector2.zero;

		if (m_touches.Count > 0)
		{
			// calc the center of all touches
			m_touches.ForEach(t => centerPos += t);
			centerPos /= m_touches.Count;

			if (m_isTouchDataStable) {

				if (m_currentDragSettings != null) {
					// if single drag is enabled and we're only using one touch...
					if (m_touches.Count == 1 || m_currentDragSettings.allowMultipleTouches) { 

						// Example: the center moves 54 px right on a 1080 px high screen with
						// sensitivity 1, giving a drag of 54 * (1 / 1080) = 0.05.
						m_currentDragSettings.dragX.Drag((centerPos.x - m_lastTouchCenter.x) * (m_currentDragSettings.dragSensitivityX / Screen.height));
						m_currentDragSettings.dragY.Drag((centerPos.y - m_lastTouchCenter.y) * (m_currentDragSettings.dragSensitivityY / Screen.height));
					}
				}

				// If multidrag is enabled, and we're using 2 touches or more... 
				if (allowMultiDrag && m_touches.Count > 1 && allowMultiDrag) { 
					multiDragX.Drag((centerPos.x - m_lastTouchCenter.x) * (multiDragSensitivityX / Screen.height));
					multiDragY.Drag((centerPos.y - m_lastTouchCenter.y) * (multiDragSensitivityY / Screen.height));
				}

				if (allowZoom) {
					if (m_touches.Count > 1) {
						float distanceToCenterPos = 0f;
						m_touches.ForEach(t => distanceToCenterPos += (t - centerPos).magnitude);
						distanceToCenterPos /= m_touches.Count;

						// A zero previous spread marks the first stable multi-touch frame, which
						// only records a baseline so zoom does not jump.
						if (m_lastTouchCenterDist != 0f) {
							float dist = distanceToCenterPos - m_lastTouchCenterDist;
							float adjustedDist = dist * zoomSensitivity / Screen.height;
							zoom.Drag(adjustedDist);
						}

						m_lastTouchCenterDist = distanceToCenterPos;
					} else {
						m_lastTouchCenterDist = 0f;
					}
				}
			} else {
				m_lastTouchCenterDist = 0f;
			}
		}
		else
		{
			m_lastTouchCenterDist = 0f;
		}
		// Stored on every frame, stable or not, so the next frame's delta is measured from the
		// latest center.
		m_lastTouchCenter = centerPos;
	}

	void Update() {

		UpdateTouches();

		if (m_currentDragSettings != null) {
			// Single drag counts as pressed with any touch, multi-drag only with two or more; zoom
			// also counts as pressed with one.
			m_currentDragSettings.dragX.SetIsPressed(m_touches.Count >= 1);
			m_currentDragSettings.dragX.Update();
			
			m_currentDragSettings.dragY.SetIsPressed(m_touches.Count >= 1);
			m_currentDragSettings.dragY.Update();
		}

		if (allowMultiDrag) {
			multiDragX.SetIsPressed(m_touches.Count >= 2);
			multiDragX.Update();
			
			multiDragY.SetIsPressed(m_touches.Count >= 2);
			multiDragY.Update();
		}

		if (allowZoom) {
			zoom.SetIsPressed(m_touches.Count >= 1);
			zoom.Update();
		}
	}
	
	// Use this for initialization
	void Awake()
	{
		Reset();
	}
}
