/// <summary>
/// Opens the photo screen during a run and closes it again when the photo is taken or
/// cancelled, which resumes the run.
/// </summary>
public class TrickShotManager : Singleton<TrickShotManager>
{
	public void TakePauseTrickShot()
	{
		GUIScreen_GamePhoto photoScreen = GUIScreen.Get<GUIScreen_GamePhoto>();
		if (photoScreen.IsOpen || GUIScreenManager.IsBlocked)
		{
			return;
		}

		photoScreen.IsAutomaticPhoto = false;
		GUIScreenManager.PushScreen(photoScreen);
	}

	protected override void Awake()
	{
		base.Awake();
		GUIScreen_GamePhoto.PhotoTaken += OnPhotoTaken;
		GUIScreen_GamePhoto.PhotoCancelled += OnPhotoCancelled;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		GUIScreen_GamePhoto.PhotoTaken -= OnPhotoTaken;
		GUIScreen_GamePhoto.PhotoCancelled -= OnPhotoCancelled;
	}

	private void OnPhotoTaken(int screenshotId)
	{
		ClosePhotoScreen();
	}

	private void OnPhotoCancelled()
	{
		ClosePhotoScreen();
	}

	private void ClosePhotoScreen()
	{
		// The photo screen can report more than once; it is closed once
		if (GUIScreen.Get<GUIScreen_GamePhoto>().IsOpen)
		{
			GUIScreenManager.PopScreen();
		}
	}
}
