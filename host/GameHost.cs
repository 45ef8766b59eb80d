// The engine's part, for the program and the tests: a fresh world with the launcher scene, frames, and the
// commands that stand in for the touch screen and the keys. Each change of the screen stack is printed.
using System;
using System.Diagnostics;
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
		private static bool s_printsStack;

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
		/// frames N, screens.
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
				case "frames": Frames(int.Parse(argument)); break;
				case "screens": Output.WriteLine(Screens); break;
				default: Output.WriteLine("unknown command: " + line); break;
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// An active object by its path of names, from a root or from any object named as its first part.
		/// </summary>
		public static GameObject Find(string path)
		{
			GameObject go = EngineLoop.Find(path);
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
				input.isSelected = true;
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
