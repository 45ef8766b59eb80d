/*
 * Loads the Google Play image name's texture onto the material on enable and unloads it on
 * disable.
 */
using UnityEngine;

public class PlatformImage : MonoBehaviour
{
    public Material material;
    public string testImageName;
    public string iOSImageName;
    public string googlePlayImageName;
    public string amazonImageName;
    public string nookImageName;

    private string GetImageName()
    {
        return googlePlayImageName;
    }

    void OnEnable()
    {
        string imageName = GetImageName();
        // A null or empty name leaves the material's current texture in place.
        if (!string.IsNullOrEmpty(imageName))
            material.mainTexture = AssetManager.LoadAsset<Texture>(imageName, true);
    }

    void OnDisable()
    {
        AssetManager.UnloadTexture(material);
    }
}
