using UnityEngine;

/// <summary>
/// Loads the game's loose assets by name from Resources.
/// </summary>
public static class AssetManager
{
	public static T LoadAsset<T>(string name, bool logIfMissing) where T : Object
	{
		T asset = Resources.Load<T>(name);
		if (asset == null && logIfMissing)
		{
			Debug.LogWarning(string.Format("AssetManager: no asset '{0}'", name));
		}
		return asset;
	}

	/// <summary>
	/// Takes the material's texture off it and lets it go.
	/// </summary>
	public static void UnloadTexture(Material material)
	{
		Texture texture = material.mainTexture;
		material.mainTexture = null;
		if (texture)
		{
			Resources.UnloadAsset(texture);
		}
	}
}
