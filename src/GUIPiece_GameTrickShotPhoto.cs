using UnityEngine;

/// <summary>
/// Shows a photo just taken. A photo the player took stays until the continue button; an automatic
/// one goes by itself after a while.
/// </summary>
public class GUIPiece_GameTrickShotPhoto : GUIPiece
{
	public UITexture photoTexture;
	public GUIButton continueButton;
	public float automaticShowDuration = 2f;

	private int m_screenshotId;
	private float m_hideTimer;

	public void ShowPhoto(int screenshotId, bool manual)
	{
		m_screenshotId = screenshotId;
		ScreenshotManager.Instance.LoadImage(photoTexture, screenshotId);
		Show();
		continueButton.gameObject.SetActive(manual);
		m_hideTimer = manual ? 0f : automaticShowDuration;
	}

	public override void Hide()
	{
		base.Hide();
		ScreenshotManager.Instance.UnloadImage(photoTexture, m_screenshotId);
	}

	private void OnContinueButtonClicked(GUIButton button)
	{
		Hide();
	}

	void Update()
	{
		if (m_hideTimer > 0f)
		{
			m_hideTimer -= Time.unscaledDeltaTime;
			if (m_hideTimer <= 0f)
			{
				Hide();
			}
		}
	}

	void Awake()
	{
		continueButton.Clicked += OnContinueButtonClicked;
	}
}
