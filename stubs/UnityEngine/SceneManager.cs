// Stand-in for Unity's scene loading and Resources: there are no scene or asset files; the host builds what is
// asked for by name (EngineLoop.SceneBuilder, EngineLoop.AssetLoader). A scene loads at the end of the frame,
// as in Unity.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Additive = 1
	}

	public static class SceneManager
	{
		// Only additive loads are asked for.
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Engine.QueueSceneLoad(sceneName);
		}

		// The scene's root objects go at once; the operation is done.
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			Engine.UnloadScene(sceneName);
			AsyncOperation op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}
}

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path, System.Type systemTypeInstance)
		{
			return EngineLoop.AssetLoader == null ? null : EngineLoop.AssetLoader(path, systemTypeInstance);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static void UnloadAsset(Object assetToUnload) { }
	}
}
