/*
 * Captures gameplay screenshots, saves each as a JPEG image plus thumbnail under the persistent
 * data path, and keeps a CSV index of their metadata that is loaded in Awake and rewritten after
 * every change. TakeScreenshot runs a coroutine that renders the sky and main cameras offscreen,
 * crops the result to aspectRatio, builds a thumbnail, writes the files and reports the new id.
 * Callers display a screenshot by registering a Material or UITexture through the Load methods. A
 * per-id ScreenshotReference tracks those consumers, and the Loader coroutine loads missing
 * textures from disk, frees unused ones and drops empty references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using String = System.String;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScreenshotManager : Singleton<ScreenshotManager>
{
	/// <summary>
	/// Metadata row for one stored screenshot; its field order matches the CSV columns written by
	/// SaveMetadata and read back by LoadMetadata.
	/// </summary>
	public class Screenshot
	{
		public int screenshotId;
		public string imageName;
		public int imageWidth;
		public int imageHeight;
		public string thumbnailName;
		public int thumbnailWidth;
		public int thumbnailHeight;
		public string mission;
		public string costume;
		public int score;
		public int viewCount;
	}

	/// <summary>
	/// Runtime state for one displayed screenshot: the loaded textures and every Material and
	/// UITexture that wants them. The Loader keeps a texture loaded while its consumer lists are
	/// non-empty and destroys it once they are empty.
	/// </summary>
	public class ScreenshotReference
	{
		public int screenshotId;
		public Screenshot screenshot;
		public Texture2D image;
		public Texture2D thumbnail;
		public List<Material> materials = new List<Material>();
		public List<Material> thumbnailMaterials = new List<Material>();
		public List<UITexture> uiTextures = new List<UITexture>();
		public List<UITexture> thumbnailUITextures = new List<UITexture>();

		public ScreenshotReference(Screenshot screenshot)
		{
			screenshotId = screenshot.screenshotId;
			this.screenshot = screenshot;
		}
	}

	/// <summary>
	/// Final image height in pixels; the capture renders at this height times superSampling, and
	/// thumbnails are sized from the final height.
	/// </summary>
	public int maxImageHeight = 1024;
	/// <summary>
	/// Thumbnail side as a fraction of image height; its floored inverse is also the pixel step of
	/// the fast thumbnail path.
	/// </summary>
	public float thumbnailScale = 0.2f;
	public int jpgEncodeQuality = 90;
	public int antiAliasing = 4;

	private List<Screenshot>			m_screenshots = new List<Screenshot>();
	private List<ScreenshotReference>	m_screenshotReferences = new List<ScreenshotReference>();
	/// <summary>
	/// Highest id read at load, then the id of the last capture, or the highest remaining id after
	/// the recent one is deleted; 0 when there are none.
	/// </summary>
	private int							m_recentScreenshotId;
	/// <summary>
	/// Target width/height ratio: captures are cropped to it, and materials crop their displayed
	/// texture to it.
	/// </summary>
	public float aspectRatio = 1.0f;

	//---------------------------------------------------------------------------------------------
	public List<Screenshot> Screenshots
	{
		get { return m_screenshots; }
	}

	public int ScreenshotCount
	{
		get { return m_screenshots.Count; }
	}

	public int RecentScreenshotId
	{
		get { return m_recentScreenshotId; }
	}


	//---------------------------------------------------------------------------------------------
	public void AddScreenshotViewCount(int screenshotId)
	{
		// Unknown ids are ignored; a match is saved to disk immediately.
		var screenshot = m_screenshots.Find(s => { return s.screenshotId == screenshotId; });
		if (screenshot != null)
		{
			screenshot.viewCount += 1;
			SaveMetadata();
		}
	}

	public void MarkAllScreenshotsViewed()
	{
		// Only entries still at 0 views change, so the file is rewritten only if at least one did.
		bool changed = false;
		for (int i = 0; i < m_screenshots.Count; ++i)
		{
			if (m_screenshots[i].viewCount == 0)
			{
				m_screenshots[i].viewCount = 1;
				changed = true;
			}
		}

		if (changed)
		{
			SaveMetadata();
		}
	}
		
	/// <summary>
	/// Returns immediately; the capture finishes at least one frame later inside the coroutine,
	/// which passes the new id to screenshotTakenCallback. The coroutine is started by its method
	/// name, so renaming that method stops captures from starting. The fast point-sampled thumbnail
	/// is always chosen here.
	/// </summary>
	public void TakeScreenshot(Action<int> screenshotTakenCallback, 
							   float xOffsetPercentage, float superSampling, 
							   CameraTargetCallback mainCameraTargetCallback)
	{
		var coroutineData = new CoroutineData()
		{
			screenshotTakenCallback = screenshotTakenCallback,
			xOffsetPercentage = xOffsetPercentage,
			superSampling = superSampling,
			useQualityThumbnail = false,
			mainCameraTargetCallback = mainCameraTargetCallback
		};

		StartCoroutine("ScreenshotCoroutineRenderTexture", coroutineData);
	}

	//---------------------------------------------------------------------------------------------
	public void LoadImage(Material material, int screenshotId)
	{
		// Registers the material as a consumer of the full image. A reference is created on demand
		// only if metadata exists for the id, otherwise nothing happens; registering twice is a
		// no-op. An image already in memory is assigned now, otherwise the Loader assigns it after
		// reading it from disk.
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			if (reference.materials.Contains(material))
			{
				return;
			}
		}
		else
		{
			reference = CreateReference(screenshotId);
			if (reference == null)
			{
				return;
			}
		}

		reference.materials.Add(material);

		if (reference.image)
		{
			AssignTexture(material, reference.image);
		}
	}

	public void UnloadImage(Material material, int screenshotId)
	{
		// Removing the consumer lets the Loader free the texture once nothing else uses it; the
		// material is cleared even when the id has no reference.
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			reference.materials.Remove(material);
		}

		material.mainTexture = null;
	}

	public void LoadThumbnailImage(Material material, int screenshotId)
	{
		// Same registration as the material LoadImage, but against the thumbnail texture and its
		// consumer list.
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			if (reference.thumbnailMaterials.Contains(material))
			{
				return;
			}
		}
		else
		{
			reference = CreateReference(screenshotId);
			if (reference == null)
			{
				return;
			}
		}

		reference.thumbnailMaterials.Add(material);

		if (reference.thumbnail)
		{
			AssignTexture(material, reference.thumbnail);
		}
	}

	public void UnloadThumbnailImage(Material material, int screenshotId)
	{
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			reference.thumbnailMaterials.Remove(material);
		}

		material.mainTexture = null;
	}

	public void LoadImage(UITexture uiTexture, int screenshotId)
	{
		// UITexture counterpart of the material LoadImage; UITextures receive the texture without
		// the aspect crop.
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			if (reference.uiTextures.Contains(uiTexture))
			{
				return;
			}
		}
		else
		{
			reference = CreateReference(screenshotId);
			if (reference == null)
			{
				return;
			}
		}

		reference.uiTextures.Add(uiTexture);

		if (reference.image)
		{
			AssignTexture(uiTexture, reference.image);
		}
	}

	public void UnloadImage(UITexture uiTexture, int screenshotId)
	{
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			reference.uiTextures.Remove(uiTexture);
		}

		uiTexture.mainTexture = null;
	}

	public void LoadThumbnailImage(UITexture uiTexture, int screenshotId)
	{
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			if (reference.thumbnailUITextures.Contains(uiTexture))
			{
				return;
			}
		}
		else
		{
			reference = CreateReference(screenshotId);
			if (reference == null)
			{
				return;
			}
		}

		reference.thumbnailUITextures.Add(uiTexture);

		if (reference.thumbnail)
		{
			AssignTexture(uiTexture, reference.thumbnail);
		}
	}

	public void UnloadThumbnailImage(UITexture uiTexture, int screenshotId)
	{
		var reference = FindReference(screenshotId);
		if (reference != null)
		{
			reference.thumbnailUITextures.Remove(uiTexture);
		}

		uiTexture.mainTexture = null;
	}


	//-----------------------------------------------------------------------------------------------
	public void DeleteImage(int screenshotId)
	{
		var screenshot = m_screenshots.Find(s => { return s.screenshotId == screenshotId; });
		if (screenshot != null)
		{
			// An empty path, returned for a blank file name, makes File.Exists false so nothing is
			// deleted.
			string imageFullPath = GetImageFullPath(screenshotId);
			if (File.Exists(imageFullPath))
			{
				File.Delete(imageFullPath);
			}
			else
			{

			}

			string thumbnailFullPath = GetThumbnailImageFullPath(screenshotId);
			if (File.Exists(thumbnailFullPath))
			{
				File.Delete(thumbnailFullPath);
			}
			else
			{

			}

			// The index is rewritten right after removal so the deleted entry does not come back
			// on the next load.
			m_screenshots.Remove(screenshot);
			SaveMetadata();

			// If the newest screenshot was deleted, the newest remaining id becomes the recent
			// one, or 0 if none remain.
			if (screenshotId == m_recentScreenshotId)
			{
				m_recentScreenshotId = 0;
				foreach (var s in m_screenshots)
				{
					m_recentScreenshotId = Mathf.Max(m_recentScreenshotId, s.screenshotId);
				}
			}

		}
		else
		{

		}
	}


	//---------------------------------------------------------------------------------------------
	public string GetImageFullPath(int screenshotId)
	{
		// The full path is the persistent data path, a slash, then the stored file name; an empty
		// string is returned for unknown ids.
		var screenshot = m_screenshots.Find(s => { return s.screenshotId == screenshotId; });
		if (screenshot != null && !String.IsNullOrEmpty(screenshot.imageName))
		{
			return BaseScreenshotPath + screenshot.imageName;
		}

		return String.Empty;
	}

	public string GetThumbnailImageFullPath(int screenshotId)
	{
		var screenshot = m_screenshots.Find(s => { return s.screenshotId == screenshotId; });
		if (screenshot != null && !String.IsNullOrEmpty(screenshot.thumbnailName))
		{
			return BaseScreenshotPath + screenshot.thumbnailName;
		}

		return String.Empty;
	}

	public bool IsScreenshotReady(int screenshotId)
	{
		// True once an entry with this id is in the index; a capture adds it in the same
		// uninterrupted step that writes its files.
		var screenshot = m_screenshots.Find(s => { return s.screenshotId == screenshotId; });
		return screenshot != null;
	}


	//---------------------------------------------------------------------------------------------
	private IEnumerator ScreenshotCoroutineRenderTexture(CoroutineData coroutineData)
	{
		CameraTarget target = null;
		// When a target callback is given, the main camera is snapped to that target before the
		// wait, again just before rendering, and reverted after the pixels are read.
		if (coroutineData.mainCameraTargetCallback != null)
		{
			target = coroutineData.mainCameraTargetCallback.Invoke();
			MainCamera.Instance.SnapToTemporaryTarget(target);
		}

		// Waits one frame, then until the next frame has finished rendering, before capturing.
		yield return 0;
		yield return new WaitForEndOfFrame();

		if (target != null)
		{
			MainCamera.Instance.SnapToTemporaryTarget(target);
		}

		// Example: maxImageHeight 1024 and superSampling 2 on a 1920x1080 screen give 2048 high
		// and 1920*2048/1080 = 3640 wide after integer division. superSampling below 1 is treated
		// as 1.
		int captureImageHeight = (int)(maxImageHeight * Mathf.Max(1, coroutineData.superSampling));
		int aspectWidth = Screen.width * captureImageHeight / Screen.height;

		RenderTexture renderTex = new RenderTexture(aspectWidth, captureImageHeight, 24);
		RenderTexture oldRenderTex = RenderTexture.active;
		// ReadPixels reads from RenderTexture.active, so the offscreen texture is made active here
		// and the previous one is restored after reading.
		RenderTexture.active = renderTex;

		// Both cameras render into the same target in array order, sky camera first, and each gets
		// its own target texture back afterwards.
		Camera[] cams = new Camera[] { SkyDome.Instance.skyCamera, MainCamera.Instance.GetComponent<Camera>() };
		foreach (Camera cam in cams)
		{
			RenderTexture oldTargetTexture = cam.targetTexture;
			cam.targetTexture = renderTex;
			cam.Render();
			cam.targetTexture = oldTargetTexture;
		}

		// The crop keeps the full capture height and takes height times aspectRatio as width; with
		// aspectRatio 1 in the example that is 2048.
		int imageWidth = Mathf.FloorToInt(renderTex.height * aspectRatio);
		int imageHeight = renderTex.height;

		float xOffset = coroutineData.xOffsetPercentage * renderTex.width;

		Texture2D image = new Texture2D(imageWidth, imageHeight, TextureFormat.RGB24, false);

		// Centred horizontally, shifted by xOffsetPercentage of the capture width, then clamped
		// inside it. Example: 3640/2 - 1024 + 0.1*3640 = 796 + 364 = 1160, within the allowed 0 to
		// 1592.
		Rect readRect = new Rect(
			renderTex.width / 2f - imageWidth / 2 + xOffset,
			0,
			imageWidth,
			imageHeight);
		readRect.x = Mathf.Clamp(readRect.x, 0, renderTex.width - imageWidth);
		image.ReadPixels(readRect, 0, 0);

		image.Apply();

		RenderTexture.active = oldRenderTex;

		if (coroutineData.mainCameraTargetCallback != null)
		{
			MainCamera.Instance.RevertFromTemporaryTarget();
		}

		// Reached when superSampling lifts the capture above maxImageHeight; TextureScale.Bilinear
		// is called with maxImageHeight for both target dimensions, and the recorded sizes are
		// re-read from the texture.
		if (image.height > maxImageHeight)
		{
			TextureScale.Bilinear(image, maxImageHeight, maxImageHeight);
			imageWidth = image.width;
			imageHeight = image.height;
		}

		Texture2D thumbnail;
		// Thumbnails are square, with side floor(image height * thumbnailScale).
		int thumbnailImageSize = Mathf.FloorToInt(image.height * thumbnailScale);

		if (coroutineData.useQualityThumbnail)
		{
			thumbnail = UnityEngine.Object.Instantiate(image);
			TextureScale.Bilinear(thumbnail, thumbnailImageSize, thumbnailImageSize);
		}
		else
		{
			// The fast path copies every n-th pixel, n being floor(1/thumbnailScale). Example:
			// thumbnailScale 0.25 on a 1024-high image gives a 256-pixel thumbnail sampling pixels
			// 0, 4, ... 1020.
			int thumbnailScaleInv = Mathf.FloorToInt(1 / thumbnailScale);
			thumbnail = new Texture2D(thumbnailImageSize, thumbnailImageSize, TextureFormat.RGB24, false);
			for (int y = 0; y < thumbnail.height; ++y)
			{
				for (int x = 0; x < thumbnail.width; ++x)
				{
					thumbnail.SetPixel(x, y, image.GetPixel(x * thumbnailScaleInv, y * thumbnailScaleInv));
				}
			}
			thumbnail.Apply();
		}

		int screenshotId = GetNextScreenshotId();
		string imageName = GetImageName(screenshotId);
		string thumbnailName = GetThumbnailImageName(screenshotId);

		Screenshot screenshot = new Screenshot();
		screenshot.screenshotId = screenshotId;
		screenshot.imageName = imageName;
		screenshot.imageWidth = image.width;
		screenshot.imageHeight = image.height;
		screenshot.thumbnailName = thumbnailName;
		screenshot.thumbnailWidth = thumbnail.width;
		screenshot.thumbnailHeight = thumbnail.height;
		// Without a Mission instance the mission name is empty and the score is 0.
		screenshot.mission = Mission.Instance ? Mission.Instance.name : String.Empty;
		screenshot.costume = ItemManager.Instance.GetItemSet("costume").EquippedItem.name;
		screenshot.score = Mission.Instance ? Mission.Instance.Score : 0;
		screenshot.viewCount = 0;

		m_screenshots.Add(screenshot);
		// The new textures sit in a reference with no consumers, so the Loader's next pass
		// destroys them and drops the reference unless something registers for this id first.
		m_screenshotReferences.Add(new ScreenshotReference(screenshot) { image = image, thumbnail = thumbnail });

		byte[] imageBytes = image.EncodeToJPG(jpgEncodeQuality);
		byte[] thumbnailBytes = thumbnail.EncodeToJPG(jpgEncodeQuality);

		File.WriteAllBytes(BaseScreenshotPath + imageName, imageBytes);
		File.WriteAllBytes(BaseScreenshotPath + thumbnailName, thumbnailBytes);

		// The index is saved only after both files are written.
		SaveMetadata();

		UnityEngine.Object.Destroy(renderTex);

		// The recent id and callback come last, once the files and index entry exist.
		m_recentScreenshotId = screenshotId;

		if (coroutineData.screenshotTakenCallback != null)
		{
			coroutineData.screenshotTakenCallback(screenshotId);
		}
	}

	//---------------------------------------------------------------------------------------------
	private struct CoroutineData
	{
		public Action<int> screenshotTakenCallback;
		public float xOffsetPercentage;
		public float superSampling;
		public bool useQualityThumbnail;
		public CameraTargetCallback mainCameraTargetCallback;
	}

	//---------------------------------------------------------------------------------------------
	public delegate CameraTarget CameraTargetCallback();

	//---------------------------------------------------------------------------------------------
	private void LoadMetadata()
	{
		// Replaces the in-memory list only when the index file exists. Columns are read in the
		// order SaveMetadata writes them, and rows with id 0 are skipped. Any exception is
		// swallowed, keeping the rows added before it.
		try
		{
			string path = GetMetadataPath();
			if (File.Exists(path))
			{
				m_screenshots.Clear();

				using (CSVReader reader = new CSVReader(path, false))
				{
					while (reader.NextRow())
					{
						var screenshot = new Screenshot()
						{
							screenshotId = reader.ReadInt(),
							imageName = reader.ReadString(),
							imageWidth = reader.ReadInt(),
							imageHeight = reader.ReadInt(),
							thumbnailName = reader.ReadString(),
							thumbnailWidth = reader.ReadInt(),
							thumbnailHeight = reader.ReadInt(),
							mission = reader.ReadString(),
							costume = reader.ReadString(),
							score = reader.ReadInt(),
							viewCount = reader.ReadInt(),
						};

						if (screenshot.screenshotId != 0)
						{
							m_screenshots.Add(screenshot);
							m_recentScreenshotId = Mathf.Max(m_recentScreenshotId, screenshot.screenshotId);
						}
					}
				}
			}
			else
			{
			}
		}
		catch (Exception)
		{

		}
	}

	private void SaveMetadata()
	{
		try
		{
			string path = GetMetadataPath();
			// The whole file is rewritten from m_screenshots each time under a header of column
			// names; the write order must stay aligned with LoadMetadata's reads. Errors are
			// swallowed.
			using (CSVWriter writer = new CSVWriter(path, "screenshot_id", "image_name", "image_width", "image_height",
				"thumbnail_name", "thumbnail_width", "thumbnail_height",
				"mission", "costume", "score", "view_count"))
			{
				foreach (var screenshot in m_screenshots)
				{
					writer.WriteInt(screenshot.screenshotId);
					writer.WriteString(screenshot.imageName);
					writer.WriteInt(screenshot.imageWidth);
					writer.WriteInt(screenshot.imageHeight);
					writer.WriteString(screenshot.thumbnailName);
					writer.WriteInt(screenshot.thumbnailWidth);
					writer.WriteInt(screenshot.thumbnailHeight);

					writer.WriteString(screenshot.mission);
					writer.WriteString(screenshot.costume);
					writer.WriteInt(screenshot.score);
					writer.WriteInt(screenshot.viewCount);
					writer.EndRow();
				}
			}
		}
		catch (Exception)
		{

		}
	}


	//---------------------------------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		// Metadata is loaded before the Loader starts, so Load calls after Awake can find their
		// ids.
		LoadMetadata();

		StartCoroutine(Loader());
	}


	//---------------------------------------------------------------------------------------------
	// Image/Thumbnail Loader
	//---------------------------------------------------------------------------------------------

	//---------------------------------------------------------------------------------------------
	private void AssignTexture(Material material, Texture2D texture)
	{
		material.mainTexture = texture;

		// Crop the texture horizontally so that it is displayed at the configured aspect ratio.
		float textureAspectRatio = (float) texture.width / texture.height;
		// Example: aspectRatio 1 and a 1280x720 texture give 0.5625, so the offset is 0.21875 and
		// the scale 0.5625, showing the centred middle part of the width.
		float displayAspectRatio = aspectRatio / textureAspectRatio;
		material.mainTextureOffset = new Vector2((1 - displayAspectRatio) * 0.5f, 0);
		material.mainTextureScale = new Vector2(displayAspectRatio, 1);
	}

	private void AssignTexture(UITexture uiTexture, Texture2D texture)
	{
		uiTexture.mainTexture = texture;
	}

	private IEnumerator LoadImage(ScreenshotReference reference, bool isThumbnail)
	{
		// Builds a file URL for WWW from the stored name of either the thumbnail or the full
		// image.
		string path = "file://" + BaseScreenshotPath + (isThumbnail ? reference.screenshot.thumbnailName : reference.screenshot.imageName);

		WWW www = null;
		try
		{
			www = new WWW(path);
		}
		catch (Exception ex)
		{
			
		}
		yield return www;

		// LoadImageIntoTexture replaces the 4x4 placeholder with the decoded image at its real
		// size.
		var texture = new Texture2D(4, 4);
		www.LoadImageIntoTexture(texture);
		www.Dispose();
		// A negative mip bias makes sampling prefer sharper mip levels.
		texture.mipMapBias = -1.0f;
		if (isThumbnail)
		{
			reference.thumbnail = texture;
		}
		else
		{
			reference.image = texture;
		}

		// Every consumer registered while the load was in progress receives the texture as well.
		var materials = isThumbnail ? reference.thumbnailMaterials : reference.materials;
		foreach (var material in materials)
		{
			AssignTexture(material, texture);
		}

		var uiTextures = isThumbnail ? reference.thumbnailUITextures : reference.uiTextures;
		foreach (var uiTexture in uiTextures)
		{
			AssignTexture(uiTexture, texture);
		}
	}

	private IEnumerator Loader()
	{
		// Runs for the object's lifetime, thumbnails first, then images, then pruning, then one
		// frame's wait. Each missing texture is loaded with a yield, so loads happen one at a time
		// and a pass can span several frames; the loops recheck Count so references added
		// meanwhile are still visited.
		while (true)
		{
			// Thumbnails
			for (int i = 0; i < m_screenshotReferences.Count; ++i)
			{
				var reference = m_screenshotReferences[i];
				if (reference.thumbnailMaterials.Count > 0 || reference.thumbnailUITextures.Count > 0)
				{
					if (reference.thumbnail == null)
					{
						yield return StartCoroutine(LoadImage(reference, true));
					}
				}
				else if (reference.thumbnail != null)
				{
					UnityEngine.Object.Destroy(reference.thumbnail);
					reference.thumbnail = null;
				}
			}

			// Images
			for (int i = 0; i < m_screenshotReferences.Count; ++i)
			{
				var reference = m_screenshotReferences[i];
				if (reference.materials.Count > 0 || reference.uiTextures.Count > 0)
				{
					if (reference.image == null)
					{
						yield return StartCoroutine(LoadImage(reference, false));
					}
				}
				else if (reference.image != null)
				{
					UnityEngine.Object.Destroy(reference.image);
					reference.image = null;
				}
			}

			// Remove useless references
			for (int i = 0; i < m_screenshotReferences.Count; /*nothing*/)
			{
				var reference = m_screenshotReferences[i];
				// A reference is kept while it holds any texture or any consumer; removal leaves i
				// unchanged so the next entry is not skipped.
				if (reference.image != null || reference.thumbnail != null ||
					reference.materials.Count > 0 || reference.thumbnailMaterials.Count > 0 ||
					reference.uiTextures.Count > 0 || reference.thumbnailUITextures.Count > 0)
				{
					++i;
				}
				else
				{
					m_screenshotReferences.RemoveAt(i);
				}
			}

			yield return null;
		}
	}


	//---------------------------------------------------------------------------------------------
	private static string BaseScreenshotPath
	{
		get { return Application.persistentDataPath + "/"; }
	}

	private static string GetImageName(int screenshotId)
	{
		// The id is zero-padded to ten digits by the D010 format.
		return "ski_safari_2_screenshot_" + screenshotId.ToString("D010") + ".jpg";
	}

	private static string GetThumbnailImageName(int screenshotId)
	{
		return "ski_safari_2_screenshot_" + screenshotId.ToString("D010") + "_thumb.jpg";
	}

  private static string GetMetadataPath()
  {
    return Application.persistentDataPath + "/index.dat";
  }

  private ScreenshotReference FindReference(int screenshotId)
  {
    for (int i = 0; i < m_screenshotReferences.Count; ++i)
    {
      if (m_screenshotReferences[i].screenshotId == screenshotId)
      {
        return m_screenshotReferences[i];
      }
    }
    return null;
  }

  private Screenshot FindScreenshot(int screenshotId)
  {
    for (int i = 0; i < m_screenshots.Count; ++i)
    {
      if (m_screenshots[i].screenshotId == screenshotId)
      {
        return m_screenshots[i];
      }
    }
    return null;
  }

  private ScreenshotReference CreateReference(int screenshotId)
  {
    // Without a metadata entry no reference is created and null is returned.
    var screenshot = FindScreenshot(screenshotId);
    if (screenshot == null)
    {
      return null;
    }

    var reference = new ScreenshotReference(screenshot);
    m_screenshotReferences.Add(reference);
    return reference;
  }

  private int GetNextScreenshotId()
  {
    // Starts at the current Unix timestamp and counts up past any id that already has an index
    // entry or an image file. Example: two captures in the same second get t and t+1.
    int screenshotId = TimeUtils.GetCurrentUnixTimestamp();

    while (true)
    {
      string imagePath = BaseScreenshotPath + GetImageName(screenshotId);
      var screenshot = m_screenshots.Find(s => { return s.screenshotId == screenshotId; });
      if (screenshot == null && !File.Exists(imagePath))
      {
        break;
      }

      ++screenshotId;
    }

    return screenshotId;
  }
}
