// The engine's part, for the program and the tests: a fresh world with the launcher scene, frames, and the
// commands that stand in for the touch screen and the keys. Each change of the screen stack is printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Host
{
	public static class GameHost
	{
		/// <summary>
		/// Where the screen changes and the commands' answers are printed.
		/// </summary>
		public static TextWriter Output = Console.Out;

		/// <summary>
		/// Frames run at 60 a second of wall clock time (the program); unpaced otherwise (tests).
		/// </summary>
		public static bool Paced;

		private const float SwipeDistance = 120f;
		private const float PinchStart = 100f;
		private static bool s_printsStack;
		private static GameObject s_touched;
		private static Vector2[] s_fingers = new Vector2[0];

		/// <summary>
		/// A fresh world running the launcher scene; serverUrl empty plays offline. The data folder is
		/// GAME_DATA_DIR's.
		/// </summary>
		public static void Boot(string serverUrl)
		{
			Scenes.ServerUrl = serverUrl ?? "";
			Scenes.Register();
			if (!s_printsStack)
			{
				s_printsStack = true;
				GUIScreenManager.StackChanged += () => Output.WriteLine("frame " + Time.frameCount + ": " + Screens);
			}
			EngineLoop.Reset();
			EngineLoop.LoadScene(Scenes.Launcher);
		}

		/// <summary>
		/// The screen stack, bottom first ("GUIScreen_Hub > GUIScreen_HubShop").
		/// </summary>
		public static string Screens
		{
			get
			{
				StringBuilder text = new StringBuilder("screens:");
				if (GUIScreenManager.ScreenStack != null)
				{
					for (int i = 0; i < GUIScreenManager.ScreenStack.Count; i++)
					{
						text.Append(i == 0 ? " " : " > ").Append(GUIScreenManager.ScreenStack[i].GetType().Name);
					}
				}
				return text.ToString();
			}
		}

		public static void Frames(int count)
		{
			Stopwatch clock = Stopwatch.StartNew();
			for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
			{
				EngineLoop.Step();
				if (Paced)
				{
					int wait = (int)((i + 1) * EngineLoop.FrameDuration * 1000f - clock.ElapsedMilliseconds);
					if (wait > 0)
					{
						System.Threading.Thread.Sleep(wait);
					}
				}
			}
		}

		/// <summary>
		/// Runs frames until the condition holds or the frames run out; true if it holds.
		/// </summary>
		public static bool FramesUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
			{
				Frames(1);
			}
			return condition();
		}

		/// <summary>
		/// One command line: tap PATH, type PATH TEXT, press, release, swipe left|right|up|down, back,
		/// button NAME (an Input button, e.g. Photo, down for a frame), touch PATH [FINGERS], move DX DY,
		/// pinch D, untouch, pause, resume, notification URL, frames N, screens, show [PATH].
		/// </summary>
		public static void Run(string line)
		{
			line = line.Trim();
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
			switch (command)
			{
				case "": break;
				case "tap": Tap(argument); break;
				case "type": Type(argument); break;
				case "press": Press(true); break;
				case "release": Press(false); break;
				case "swipe": Swipe(argument); break;
				case "back": EngineLoop.PressKey(KeyCode.Escape); break;
				case "button": EngineLoop.PressButton(argument); break;
				case "touch": Touch(argument); break;
				case "move": Move(argument); break;
				case "pinch": Pinch(float.Parse(argument, CultureInfo.InvariantCulture)); break;
				case "untouch": Untouch(); break;
				case "pause": EngineLoop.SetPaused(true); break;
				case "resume": EngineLoop.SetPaused(false); break;
				case "notification": OpenFromNotification(argument); break;
				case "frames": Frames(int.Parse(argument)); break;
				case "screens": Output.WriteLine(Screens); break;
				case "show": Show(argument); break;
				default: Output.WriteLine("unknown command: " + line); break;
			}
		}

		//---------------------------------------------------------------------
		// What the screen shows, as text: each visible label's text and each button's and input's path, on the
		// open screens and the pieces showing with them, or under PATH.
		private static void Show(string path)
		{
			if (path.Length > 0)
			{
				GameObject go = Find(path);
				if (go)
				{
					ShowObject(go.transform, path);
				}
				return;
			}
			if (!GUIScreenManager.Instance)
			{
				return;
			}
			foreach (GUIScreen screen in GUIScreenManager.Instance.GetComponentsInChildren<GUIScreen>())
			{
				if (screen.IsOpen)
				{
					ShowObject(screen.transform, screen.name);
				}
			}
			foreach (GUIPiece piece in GUIScreenManager.Instance.GetComponentsInChildren<GUIPiece>())
			{
				if (piece.IsShowing)
				{
					ShowObject(piece.transform, piece.name);
				}
			}
		}

		private static void ShowObject(Transform shown, string path)
		{
			UILabel label = shown.GetComponent<UILabel>();
			if (label && label.enabled && label.text.Length > 0 && Alpha(shown) > 0f)
			{
				Output.WriteLine("label " + path + ": " + label.text.Replace("\n", " / "));
			}
			GUIButton button = shown.GetComponent<GUIButton>();
			if (button)
			{
				Output.WriteLine("button " + path + (button.IsDisabled ? " (disabled)" : "") + (button.IsSelected ? " (selected)" : ""));
			}
			UIInput input = shown.GetComponent<UIInput>();
			if (input)
			{
				Output.WriteLine("input " + path + ": " + input.value);
			}
			foreach (Transform child in shown)
			{
				if (child.gameObject.activeSelf)
				{
					ShowObject(child, path + "/" + child.name + Numbered(child));
				}
			}
		}

		// "#N" when siblings share the name: the N-th active one, as FindNumbered counts.
		private static string Numbered(Transform child)
		{
			int count = 0;
			int active = 0;
			int number = 0;
			foreach (Transform sibling in child.parent)
			{
				if (sibling.name == child.name)
				{
					count++;
					if (sibling.gameObject.activeSelf)
					{
						active++;
						number = sibling == child ? active : number;
					}
				}
			}
			return count > 1 ? "#" + number : "";
		}

		// A widget shows with its own alpha times its parents'.
		private static float Alpha(Transform shown)
		{
			float alpha = 1f;
			for (Transform t = shown; t; t = t.parent)
			{
				UIRect rect = t.GetComponent<UIRect>();
				alpha *= rect ? rect.alpha : 1f;
			}
			return alpha;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// An active object by its path of names, from a root or from any object named as its first part; a later part
		/// "name#N" is the N-th child of that name.
		/// </summary>
		public static GameObject Find(string path)
		{
			GameObject go = path.Contains("#") ? FindNumbered(path) : EngineLoop.Find(path);
			int slash = path.IndexOf('/');
			if (!go && slash > 0)
			{
				GameObject first = EngineLoop.Find(path.Substring(0, slash));
				Transform rest = first ? first.transform.Find(path.Substring(slash + 1)) : null;
				go = rest && rest.gameObject.activeInHierarchy ? rest.gameObject : null;
			}
			if (!go)
			{
				Output.WriteLine("no active object: " + path);
			}
			return go;
		}

		// A path whose parts after the first may end in #N: the N-th active child of that name (a list's elements
		// share their prefab's name).
		private static GameObject FindNumbered(string path)
		{
			string[] parts = path.Split('/');
			GameObject go = EngineLoop.Find(parts[0]);
			for (int i = 1; i < parts.Length && go; i++)
			{
				int hash = parts[i].LastIndexOf('#');
				string name = hash < 0 ? parts[i] : parts[i].Substring(0, hash);
				int number = hash < 0 ? 1 : int.Parse(parts[i].Substring(hash + 1));
				GameObject next = null;
				foreach (Transform child in go.transform)
				{
					if (child.gameObject.activeInHierarchy && child.name == name && --number == 0)
					{
						next = child.gameObject;
						break;
					}
				}
				go = next;
			}
			return go;
		}

		// As NGUI delivers a tap: press, selection, release, click.
		private static void Tap(string path)
		{
			GameObject go = Find(path);
			if (go)
			{
				UICamera.Notify(go, "OnPress", true);
				UICamera.selectedObject = go;
				UICamera.Notify(go, "OnPress", false);
				UICamera.Notify(go, "OnClick", null);
			}
		}

		private static void Type(string argument)
		{
			int space = argument.IndexOf(' ');
			GameObject go = Find(space < 0 ? argument : argument.Substring(0, space));
			UIInput input = go ? go.GetComponent<UIInput>() : null;
			if (input)
			{
				// The player clears the field and types the text (none: the field is left empty).
				input.isSelected = true;
				input.value = "";
				input.Insert(space < 0 ? "" : argument.Substring(space + 1));
				input.Submit();
			}
			else if (go)
			{
				Output.WriteLine("no UIInput on " + argument);
			}
		}

		// A touch on no widget: NGUI sends it to its fall-through object.
		private static void Press(bool pressed)
		{
			EngineLoop.SetTouch(pressed, new Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f));
			UICamera.Notify(UICamera.fallThrough, "OnPress", pressed);
		}

		// Fingers (one, or two a pinch apart) put down at the screen centre on the object at PATH: NGUI sends it
		// OnPress. They stay down, moved by move and pinch (screen pixels), until untouch; frames between them
		// let the game see the touches move.
		private static void Touch(string argument)
		{
			int space = argument.LastIndexOf(' ');
			int fingers;
			if (space < 0 || !int.TryParse(argument.Substring(space + 1), out fingers))
			{
				fingers = 1;
				space = argument.Length;
			}
			GameObject go = Find(argument.Substring(0, space));
			if (go)
			{
				Vector2 centre = new Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f);
				Vector2 apart = new Vector2(PinchStart * 0.5f, 0f);
				s_fingers = fingers > 1 ? new Vector2[] { centre - apart, centre + apart } : new Vector2[] { centre };
				s_touched = go;
				EngineLoop.SetTouches(s_fingers);
				UICamera.Notify(go, "OnPress", true);
			}
		}

		private static void Move(string argument)
		{
			string[] parts = argument.Split(' ');
			Vector2 delta = new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
			for (int i = 0; i < s_fingers.Length; i++)
			{
				s_fingers[i] += delta;
			}
			EngineLoop.SetTouches(s_fingers);
		}

		// The two fingers of a touch move apart by the distance (together when negative).
		private static void Pinch(float distance)
		{
			if (s_fingers.Length > 1)
			{
				s_fingers[0].x -= distance * 0.5f;
				s_fingers[1].x += distance * 0.5f;
				EngineLoop.SetTouches(s_fingers);
			}
		}

		private static void Untouch()
		{
			s_fingers = new Vector2[0];
			EngineLoop.SetTouches(s_fingers);
			if (s_touched)
			{
				UICamera.Notify(s_touched, "OnPress", false);
			}
			s_touched = null;
		}

		// The app goes to the background and is brought back by a tap on a notification carrying the url.
		private static void OpenFromNotification(string url)
		{
			EngineLoop.SetPaused(true);
			P31.Prime31StandIn.OpenedNotification = new Dictionary<string, object> { { "url", url } };
			EngineLoop.SetPaused(false);
		}

		private static void Swipe(string direction)
		{
			Vector2 delta;
			switch (direction)
			{
				case "left": delta = new Vector2(-SwipeDistance, 0f); break;
				case "right": delta = new Vector2(SwipeDistance, 0f); break;
				case "up": delta = new Vector2(0f, SwipeDistance); break;
				case "down": delta = new Vector2(0f, -SwipeDistance); break;
				default: Output.WriteLine("swipe left|right|up|down"); return;
			}
			UICamera.Notify(UICamera.fallThrough, "OnPress", true);
			UICamera.Notify(UICamera.fallThrough, "OnDrag", delta);
			UICamera.Notify(UICamera.fallThrough, "OnPress", false);
		}
	}
}
