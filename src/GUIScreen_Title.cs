/*
 * Runs the title screen. It drives an idle camera that eases in from the previous view and then
 * drifts between random offsets and rotations. It lists the linked online accounts and shows up to
 * a capped number of notifications, which are refreshed when events or news finish loading. Each
 * frame it pushes the first pending conflict screen, deep link or reward. Subscriptions made in
 * OnOpening are removed in OnClosing, and the Go button starts the current mission.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIScreen_Title : GUIScreen {

	// GUIScreen overrides

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget) {
		// For the first cameraEaseDuration seconds the target eases from the initial camera toward
		// the title settings and the mission start position. The idle state is reset here so
		// drifting later starts from zero.
		if (elapsedTime < cameraEaseDuration) {
			currentTarget.Copy(initialTarget);
			currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, cameraEaseDuration);
			currentTarget.pos = MathUtils.Ease(initialTarget.pos, Mission.Instance.StartPos, cameraEaseType, elapsedTime, cameraEaseDuration);

			// reset the idle camera timer
			m_cameraIdleTimer = 0;
			// A period of zero sends the first idle frame into the else branch, which draws the
			// first random target.
			m_cameraIdlePeriod = 0;
			m_cameraIdleTargetOffset = Vector3.zero;
			m_cameraIdleTargetRotation = Vector3.zero;
		} else {
			currentTarget.pos = Mission.Instance.StartPos;
			currentTarget.ApplySettings(cameraTargetSettings);

			m_cameraIdleTimer += deltaTime;
			// Within a period, offset and rotation move from the previous target to the next along
			// a SineInOut curve. For example, with a 3 s period at 1.5 s, t is 0.5 and both sit
			// midway.
			if (m_cameraIdleTimer < m_cameraIdlePeriod) {
				GoTweenUtils.EaseFunc easeFunc = GoTweenUtils.easeFunctionForType(GoEaseType.SineInOut);
				float t = easeFunc(m_cameraIdleTimer, 0, 1, m_cameraIdlePeriod);
				Vector3 offset = Vector3.Lerp(m_cameraIdleOffset, m_cameraIdleTargetOffset, t);
				Vector3 rotation = Vector3.Lerp(m_cameraIdleRotation, m_cameraIdleTargetRotation, t);
				currentTarget.offset += offset;
				// The offset is shifted first and then rotated, so the added rotation also swings
				// the offset vector.
				currentTarget.offset = Quaternion.Euler(rotation) * currentTarget.offset;
				currentTarget.rotation += rotation;
			} else {
				currentTarget.offset += m_cameraIdleTargetOffset;
				currentTarget.offset = Quaternion.Euler(m_cameraIdleTargetRotation) * currentTarget.offset;
				currentTarget.rotation += m_cameraIdleTargetRotation;

				// When a period ends, the target just reached becomes the new start, and a fresh
				// target and period (2 to 4 s by default) are drawn, so the drift never stops.
				m_cameraIdleOffset = m_cameraIdleTargetOffset;
				m_cameraIdleRotation = m_cameraIdleTargetRotation;
				cameraIdleOffset.GetRandomValue(ref m_cameraIdleTargetOffset);
				cameraIdleRotation.GetRandomValue(ref m_cameraIdleTargetRotation);
				m_cameraIdlePeriod = cameraIdlePeriod.GetRandomValue();
				m_cameraIdleTimer = 0;
			}
		}

		return true;
	}

	public override void OnOpening() {
		base.OnOpening();

		GUIPiece.Get<GUIPiece_GameNetChallenge>().Hide();
		GUIPiece.Get<GUIPiece_GameNetPoints>().Hide();
		GUIPiece.Get<GUIPiece_GamePowerup>().Hide();

		// Cleared on each opening, so the idle comment can play again and notification placement
		// restarts from the first slot.
		m_hasShownNoInteractionMessage = false;
		m_activeNotifications.Clear();
		GUIPiece.Get<GUIPiece_CommonGoButton>().button.Clicked += OnGoButtonClicked;
		MissionManager.Instance.EventsLoaded += OnEventsLoaded;
		// The handler is attached before the load call, so a load that completes during the call
		// still reaches OnEventsLoaded.
		MissionManager.Instance.LoadEvents();
		OnlineManager.Instance.NewsItemsLoaded += OnNewsItemsChanged;
		OnlineManager.Instance.LoadNews();
		
		GUIPiece.Get<GUIPiece_CommonGoButton>().Show();
		
		UpdateNotifications();

		// Account elements are built only when the list is empty. Later openings reuse them, and
		// OnClosing only deselects their expand buttons.
		if (accountsList.ElementCount == 0) {
			foreach (OnlineAccount account in OnlineAccount.Instances) {
				if (account.ShouldShowOnTitle) {
					GUIElement_TitleAccount accountElement = accountsList.AddElement<GUIElement_TitleAccount>();
					accountElement.SetAccount(account);
				}
			}

			accountsList.UpdateElementPositions();
		}
	}

	public override void OnClosing() {
		base.OnClosing();

		Go.killAllTweensWithTarget(this);

		for (int i = 0; i < accountsList.ElementCount; i++) {
			GUIElement_TitleAccount accountElement = accountsList.GetElementAt<GUIElement_TitleAccount>(i);
			accountElement.expandButton.IsSelected = false;
		}
		
		GUIPiece.Get<GUIPiece_CommonGoButton>().button.Clicked -= OnGoButtonClicked;
		MissionManager.Instance.EventsLoaded -= OnEventsLoaded;
		OnlineManager.Instance.NewsItemsLoaded -= OnNewsItemsChanged;
		GUIPiece.Get<GUIPiece_CommonGoButton>().Hide();
	}

	public override bool OnBack() {
		// Back on the title screen quits the application.
		Application.Quit();
		return true;
	}

	public override void OnUpdate() {
		if (!m_hasShownNoInteractionMessage && TimeSinceOpen > noInteractionCommentTime) {
			commentMessageBag.Speak();
			m_hasShownNoInteractionMessage = true;
		}
		
		// At most one action runs per frame, in priority order: account-link conflict, save
		// conflict, deep link, ad rewards, other gift rewards.
		if (!GUIScreenManager.IsBlocked) {
			if (GUIScreen.Get<GUIScreen_AccountLinkConflict>().ShouldShow) {
				GUIScreenManager.PushScreen<GUIScreen_AccountLinkConflict>();
			} else if (GUIScreen.Get<GUIScreen_SaveGameConflict>().ShouldShow) {
				GUIScreenManager.PushScreen<GUIScreen_SaveGameConflict>();
			} else if (NotificationManager.CanOpenDeepLink()) {
				NotificationManager.OpenNextDeepLink();
			} else if (AdManager.HasPendingRewards()) {
				GUIScreen.Get<GUIScreen_HubGift>().ShowPendingAdRewards(false);
			} else if (GUIScreen.Get<GUIScreen_HubGift>().HasPendingRewards()) {
				GUIScreen.Get<GUIScreen_HubGift>().ShowPendingRewards();
			}
		}
	}


	// GUIScreen_Title implementation

	public CommentMessageBag commentMessageBag;

	public bool ShouldShowHubHint { get { return enableWorldHub && IsOpen && TimeSinceOpen >= hubHintShowDelay; } }

	[Header("Notifications")]
	public List<GUITitleNotification> notifications;
	public float hubHintShowDelay = 4.0f;

	[Header("Comments")]
	public float noInteractionCommentTime = 15.0f;
	public Vector2 notificationSpacing = new Vector2(0, 220);

	public int maxActiveNotifications = 5;

	[Header("Accounts")]
	public GUIElementList accountsList;

	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;

	[Header("Hub hint")]
	public bool enableWorldHub = true;

	public GoEaseType cameraEaseType = GoEaseType.SineInOut;
	public float cameraEaseDuration = 0.5f;

	public FloatRange cameraIdlePeriod = new FloatRange(2.0f, 4.0f);
	public Vector3Range cameraIdleOffset = new Vector3Range(-0.25f, -0.15f, -20f, 0.25f, 0.15f, -20f);
	public Vector3Range cameraIdleRotation = new Vector3Range();

	/// <summary>
	/// Walks notifications in list order and counts up to maxActiveNotifications whose ShouldShow
	/// is true. Notifications already showing count toward the cap but are not moved. A newly shown
	/// one is offset by notificationSpacing times the number already added; with the default
	/// spacing, the third goes at (0, 440).
	/// </summary>
	void UpdateNotifications() {
		int activeNotificationCount = 0;
		foreach (GUITitleNotification notification in notifications) {
			if (activeNotificationCount < maxActiveNotifications && notification.ShouldShow) {
				if (!notification.IsShowing) {
					notification.Show(notificationSpacing * m_activeNotifications.Count);
					
					m_activeNotifications.Add(notification);
				}
				
				activeNotificationCount++;
			}
		}
	}

	private void OnGoButtonClicked(GUIButton button) {
		Mission.Instance.Begin();
	}

	private void OnEventsLoaded(List<OnlineEvent> events, OnlineClient.Result result) {
		UpdateNotifications();
	}

	private void OnNewsItemsChanged(OnlineClient.Result result) {
		UpdateNotifications();
	}

	/// <summary>
	/// Its count sets where the next notification is placed.
	/// </summary>
	private List<GUITitleNotification> m_activeNotifications = new List<GUITitleNotification>();

	private Vector3 m_cameraIdleOffset;
	private Vector3 m_cameraIdleTargetOffset;
	private Vector3 m_cameraIdleRotation;
	private Vector3 m_cameraIdleTargetRotation;
	private float m_cameraIdlePeriod;
	private float m_cameraIdleTimer;

	private bool m_hasShownNoInteractionMessage;

}
