// Stand-in for Unity's Input: keys, virtual buttons and fingers on the touch screen, as the host sets them
// through EngineLoop. A key or button is down for one frame, as in Unity.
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
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Menu = 319,
		JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
		JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337,
		JoystickButton8 = 338, JoystickButton9 = 339
	}

	public static class Input
	{
		// Names held by the host, names pressed for one frame, and what the current and the last frame saw.
		private sealed class States
		{
			public readonly HashSet<string> held = new HashSet<string>();
			public readonly HashSet<string> pulses = new HashSet<string>();
			public HashSet<string> frame = new HashSet<string>();
			public HashSet<string> lastFrame = new HashSet<string>();

			public void BeginFrame()
			{
				lastFrame = frame;
				frame = new HashSet<string>(held);
				frame.UnionWith(pulses);
				pulses.Clear();
			}

			public void Clear()
			{
				held.Clear();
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

		public static bool GetKey(KeyCode key) { return s_keys.frame.Contains(key.ToString()); }
		public static bool GetKeyDown(KeyCode key) { return Down(s_keys, key.ToString()); }
		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

		public static bool GetButton(string buttonName) { return s_buttons.frame.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return Down(s_buttons, buttonName); }

		private static bool Down(States s, string name) { return s.frame.Contains(name) && !s.lastFrame.Contains(name); }

		// Unity's key names: "a", "1", "escape", "return", "up", "joystick button 0"...
		private static KeyCode KeyFromName(string name)
		{
			string n = name.Trim().ToLowerInvariant();
			if (n.Length == 1 && char.IsLetter(n[0])) { return (KeyCode)n[0]; }
			if (n.Length == 1 && char.IsDigit(n[0])) { return KeyCode.Alpha0 + (n[0] - '0'); }
			if (n.StartsWith("joystick button ")) { return KeyCode.JoystickButton0 + int.Parse(n.Substring(16)); }
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			KeyCode key;
			if (Enum.TryParse(n.Replace(" ", string.Empty), true, out key)) { return key; }
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		//---------------------------------------------------------------------
		// The host's side (through EngineLoop)
		//---------------------------------------------------------------------
		internal static void SetKey(KeyCode key, bool held)
		{
			if (held) { s_keys.held.Add(key.ToString()); }
			else { s_keys.held.Remove(key.ToString()); }
		}

		internal static void PressKey(KeyCode key) { s_keys.pulses.Add(key.ToString()); }

		internal static void SetButton(string name, bool held)
		{
			if (held) { s_buttons.held.Add(name); }
			else { s_buttons.held.Remove(name); }
		}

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
