/*
 * Credits screen that eases the camera to fixed settings while following the player, or a smoothed
 * point above the threat. It plays one intro comment after a random delay and then bored comments
 * at random intervals, all timed in unscaled time. Both buttons push the restart screen, and the
 * legal button also opens the legal URL formatted with the current language code.
 */
using I2.Loc;
using UnityEngine;

public class GUIScreen_GameCredits : GUIScreen
{
	[Header("Buttons")]
	public GUIButton homeButton;
	public GUIButton legalButton;

	[Header("Comments")]
	public CommentMessageBag introComments;

	public CommentMessageBag boredComments;

	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;

	/// <summary>
	/// Seeded in OnOpening when a threat exists, then smoothed toward the threat target each camera
	/// update.
	/// </summary>
	private Vector3 m_filteredThreatTargetPos;

	private float m_timeUntilIntroComment;

	private float m_timeUntilBoredComment;

	public string legalURL = "http://game.example/legal?lang={0}";

	public FloatRange timeBeforeIntroComment = new FloatRange(2f, 4f);

	public FloatRange timeBetweenBoredComments = new FloatRange(30f, 60f);

	public GoEaseType cameraEaseType = GoEaseType.QuintOut;

	public float cameraEaseDuration = 2f;

	public float threatCameraVerticalOffset = 5f;

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		// Keeps the current position when neither a player nor a threat exists.
		Vector3 targetPos = currentTarget.pos;
		if (Player.Instance)
		{
			targetPos = Player.Instance.transform.position;
		}
		else if (Threat.Instance)
		{
			// Lerp fraction of 5 × delta, about 8% of the gap per frame at 60 fps.
			float filterConstant = 5f;
			m_filteredThreatTargetPos = Vector3.Lerp(m_filteredThreatTargetPos, GetThreatTargetPos(), filterConstant * deltaTime);
			targetPos = m_filteredThreatTargetPos;
		}
		currentTarget.Copy(initialTarget);
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, cameraEaseDuration);
		// Position is eased separately from the other settings so it can follow the moving target.
		currentTarget.pos = MathUtils.Ease(initialTarget.pos, targetPos, cameraEaseType, elapsedTime, cameraEaseDuration);
		return true;
	}

	public override bool UseCameraShake()
	{
		return false;
	}

	private Vector3 GetThreatTargetPos()
	{
		Vector3 cameraTarget = Threat.Instance.GetCameraTarget();
		float y = 0f;
		// Ground is sampled one unit above the target. Only when ground is found is y lifted to at
		// least the ground and raised by threatCameraVerticalOffset.
		if (Singleton<PhysicsManager>.Instance.GetGroundHeight((Vector2)(cameraTarget + Vector3.up), ref y))
		{
			cameraTarget.y = Mathf.Max(y, cameraTarget.y);
			cameraTarget.y += threatCameraVerticalOffset;
		}
		return cameraTarget;
	}

	public override void OnOpening()
	{
		base.OnOpening();
		m_timeUntilIntroComment = timeBeforeIntroComment.GetRandomValue();
		// The bored timer includes the intro delay, so with intro 3 s and interval 45 s the first
		// bored comment comes 48 s after opening.
		m_timeUntilBoredComment = m_timeUntilIntroComment + timeBetweenBoredComments.GetRandomValue();
		if (Threat.Instance)
		{
			m_filteredThreatTargetPos = GetThreatTargetPos();
			if (Threat.Instance.cameraShake)
			{
				Threat.Instance.cameraShake.enabled = false;
			}
		}
		homeButton.Clicked += OnContinueButtonClicked;
		legalButton.Clicked += OnContinueButtonClicked;
	}

	public override void OnClosing()
	{
		base.OnClosing();
		// Saves on close, then removes the handlers added in OnOpening so reopening does not
		// double them.
		SaveGameManager.Save();
		homeButton.Clicked -= OnContinueButtonClicked;
		legalButton.Clicked -= OnContinueButtonClicked;
	}

	public override bool OnBack()
	{
		return false;
	}

	private void OnContinueButtonClicked(GUIButton button)
	{
		// The restart screen is pushed for both buttons; only the legal button also opens the URL.
		GUIScreenManager.PushScreen(Get<GUIScreen_GameRestart>());
		if (button == legalButton)
		{
			Application.OpenURL(string.Format(legalURL, LocalizationManager.CurrentLanguageCode));
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (m_timeUntilIntroComment > 0f)
		{
			// Unscaled time keeps the comment timing independent of the game's time scale.
			m_timeUntilIntroComment = Mathf.Max(0f, m_timeUntilIntroComment - Time.unscaledDeltaTime);
			if (m_timeUntilIntroComment <= 0f)
			{
				introComments.Speak();
			}
		}
		m_timeUntilBoredComment = Mathf.Max(0f, m_timeUntilBoredComment - Time.unscaledDeltaTime);
		if (m_timeUntilBoredComment <= 0f)
		{
			boredComments.Speak();
			m_timeUntilBoredComment = timeBetweenBoredComments.GetRandomValue();
		}
	}
}
