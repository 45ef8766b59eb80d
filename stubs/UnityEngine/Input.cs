// Stand-in for Unity's Input: key and virtual button presses and fingers on the touch screen, as the host
// sets them through EngineLoop. A pressed key or button is down for one frame, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		Escape = 27,
		JoystickButton0 = 330
	}

	public static class Input
	{
		// Names pressed for the next frame, and what the current and the last frame saw.
		private sealed class States
		{
			public HashSet<string> pulses = new HashSet<string>();
			public HashSet<string> frame = new HashSet<string>();
			public HashSet<string> lastFrame = new HashSet<string>();

			public void BeginFrame()
			{
				lastFrame = frame;
				frame = pulses;
				pulses = new HashSet<string>();
			}

			public void Clear()
			{
				pulses.Clear();
				frame.Clear();
				lastFrame.Clear();
			}
		}

		private static readonly States s_keys = new States();
		private static readonly States s_buttons = new States();
		private static Vector2[] s_fingers = new Vector2[0];
		private static Vector2[] s_lastFingers = new Vector2[0];
		private static Touch[] s_touches = new Touch[0];

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }

		public static bool GetKeyDown(KeyCode key) { return Down(s_keys, key.ToString()); }
		public static bool GetKey(string name) { return s_keys.frame.Contains(KeyFromName(name).ToString()); }

		public static bool GetButton(string buttonName) { return s_buttons.frame.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return Down(s_buttons, buttonName); }

		private static bool Down(States s, string name) { return s.frame.Contains(name) && !s.lastFrame.Contains(name); }

		// Unity's key names: "escape", "joystick button 0"...
		private static KeyCode KeyFromName(string name)
		{
			KeyCode key;
			if (Enum.TryParse(name.Replace(" ", string.Empty), true, out key)) { return key; }
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		//---------------------------------------------------------------------
		// The host's side (through EngineLoop)
		//---------------------------------------------------------------------
		internal static void PressKey(KeyCode key) { s_keys.pulses.Add(key.ToString()); }

		internal static void PressButton(string name) { s_buttons.pulses.Add(name); }

		internal static void SetFinger(bool held, Vector2 position)
		{
			SetFingers(held ? new Vector2[] { position } : new Vector2[0]);
		}

		internal static void SetFingers(Vector2[] positions)
		{
			s_fingers = (Vector2[])positions.Clone();
		}

		internal static void BeginFrame()
		{
			s_keys.BeginFrame();
			s_buttons.BeginFrame();
			// A lifted finger is seen once more, Ended where it was.
			s_touches = new Touch[Math.Max(s_fingers.Length, s_lastFingers.Length)];
			for (int i = 0; i < s_touches.Length; i++)
			{
				if (i >= s_fingers.Length)
				{
					s_touches[i].position = s_lastFingers[i];
					s_touches[i].phase = TouchPhase.Ended;
				}
				else
				{
					s_touches[i].position = s_fingers[i];
					if (i >= s_lastFingers.Length) { s_touches[i].phase = TouchPhase.Began; }
					else { s_touches[i].phase = s_fingers[i] == s_lastFingers[i] ? TouchPhase.Stationary : TouchPhase.Moved; }
				}
			}
			s_lastFingers = s_fingers;
		}

		internal static void Reset()
		{
			s_keys.Clear();
			s_buttons.Clear();
			s_fingers = new Vector2[0];
			s_lastFingers = new Vector2[0];
			s_touches = new Touch[0];
		}
	}
}
