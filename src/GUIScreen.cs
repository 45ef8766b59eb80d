using UnityEngine;
using System;

/// <summary>
/// A full screen of the GUI. GUIScreenManager keeps the screens in a stack and only the top one is
/// open. Opening activates the screen and shows its auto-show transitions; closing hides all of
/// them and deactivates the screen once they are hidden.
/// </summary>
public class GUIScreen : MonoBehaviour
{
	private enum State
	{
		Closed,
		Opening,
		Open,
		Closing,
	}

	// Played when the screen opens.
	public Sound music;
	public Transform commentatorPosition;

	// Raised after the matching On* hook.
	public event Action<GUIScreen> Opening;
	public event Action<GUIScreen> Closing;

	private GUITransition[] m_transitions;
	private State m_state;
	private float m_openTime;
	private float m_transitionTimer;

	//--- Properties ---
	public bool IsOpen { get { return m_state == State.Opening || m_state == State.Open; } }
	public bool IsTransitioning { get { return m_state == State.Opening || m_state == State.Closing; } }

	/// <summary>
	/// Real seconds since the screen began opening; 0 while it is not open.
	/// </summary>
	public float TimeSinceOpen { get { return IsOpen ? Time.realtimeSinceStartup - m_openTime : 0f; } }

	public string AudioDuckGroupName { get { return GetType().Name; } }

	public virtual bool ShouldLookAtUICamera { get { return false; } }
	public virtual bool UseCustomWorldCamera { get { return false; } }
	public virtual bool AutoSelectButtons { get { return true; } }
	public virtual Transform CurrentCommentatorPosition { get { return commentatorPosition; } }

	//--- Methods ---
	public static T Get<T>() where T : GUIScreen
	{
		return GUIScreenManager.GetScreen<T>();
	}

	/// <summary>
	/// True when this screen drives the camera this frame. The base leaves the camera alone.
	/// </summary>
	public virtual bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		return false;
	}

	public virtual bool UseCameraShake()
	{
		return true;
	}

	public virtual void OnOpening() {}
	public virtual void OnOpened() {}
	public virtual void OnClosing() {}
	public virtual void OnClosed() {}
	public virtual void OnUpdate() {}

	/// <summary>
	/// The back key, sent to the top screen. True when the screen handled it.
	/// </summary>
	public virtual bool OnBack()
	{
		return false;
	}

	public virtual void OnGesture(GUIGestureType gesture) {}

	protected virtual void OnLocationOriginChanged(Vector3 offset) {}

	//--- Called by GUIScreenManager ---
	internal void Open()
	{
		gameObject.SetActive(true);

		m_state = State.Opening;
		m_openTime = Time.realtimeSinceStartup;
		// Shown first, so OnOpening can still hide what it doesn't want.
		m_transitionTimer = m_transitions.AutoShowAll();
		// A screen with its own music starts it; the same music already playing carries on.
		if (music)
		{
			SoundManager.Instance.PlayMusic(music);
		}

		OnOpening();
		if (Opening != null)
		{
			Opening(this);
		}
	}

	internal void Close()
	{
		m_state = State.Closing;

		OnClosing();
		if (Closing != null)
		{
			Closing(this);
		}

		m_transitionTimer = m_transitions.HideAll();
	}

	/// <summary>
	/// Counts down the open or close transition and finishes it.
	/// </summary>
	internal void UpdateTransition()
	{
		if (!IsTransitioning)
		{
			return;
		}

		m_transitionTimer -= Time.unscaledDeltaTime;
		if (m_transitionTimer > 0f)
		{
			return;
		}

		if (m_state == State.Opening)
		{
			m_state = State.Open;
			OnOpened();
		}
		else
		{
			m_state = State.Closed;
			OnClosed();

			// Reopened from OnClosed: stay active.
			if (m_state == State.Closed)
			{
				gameObject.SetActive(false);
			}
		}
	}

	//--- MonoBehaviour ---
	protected virtual void Awake()
	{
		m_transitions = GetComponentsInChildren<GUITransition>(true);
		Location.OriginChanged += OnLocationOriginChanged;
	}

	protected virtual void OnDestroy()
	{
		Location.OriginChanged -= OnLocationOriginChanged;
	}
}
