// Part of the Unity stand-in, with a name Unity doesn't use: what the host needs beyond Unity's API. It steps
// frames, resets the world for tests, builds scenes and assets on request, and delivers input.
using System;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// Builds the named scene's objects, for LoadScene below and SceneManager.LoadScene. While it builds, no
		// script wakes; when it is done, every object wakes as in a loaded scene (Awake, OnEnable; Start on the
		// next frame).
		public static Action<string> SceneBuilder;

		// Gives the asset at a path for Resources.Load(path), or null.
		public static Func<string, Type, Object> AssetLoader;

		// Raised at the start of Reset, before the world goes: other stand-ins clear their statics here.
		public static event Action Resetting;

		public static float FrameDuration { get { return Time.FrameDuration; } }
		public static int ErrorCount { get { return Debug.s_errorCount; } }
		public static bool QuitRequested { get { return Application.s_quitRequested; } }

		// One frame of 1/60 s: Start, FixedUpdate, Update, coroutines, LateUpdate, end of frame, destroys,
		// scene loads, then the frame's web requests finish.
		public static void Step() { Engine.Step(); }

		// Loads a scene now, as the first scene or a test's: everything else goes (but DontDestroyOnLoad objects).
		public static void LoadScene(string name) { Engine.LoadScene(name, false); }

		// A fresh world: every object destroyed (OnDisable and OnDestroy run), time, input, random and the
		// engine's statics reset; PlayerPrefs read again from the data folder.
		// SceneBuilder and AssetLoader stay.
		public static void Reset()
		{
			if (Resetting != null) { Resetting(); }
			Engine.Reset();
			Camera.ResetAll();
			Physics2D.Reset();
			Time.Reset();
			Input.Reset();
			Random.Reset();
			Application.Reset();
			PlayerPrefs.Reload();
			RenderTexture.active = null;
			Debug.s_errorCount = 0;
		}

		// The end of the program: OnApplicationQuit to every script on an active object.
		public static void Shutdown()
		{
			Engine.CallAllActive("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		// The app going to the background and back: OnApplicationPause and OnApplicationFocus.
		public static void SetPaused(bool paused)
		{
			Engine.CallAllActive("OnApplicationPause", paused);
			Engine.CallAllActive("OnApplicationFocus", !paused);
		}

		// A template object outside the scene, for Instantiate: it is under an inactive holder, so it never runs,
		// and Find does not see it. Its copies are made active at the root or under their parent.
		public static GameObject CreatePrefab(string name)
		{
			if (!Engine.s_prefabHolder)
			{
				Engine.s_prefabHolder = new GameObject("(prefabs)");
				Engine.s_prefabHolder.SetActive(false);
				Engine.s_prefabHolder.m_dontDestroyOnLoad = true;
			}
			GameObject go = new GameObject(name);
			go.transform.SetParent(Engine.s_prefabHolder.transform, false);
			return go;
		}

		// An active object by a path of names from a root ("UI Root/Camera/Title/GoButton"), or by a name.
		public static GameObject Find(string path)
		{
			return Engine.FindByPath(path.StartsWith("/") || !path.Contains("/") ? path : "/" + path);
		}

		//---------------------------------------------------------------------
		// Input: a press lasts one frame.
		//---------------------------------------------------------------------
		public static void PressKey(KeyCode key) { Input.PressKey(key); }
		public static void PressButton(string buttonName) { Input.PressButton(buttonName); }

		// One finger on the screen (pixels from the bottom left): Began, Moved or Stationary while held, Ended the
		// frame after it is lifted.
		public static void SetTouch(bool held, Vector2 position) { Input.SetFinger(held, position); }

		// The fingers now on the screen (none = all lifted); a finger keeps its place in the array.
		public static void SetTouches(Vector2[] positions) { Input.SetFingers(positions); }
	}
}
