/// <summary>
/// Opens the photo screen during a run and closes it again when the photo is taken or
/// cancelled, which resumes the run. The player's photo pauses the run with the camera controls;
/// an automatic one is taken without them when a combo reaches automaticPhotoCombo, once a combo.
/// </summary>
public class TrickShotManager : Singleton<TrickShotManager>
{
	public int automaticPhotoCombo = 5;

	private bool m_hasTakenComboPhoto;

	public void TakePauseTrickShot()
	{
		OpenPhotoScreen(false);
	}

	private bool OpenPhotoScreen(bool automatic)
	{
		GUIScreen_GamePhoto photoScreen = GUIScreen.Get<GUIScreen_GamePhoto>();
		if (photoScreen.IsOpen || GUIScreenManager.IsBlocked)
		{
			return false;
		}

		photoScreen.IsAutomaticPhoto = automatic;
		GUIScreenManager.PushScreen(photoScreen);
		return true;
	}

	void Update()
	{
		if (Singleton<StuntManager>.Instance.Combo < automaticPhotoCombo)
		{
			m_hasTakenComboPhoto = false;
		}
		else if (!m_hasTakenComboPhoto && Mission.Instance && Mission.Instance.AllowPhotos && GUIScreen.Get<GUIScreen_Game>().IsOpen)
		{
			m_hasTakenComboPhoto = OpenPhotoScreen(true);
		}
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
