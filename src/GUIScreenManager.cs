using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The stack of GUI screens. Only the top screen is open; the screens under it are where a pop
/// returns to. The screens and pieces live under this object. It is also NGUI's fall-through
/// object: it counts the presses no widget took and turns their drags into swipe gestures for the
/// top screen, and it sends the back key to the top screen.
/// </summary>
public class GUIScreenManager : Singleton<GUIScreenManager>
{
	public UICamera uiCamera;
	public float swipeMinDistance = 60f;

	/// <summary>
	/// Raised after each change of the stack.
	/// </summary>
	public static event Action StackChanged;

	private List<GUIScreen> m_screens = new List<GUIScreen>();
	private List<GUIPiece> m_pieces = new List<GUIPiece>();
	// Bottom first: the top screen is the last.
	private List<GUIScreen> m_stack = new List<GUIScreen>();
	private ReadOnlyCollection<GUIScreen> m_readOnlyStack;

	private int m_changeFrame = -1;
	private int m_fallThroughPressCount;
	private Vector2 m_dragDelta;
	private bool m_hasSentGesture;

	//--- Properties ---
	/// <summary>
	/// The screens in the stack, bottom first.
	/// </summary>
	public static IList<GUIScreen> ScreenStack { get { return Instance ? Instance.m_readOnlyStack : null; } }

	public static GUIScreen CurrentScreen
	{
		get { return (Instance && Instance.m_stack.Count > 0) ? Instance.m_stack[Instance.m_stack.Count - 1] : null; }
	}

	/// <summary>
	/// Touches held down that no widget took.
	/// </summary>
	public static int FallThroughPressCount { get { return Instance ? Instance.m_fallThroughPressCount : 0; } }

	/// <summary>
	/// True while a screen opens or closes or the screen fades, when no new screen should be started.
	/// </summary>
	public static bool IsBlocked
	{
		get
		{
			if (!Instance)
			{
				return false;
			}
			if (ScreenTransitionManager.Instance && ScreenTransitionManager.Instance.IsRunning)
			{
				return true;
			}
			foreach (GUIScreen screen in Instance.m_screens)
			{
				if (screen.IsTransitioning)
				{
					return true;
				}
			}
			return false;
		}
	}

	//--- Stack ---
	public static void SetScreen<T>() where T : GUIScreen
	{
		SetScreens(GUIScreen.Get<T>());
	}

	/// <summary>
	/// Replaces the stack; the screens are given top first.
	/// </summary>
	public static void SetScreens(params GUIScreen[] screens)
	{
		List<GUIScreen> stack = new List<GUIScreen>(screens);
		stack.Reverse();
		Instance.ChangeStack(stack);
	}

	public static void PushScreen<T>() where T : GUIScreen
	{
		PushScreen(GUIScreen.Get<T>());
	}

	public static void PushScreen(GUIScreen screen)
	{
		List<GUIScreen> stack = new List<GUIScreen>(Instance.m_stack);
		stack.Add(screen);
		Instance.ChangeStack(stack);
	}

	/// <summary>
	/// Returns to the screen under the top one; the last screen is never popped.
	/// </summary>
	public static bool PopScreen()
	{
		if (Instance.m_stack.Count <= 1)
		{
			return false;
		}

		List<GUIScreen> stack = new List<GUIScreen>(Instance.m_stack);
		stack.RemoveAt(stack.Count - 1);
		Instance.ChangeStack(stack);
		return true;
	}

	public static void PopAndPushScreen(GUIScreen screen)
	{
		List<GUIScreen> stack = new List<GUIScreen>(Instance.m_stack);
		if (stack.Count > 0)
		{
			stack.RemoveAt(stack.Count - 1);
		}
		stack.Add(screen);
		Instance.ChangeStack(stack);
	}

	public static bool IsScreenInStack(GUIScreen screen)
	{
		return Instance && Instance.m_stack.Contains(screen);
	}

	/// <summary>
	/// The device's back key: the top screen handles it, unless a change is under way.
	/// </summary>
	public static void Back()
	{
		GUIScreen screen = CurrentScreen;
		if (screen && screen.IsOpen && !IsBlocked)
		{
			screen.OnBack();
		}
	}

	//--- Lookup ---
	internal static T GetScreen<T>() where T : GUIScreen
	{
		foreach (GUIScreen screen in Instance.m_screens)
		{
			T found = screen as T;
			if (found)
			{
				return found;
			}
		}
		return null;
	}

	internal static T GetPiece<T>() where T : GUIPiece
	{
		foreach (GUIPiece piece in Instance.m_pieces)
		{
			T found = piece as T;
			if (found)
			{
				return found;
			}
		}
		return null;
	}

	private void ChangeStack(List<GUIScreen> stack)
	{
		GUIScreen previousTop = CurrentScreen;

		m_stack.Clear();
		m_stack.AddRange(stack);

		GUIScreen top = CurrentScreen;
		if (top != previousTop)
		{
			if (previousTop && previousTop.IsOpen)
			{
				previousTop.Close();
			}
			foreach (GUIPiece piece in m_pieces)
			{
				piece.UpdateAutoShow(top);
			}
			m_changeFrame = Time.frameCount;
		}

		if (StackChanged != null)
		{
			StackChanged();
		}
	}

	// The new top opens on a later frame than the change, once the screen it replaces has closed,
	// so what was set going with the change (a location's scene loading, say) is there when it opens.
	private void OpenTopWhenClosed()
	{
		GUIScreen top = CurrentScreen;
		if (!top || top.IsOpen || Time.frameCount == m_changeFrame)
		{
			return;
		}
		foreach (GUIScreen screen in m_screens)
		{
			if (screen.IsTransitioning)
			{
				return;
			}
		}
		top.Open();
	}

	//--- NGUI fall-through events ---
	void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			m_fallThroughPressCount++;
			m_dragDelta = Vector2.zero;
			m_hasSentGesture = false;
		}
		else
		{
			m_fallThroughPressCount = Mathf.Max(0, m_fallThroughPressCount - 1);
		}
	}

	void OnDrag(Vector2 delta)
	{
		m_dragDelta += delta;
		if (m_hasSentGesture || m_dragDelta.magnitude < swipeMinDistance)
		{
			return;
		}

		// One gesture per press, along the larger axis of the drag.
		m_hasSentGesture = true;
		GUIGestureType gesture;
		if (Mathf.Abs(m_dragDelta.x) >= Mathf.Abs(m_dragDelta.y))
		{
			gesture = (m_dragDelta.x < 0f) ? GUIGestureType.SwipeLeft : GUIGestureType.SwipeRight;
		}
		else
		{
			gesture = (m_dragDelta.y < 0f) ? GUIGestureType.SwipeDown : GUIGestureType.SwipeUp;
		}

		GUIScreen screen = CurrentScreen;
		if (screen && screen.IsOpen)
		{
			screen.OnGesture(gesture);
		}
	}

	//--- MonoBehaviour ---
	protected override void Awake()
	{
		base.Awake();

		m_readOnlyStack = m_stack.AsReadOnly();
		m_screens.AddRange(GetComponentsInChildren<GUIScreen>(true));
		m_pieces.AddRange(GetComponentsInChildren<GUIPiece>(true));

		UICamera.fallThrough = gameObject;
	}

	void Start()
	{
		// Every screen starts closed, once each has woken with the scene (GUIScreen_Rating counts runs from
		// its Awake).
		foreach (GUIScreen screen in m_screens)
		{
			screen.gameObject.SetActive(false);
		}

		GUIScreen_Launcher launcher = GUIScreen.Get<GUIScreen_Launcher>();
		if (launcher)
		{
			SetScreens(launcher);
		}
	}

	void Update()
	{
		for (int i = 0; i < m_screens.Count; i++)
		{
			m_screens[i].UpdateTransition();
		}
		OpenTopWhenClosed();

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Back();
		}

		GUIScreen screen = CurrentScreen;
		if (screen && screen.IsOpen)
		{
			screen.OnUpdate();
		}
	}
}
