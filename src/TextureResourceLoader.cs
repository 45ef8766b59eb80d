using System.Collections;
using UnityEngine;

/// <summary>
/// Shows a texture from Resources on a UITexture, by name; the texture arrives a frame after the
/// name is set.
/// </summary>
public class TextureResourceLoader : MonoBehaviour
{
	public UITexture uiTexture;

	private string m_textureName;

	public string TextureName
	{
		get { return m_textureName; }
		set
		{
			m_textureName = value;
			StopAllCoroutines();
			StartCoroutine(LoadTexture(value));
		}
	}

	private IEnumerator LoadTexture(string textureName)
	{
		yield return null;

		uiTexture.mainTexture = string.IsNullOrEmpty(textureName) ? null : Resources.Load<Texture>(textureName);
	}
}
