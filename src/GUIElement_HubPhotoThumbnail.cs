using UnityEngine;

/// <summary>
/// A photo's thumbnail in the album. The thumbnail image is loaded while the element is active,
/// so thumbnails scrolled out of view hold no texture.
/// </summary>
public class GUIElement_HubPhotoThumbnail : GUIElement_Base
{
	public GUIButton button;
	public UITexture thumbnailTexture;
	public GameObject selectedObject;
	public GameObject newObject;

	private int m_screenshotId;
	private bool m_isLoaded;

	public int ScreenshotId
	{
		get { return m_screenshotId; }
		set
		{
			Unload();
			m_screenshotId = value;
			if (isActiveAndEnabled)
			{
				Load();
			}
		}
	}

	public bool IsSelected
	{
		set { selectedObject.SetActive(value); }
	}

	public bool IsNew
	{
		set { newObject.SetActive(value); }
	}

	private void Load()
	{
		if (!m_isLoaded && m_screenshotId != 0)
		{
			m_isLoaded = true;
			ScreenshotManager.Instance.LoadThumbnailImage(thumbnailTexture, m_screenshotId);
		}
	}

	private void Unload()
	{
		if (m_isLoaded)
		{
			m_isLoaded = false;
			ScreenshotManager.Instance.UnloadThumbnailImage(thumbnailTexture, m_screenshotId);
		}
	}

	void OnEnable()
	{
		Load();
	}

	void OnDisable()
	{
		Unload();
	}
}
