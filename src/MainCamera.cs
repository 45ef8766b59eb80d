using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The world camera. Each frame the open screens are asked for a camera target, top screen first;
/// the first that answers drives the camera, easing from the target it had when it took over.
/// Also keeps the model look-at point that characters turn toward.
/// </summary>
public class MainCamera : Singleton<MainCamera>
{
	/// <summary>
	/// Raised every frame while model look-at is enabled, with the point to look at; snap is set on
	/// the first frame after it is enabled or fixed.
	/// </summary>
	public static event Action<Vector3, bool> ModelLookAtUpdated;

	private Camera m_camera;
	private float m_baseFieldOfView;

	private CameraTarget m_target = new CameraTarget();
	private CameraTarget m_initialTarget = new CameraTarget();
	private CameraTarget m_workTarget = new CameraTarget();
	private CameraTarget m_temporaryTarget;
	private GUIScreen m_drivingScreen;
	private float m_drivingElapsedTime;

	private bool m_enableModelLookAt;
	private bool m_hasFixedLookAt;
	private Vector3 m_fixedLookAtPos;
	private bool m_snapLookAt;

	//--- Properties ---
	public bool EnableModelLookAt
	{
		get { return m_enableModelLookAt; }
		set
		{
			if (value && !m_enableModelLookAt)
			{
				m_snapLookAt = true;
			}
			m_enableModelLookAt = value;
		}
	}

	public bool IsDrawingEnabled
	{
		get { return m_camera.enabled; }
		set { m_camera.enabled = value; }
	}

	public bool IsAudioListenerEnabled
	{
		get { return GetComponent<AudioListener>().enabled; }
		set { GetComponent<AudioListener>().enabled = value; }
	}

	//--- Methods ---
	public void SetModelLookAtFixed(Vector3 pos)
	{
		if (!m_hasFixedLookAt)
		{
			m_snapLookAt = true;
		}
		m_hasFixedLookAt = true;
		m_fixedLookAtPos = pos;
	}

	public void ClearModelLookAtFixed()
	{
		m_hasFixedLookAt = false;
	}

	/// <summary>
	/// The world point under a screen position on the z = 0 plane.
	/// </summary>
	public Vector3 ProjectScreenLookAtPos(Vector2 screenPos)
	{
		return m_camera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, -transform.position.z));
	}

	/// <summary>
	/// Places the camera on the target at once and holds it there until reverted.
	/// </summary>
	public void SnapToTemporaryTarget(CameraTarget target)
	{
		m_temporaryTarget = target;
		ApplyTarget(target, false);
	}

	public void RevertFromTemporaryTarget()
	{
		m_temporaryTarget = null;
		ApplyTarget(m_target, false);
	}

	/// <summary>
	/// World X of the left screen edge on the plane at depth z.
	/// </summary>
	public int GetCameraLeftPosX(float z = 0f)
	{
		return Mathf.FloorToInt(m_camera.ViewportToWorldPoint(new Vector3(0f, 0.5f, z - transform.position.z)).x);
	}

	/// <summary>
	/// World X of the right screen edge on the z = 0 plane.
	/// </summary>
	public int GetCameraRightPosX()
	{
		return Mathf.CeilToInt(m_camera.ViewportToWorldPoint(new Vector3(1f, 0.5f, -transform.position.z)).x);
	}

	private void UpdateTarget()
	{
		IList<GUIScreen> screens = GUIScreenManager.ScreenStack;
		if (screens == null)
		{
			return;
		}

		for (int i = screens.Count - 1; i >= 0; i--)
		{
			GUIScreen screen = screens[i];
			// A screen pushed on top opens on a later frame; it drives the camera once it is open.
			if (i == screens.Count - 1 && !screen.IsOpen)
			{
				continue;
			}
			bool isDriving = (screen == m_drivingScreen);
			float elapsedTime = isDriving ? m_drivingElapsedTime + Time.unscaledDeltaTime : 0f;
			CameraTarget initialTarget = isDriving ? m_initialTarget : m_target;

			m_workTarget.Copy(m_target);
			if (screen.UpdateCameraTarget(Time.deltaTime, elapsedTime, initialTarget, ref m_workTarget))
			{
				if (!isDriving)
				{
					// A new screen takes over; it eases from where the camera is now.
					m_drivingScreen = screen;
					m_initialTarget.Copy(m_target);
				}
				m_drivingElapsedTime = elapsedTime;
				m_target.Copy(m_workTarget);
				return;
			}
		}
	}

	private void ApplyTarget(CameraTarget target, bool useShake)
	{
		m_camera.fieldOfView = m_baseFieldOfView / Mathf.Max(0.01f, target.zoom);

		Quaternion rotation = Quaternion.Euler(target.rotation);
		Vector3 position = target.pos + target.offset;

		// Shift sideways so the look-at point lands on the target's viewport centre.
		float halfHeight = target.offset.magnitude * Mathf.Tan(m_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float halfWidth = halfHeight * m_camera.aspect;
		position += rotation * new Vector3((0.5f - target.centre.x) * 2f * halfWidth, (0.5f - target.centre.y) * 2f * halfHeight, 0f);

		if (useShake)
		{
			position += FXCameraShake.GetShakeOffset(target.pos);
		}

		transform.position = position;
		transform.rotation = rotation;
	}

	private void UpdateModelLookAt()
	{
		if (!m_enableModelLookAt)
		{
			return;
		}

		Vector3 lookAtPos = m_hasFixedLookAt ? m_fixedLookAtPos : transform.position;
		bool snap = m_snapLookAt;
		m_snapLookAt = false;
		if (ModelLookAtUpdated != null)
		{
			ModelLookAtUpdated(lookAtPos, snap);
		}
	}

	private void OnLocationOriginChanged(Vector3 offset)
	{
		m_target.pos += offset;
		m_initialTarget.pos += offset;
		m_fixedLookAtPos += offset;
		transform.position += offset;
	}

	//--- MonoBehaviour ---
	protected override void Awake()
	{
		base.Awake();

		m_camera = GetComponent<Camera>();
		m_baseFieldOfView = m_camera.fieldOfView;
		m_target.pos = transform.position - m_target.offset;
		Location.OriginChanged += OnLocationOriginChanged;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Location.OriginChanged -= OnLocationOriginChanged;
	}

	private void LateUpdate()
	{
		if (m_temporaryTarget != null)
		{
			ApplyTarget(m_temporaryTarget, false);
		}
		else
		{
			UpdateTarget();
			ApplyTarget(m_target, m_drivingScreen && m_drivingScreen.UseCameraShake());
		}

		UpdateModelLookAt();
	}
}
