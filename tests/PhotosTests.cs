/*
 * Tests in-game photos and the hub album. In a run, the photo screen pauses time, a drag turns the
 * camera, and taking a photo writes a full JPEG, a thumbnail and an index row. A combo can take
 * one automatic photo. The album lists photos newest first, swipes, zooms, shares and deletes
 * them, and keeps its contents across restarts. Tests send input as GameHost text commands with
 * frame steps, then read ScreenshotManager state and the files in the world's data directory.
 * Helpers take photos directly, open the album through the hub, simulate drags and tricks, and
 * load JPEGs to check their sizes.
 */
using System.IO;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Photos: taking one in a run (by hand or automatically) and the album in the hub.
/// </summary>
public class PhotosTests
{
	[Fact]
	public void PhotoTakenInARunLeavesJpegThumbnailAndIndexRow()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			GameHost.Run("button Photo");
			Assert.True(world.RunUntilOpen<GUIScreen_GamePhoto>(1f));
			// Time.timeScale is 0 while the photo screen is open, so the run is paused until it
			// closes.
			Assert.Equal(0f, Time.timeScale);

			// Rotate: a drag of 200 px turns the camera 200 / 720 * 90 degrees.
			Drag("GUIScreen_GamePhoto/touchInteraction", 200f, 0f, false);
			GameHost.Frames(60);
			// Worked from the drag: 200 / 720 * 90 gives 25 degrees, checked with one degree of
			// slack either side.
			Assert.InRange(MainCamera.Instance.transform.rotation.eulerAngles.y, 24f, 26f);
			Assert.False(GUIScreen.Get<GUIScreen_GamePhoto>().takeVideoButton.gameObject.activeInHierarchy);

			// The player's x is kept to show that the player does not move while the photo result
			// shows, and moves on only after continue.
			float x = Player.Instance.transform.position.x;
			GameHost.Run("tap GUIScreen_GamePhoto/cameraControls/takePhotoButton");
			Assert.True(GameHost.FramesUntil(() => GUIPiece.Get<GUIPiece_GameTrickShotPhoto>().IsShowing, 120));
			Assert.Equal(x, Player.Instance.transform.position.x);
			GameHost.Run("tap GUIPiece_GameTrickShotPhoto/continueButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(2f));
			GameHost.Frames(30);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(Player.Instance.transform.position.x > x);

			ScreenshotManager.Screenshot shot = Assert.Single(ScreenshotManager.Instance.Screenshots);
			// The saved image is 1024 wide and the thumbnail 204 high, matching the sizes written
			// into the index row.
			Assert.Equal(1024, LoadJpeg(world, shot.imageName).width);
			Assert.Equal(204, LoadJpeg(world, shot.thumbnailName).height);
			string[] rows = File.ReadAllLines(Path.Combine(world.DataDir, "index.dat"));
			// The file has two rows, and the new photo's row is the second.
			Assert.Equal(2, rows.Length);
			// The row holds the id, image name and size, thumbnail name and size, then the mission
			// and costume at the time of the photo.
			Assert.StartsWith(shot.screenshotId + "," + shot.imageName + ",1024,1024," + shot.thumbnailName + ",204,204,mission_mountain,costume_male,", rows[1]);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void CancelOrBackResumesWithoutAPhoto()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			// Both the cancel button and back must return to the running game, restore time scale
			// 1, and leave no photo behind.
			foreach (string cancel in new string[] { "tap GUIScreen_GamePhoto/cancelButton", "back" })
			{
				GameHost.Run("button Photo");
				Assert.True(world.RunUntilOpen<GUIScreen_GamePhoto>(1f));
				GameHost.Run(cancel);
				Assert.True(world.RunUntilOpen<GUIScreen_Game>(2f), cancel);
				Assert.Equal(1f, Time.timeScale);
			}
			Assert.Equal(0, ScreenshotManager.Instance.ScreenshotCount);
			Assert.Empty(Directory.GetFiles(world.DataDir, "*.jpg"));
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ComboTakesOneAutomaticPhotoWithoutControls()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// The combo setting is changed before the run starts, so the first trick's combo of 1
			// triggers an automatic photo.
			TrickShotManager.Instance.automaticPhotoCombo = 1;
			world.StartRun();
			GameHost.Frames(60);
			Trick();
			// On failure, the message reports the combo reached, to tell a missed trick apart from
			// a missing photo.
			Assert.True(GameHost.FramesUntil(() => ScreenshotManager.Instance.ScreenshotCount == 1, 60), "combo " + StuntManager.Instance.Combo);
			// An automatic photo hides the take-photo button, and the game screen comes back
			// within half a second.
			Assert.False(GUIScreen.Get<GUIScreen_GamePhoto>().takePhotoButton.gameObject.activeInHierarchy);
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(0.5f));
			Assert.True(GameHost.FramesUntil(() => !GUIPiece.Get<GUIPiece_GameTrickShotPhoto>().IsShowing, 180));

			// The combo goes on: no second photo for it.
			Trick();
			Assert.True(GameHost.FramesUntil(() => StuntManager.Instance.Combo == 2, 60));
			GameHost.Frames(30);
			Assert.Equal(1, ScreenshotManager.Instance.ScreenshotCount);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AlbumListsPhotosAndDeletesOneAlsoOnDisk()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// TakeScreenshots returns the ids in the order the photos were taken, so ids[1] is the
			// newer one.
			int[] ids = TakeScreenshots(2);
			OpenAlbum(world);
			GUIScreen_HubPhotos album = GUIScreen.Get<GUIScreen_HubPhotos>();
			// A texture counts as true once it is assigned, so this waits for the main photo to
			// finish loading.
			Assert.True(GameHost.FramesUntil(() => album.photo.mainTexture, 60));
			Assert.Equal(2, album.photoList.ElementCount);
			// The list is newest first: the second photo taken is at index 0.
			Assert.Equal(ids[1], album.photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(0).ScreenshotId);
			Assert.Equal(204, album.photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(1).thumbnailTexture.mainTexture.width);
			Assert.Equal(0f, Time.timeScale);

			// A swipe goes to the next (older) photo, a pinch opens it full size.
			Drag("GUIScreen_HubPhotos/photoTouchInteraction", -350f, 0f, true);
			// Swiping left moves to the older photo. Its view count rising to 1 shows that it
			// became the one displayed.
			Assert.True(GameHost.FramesUntil(() => ScreenshotManager.Instance.Screenshots[0].viewCount == 1, 60));
			GameHost.Frames(60);
			// Two fingers down and a pinch of 200 maximise the photo. After release, the zoom's
			// default is the maximise zoom, so it stays full size.
			GameHost.Run("touch GUIScreen_HubPhotos/photoTouchInteraction 2");
			GameHost.Frames(2);
			GameHost.Run("pinch 200");
			GameHost.Frames(2);
			GameHost.Run("untouch");
			GameHost.Frames(30);
			Assert.Equal(album.photoMaximiseZoom, album.photoTouchInteraction.zoom.defaultValue);

			// The path is taken before deleting, so the test can check both the share log and that
			// the file is gone.
			string imagePath = ScreenshotManager.Instance.GetImageFullPath(ids[0]);
			string log = TestWorld.CaptureLog(() =>
			{
				GameHost.Run("tap GUIScreen_HubPhotos/buttons/shareButton");
				GameHost.Frames(120);
			});
			Assert.Contains("[Etcetera] share \"SHARE_PHOTO_TITLE\" / \"SHARE_PHOTO_TEXT\" (SHARE_PHOTO_NATIVEPROMPT) image " + imagePath, log);

			GameHost.Run("tap GUIScreen_HubPhotos/buttons/deleteButton");
			GameHost.Frames(30);
			GameHost.Run("tap GUIScreen_HubPhotos/deletePopup/deleteConfirmButton");
			GameHost.Frames(60);
			Assert.Equal(1, album.photoList.ElementCount);
			Assert.False(File.Exists(imagePath));
			// Two photos left four JPEGs, an image and a thumbnail each. Deleting one leaves two.
			Assert.Equal(2, Directory.GetFiles(world.DataDir, "*.jpg").Length);
			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_Hub>(2f));
			Assert.Equal(1f, Time.timeScale);

			// After a reboot the index must already reflect the deletion, with only the newer
			// photo loaded.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.Equal(ids[1], Assert.Single(ScreenshotManager.Instance.Screenshots).screenshotId);
			OpenAlbum(world);
			GameHost.Frames(10);
			Assert.Equal(1, GUIScreen.Get<GUIScreen_HubPhotos>().photoList.ElementCount);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// Choosing another photo while one loads, then going back to it, shows it again.
	[Fact]
	public void PhotoChosenWhileAnotherLoadsShowsAgainLater()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			TakeScreenshots(2);
			OpenAlbum(world);
			GUIScreen_HubPhotos album = GUIScreen.Get<GUIScreen_HubPhotos>();
			// Within 10 frames the album has both thumbnails and has started showing a photo whose
			// texture is not loaded yet.
			Assert.True(GameHost.FramesUntil(() => album.photoList.ElementCount == 2 && ScreenshotManager.Instance.Screenshots[1].viewCount == 1, 10));
			Assert.False(album.photo.mainTexture);
			// Another photo is chosen while the first loads, then the first is chosen again. Once
			// loaded it must still appear rather than being dropped.
			Click(album.photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(1).button);
			GameHost.Frames(60);
			Click(album.photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(0).button);
			GameHost.Frames(60);
			Assert.True(album.photo.mainTexture);
		}
	}

	// A photo file left without its index row is not overwritten: the new photo takes a later id.
	[Fact]
	public void NewPhotoKeepsAFileLeftUnderItsId()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			int first = TakeScreenshots(1)[0];
			string firstPath = ScreenshotManager.Instance.GetImageFullPath(first);
			int next = first + 1;
			for (int id = next; id < next + 30; id++)
			{
				// Image files are named by the id padded to ten digits. Thirty stray files take
				// the next thirty ids.
				File.WriteAllText(firstPath.Replace(first.ToString("D010"), id.ToString("D010")), "left");
			}
			// The new photo skips every taken name, so its id is at least next + 30 and the stray
			// file keeps its content.
			Assert.True(TakeScreenshots(1)[0] >= next + 30);
			Assert.Equal("left", File.ReadAllText(firstPath.Replace(first.ToString("D010"), next.ToString("D010"))));
		}
	}

	//---------------------------------------------------------------------
	private static int[] TakeScreenshots(int count)
	{
		int[] ids = new int[count];
		for (int i = 0; i < count; i++)
		{
			int taken = 0;
			// The callback stores the new id, and the wait treats a nonzero value as done, so an
			// id of 0 would never count as taken.
			ScreenshotManager.Instance.TakeScreenshot(id => taken = id, 0f, 1f, null);
			Assert.True(GameHost.FramesUntil(() => taken != 0, 10));
			ids[i] = taken;
		}
		return ids;
	}

	private static void OpenAlbum(TestWorld world)
	{
		GameHost.Run("tap GUIWorldHubAnchor/button");
		Assert.True(world.RunUntilOpen<GUIScreen_Hub>(5f));
		GameHost.Run("tap GUIScreen_Hub/photosButton");
		Assert.True(world.RunUntilOpen<GUIScreen_HubPhotos>(5f));
	}

	// A finger down on the object, moved, and lifted: at once (a fling, it goes on) or once still.
	private static void Drag(string path, float dx, float dy, bool fling)
	{
		GameHost.Run("touch " + path);
		GameHost.Frames(2);
		GameHost.Run("move " + dx + " " + dy);
		// A fling lifts the finger one frame after moving, while the motion is still recent. A
		// plain drag waits two frames so it ends at rest.
		GameHost.Frames(fling ? 1 : 2);
		GameHost.Run("untouch");
		GameHost.Frames(1);
	}

	// A jump, then a trick in the air.
	private static void Trick()
	{
		GameHost.Run("press");
		GameHost.Frames(10);
		GameHost.Run("release");
		GameHost.Frames(5);
		GameHost.Run("swipe left");
	}

	// A thumbnail of the list, clicked as NGUI delivers it.
	private static void Click(GUIButton button)
	{
		// OnClick is sent straight to the button's object, skipping touch handling, so a thumbnail
		// can be clicked at any moment.
		UICamera.Notify(button.gameObject, "OnClick", null);
	}

	private static Texture2D LoadJpeg(TestWorld world, string name)
	{
		// The 4 by 4 size is only a start, since LoadImage resizes the texture to the JPEG it
		// decodes.
		Texture2D texture = new Texture2D(4, 4);
		Assert.True(texture.LoadImage(File.ReadAllBytes(Path.Combine(world.DataDir, name))));
		return texture;
	}
}
