/*
 * Shows saved screenshots as a scrolling row of thumbnails, with one enlarged photo that can be
 * dragged to change photo, zoomed into a maximised layout, shared or deleted. A state machine
 * drives the enlarged photo. LoadPhoto requests the image, LoadingPhoto waits for the texture,
 * ShowPhoto tweens it in, IdlePhoto applies drag and zoom on each update, and HidePhoto tweens it
 * out, then unloads it and loads the next selection. m_selectedIndex and m_previousIndex index
 * photoList and are shared by all of these steps. Game time scale is set to zero while the screen
 * is open, so state timing uses real time.
 */
using Prime31;
using UnityEngine;

public class GUIScreen_HubPhotos : GUIScreen
{
	[Header("General")]
	public string titleText;
	public GUITransition[] transitions;
	public GUITransition noPhotos;

	[Header("Photo list")]
	public GUIElementList photoList;
	public UIScrollView scrollView;
	public UIPanel scrollPanel;
	public float photoThumbnailVisibleHalfWidth = 120f;
	public float photoThumbnailVisibilityPadding = 200f;
	public float photoListOffscreenMomentum = 0.25f;

	[Header("Current photo")]
	public UITexture photo;
	public Transform photoPivot;
	public GUITouchInteraction photoTouchInteraction;
	public GUIButton photoButton;
	public UISprite photoBookendLeft;
	public UISprite photoBookendRight;
	public HoverRotate photoHover;
	public Transform photoEnterNode;
	public Transform photoShowNode;
	public Transform photoExitNode;
	public Transform photoLeftNode;
	public Transform photoRightNode;
	public float photoBookendAlphaMax = 0.75f;
	public float photoShowTransitionDuration = 0.5f;
	public float photoHideTransitionDuration = 0.5f;
	public float photoMaximiseTransitionDuration = 0.5f;
	public float photoMinimiseTransitionDuration = 0.35f;
	public float photoMaximiseZoom = 1.5f;
	public float photoMinimiseZoom = 1.0f;
	public float photoChangeDistance = 600f;
	public float photoChangeSpeed = 2000f;
	public float photoMaximiseZoomThreshold = 1.25f;
	public float photoMinimiseZoomThreshold = 1.1f;
	public GUITransition[] maximisedPhotoHideTransitions;
	public GUITransition[] maximisedPhotoShowTransitions;

	[Header("Buttons")]
	public GUIButton shareButton;
	public GUIButton deleteButton;

	[Header("Share")]
	public GUITransition sharingPopup;
	[Header("Swipe buttons (disabled")]
	public float photoShareDeleteDistance = 200f;
	public float photoShareDeleteScreenEdgeBuffer = 0.1f;
	public float photoShareDeleteSpeed = 2000f;

	public string shareText = "SHARE_PHOTO_TEXT";
	public string shareTitle = "SHARE_PHOTO_TITLE";
	public string shareNativePromptText = "SHARE_PHOTO_NATIVEPROMPT";

	[Header("Delete")]
	public GUITransition deletePopup;
	public GUIButton deleteConfirmButton;

	[Header("Audio")]
	public float zoomStretchThreshold = 3.5f;
	public AudioSourceSettings audioSourceSettings;
	public Sound[] hidePhotoSounds;
	public Sound[] showPhotoSounds;
	public Sound[] zoomStretchSounds;

	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	public GoEaseType cameraEaseType = GoEaseType.CubicOut;
	public float cameraEaseDuration = 0.5f;

	private float m_transitionDuration;
	/// <summary>
	/// Holds the index of the photo being hidden, so OnHidePhotoComplete can unload its image after
	/// m_selectedIndex has moved on. A value of -1 means none.
	/// </summary>
	private int m_previousIndex = -1;
	private int m_selectedIndex = -1;
	private float m_prevScrollPanelX;

	/// <summary>
	/// Set by SelectPhoto and read by ShowPhoto as the position and scale the next photo starts
	/// from.
	/// </summary>
	private Transform m_nextEnterNode;

	private SimpleStateMachine<State> m_state = new SimpleStateMachine<State>();
	private bool m_isMaximised;
	/// <summary>
	/// Holds the zoom from the previous IdlePhoto update, so the stretch sound plays only while the
	/// zoom is rising.
	/// </summary>
	private float m_previousZoom;
	private AudioSource m_audio;

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		// The camera is driven only while the hub is in the stack and the game-over screen is not.
		// It eases toward cameraTargetSettings at the mission start position, with the duration
		// clamped to at least 0.1 seconds.
		if (GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_GameOver>()))
			return false;

		if (!GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_Hub>()))
			return false;

		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, Mathf.Max(0.1f, cameraEaseDuration));

		return true;
	}

	/// <summary>
	/// Moves the selection highlight and scrolls the thumbnail into view, then acts on the state.
	/// Before or during a load, the new image loads at once. While a photo is shown, it is hidden
	/// first, and the new index loads when the hide completes. During a hide, only the index
	/// changes. An index outside the list hides the photo toward photoExitNode, and then nothing
	/// loads.
	/// </summary>
	private void SelectPhoto(int index, Transform enterNode)
	{
		if (index == m_selectedIndex)
			return;

		if (m_selectedIndex >= 0 && m_selectedIndex < photoList.ElementCount)
		{
			photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(m_selectedIndex).IsSelected = false;
		}

		if (index >= 0 && index < photoList.ElementCount)
		{
			var thumbnail = photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(index);
			thumbnail.IsSelected = true;
			thumbnail.IsNew = false;

			ScreenshotManager.Instance.AddScreenshotViewCount(thumbnail.ScreenshotId);

			// UpdateThumbnailVisibility deactivates thumbnails outside the visible range, so an
			// inactive thumbnail makes the list jump to it. A visible thumbnail that is partly
			// past either viewport edge only gets a small momentum nudge toward it.
			if (!thumbnail.gameObject.activeSelf)
			{
				scrollView.ResetPosition();
				scrollView.MoveAbsolute(new Vector3(-thumbnail.transform.TransformPoint(photoThumbnailVisibleHalfWidth * 0.5f, 0f, 0f).x, 0f));
				scrollView.RestrictWithinBounds(true);
			}
			else
			{
				var viewportPos = UICamera.mainCamera.WorldToViewportPoint(thumbnail.transform.TransformPoint(new Vector3(photoThumbnailVisibleHalfWidth, 0f)));

				if (viewportPos.x > 1f)
				{
					scrollView.currentMomentum = new Vector3(-photoListOffscreenMomentum, 0f);
				}
				else
				{
					viewportPos = UICamera.mainCamera.WorldToViewportPoint(thumbnail.transform.TransformPoint(new Vector3(-photoThumbnailVisibleHalfWidth, 0f)));

					if (viewportPos.x < 0f)
						scrollView.currentMomentum = new Vector3(photoListOffscreenMomentum, 0f);
				}
			}

			m_nextEnterNode = enterNode;

			switch (m_state.State)
			{
				case State.None:
				case State.Initialising:
					m_selectedIndex = index;
					LoadPhoto();
					break;

				case State.LoadingPhoto:
					// m_selectedIndex still names the photo whose image is loading, so that image
					// is unloaded before the new load starts.
					ScreenshotManager.Instance.UnloadImage(photo, photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(m_selectedIndex).ScreenshotId);
					m_selectedIndex = index;
					LoadPhoto();
					break;

				case State.ShowingPhoto:
				case State.IdlePhoto:
					// Moving to a higher index sends the current photo out to photoLeftNode, and
					// moving to a lower index sends it to photoRightNode. HidePhoto has already
					// cleared the index, so the assignment below decides what loads when the hide
					// completes.
					HidePhoto(index > m_selectedIndex ? photoLeftNode : photoRightNode);
					m_selectedIndex = index;
					break;

				case State.HidingPhoto:
					m_selectedIndex = index;
					break;
			}
		}
		else
		{
			HidePhoto(photoExitNode);
			m_selectedIndex = index;
		}
	}

	/// <summary>
	/// Parks the pivot at photoEnterNode and clears hover and touch state. The photo stays there
	/// until OnStateUpdated sees photo.mainTexture set and calls ShowPhoto.
	/// </summary>
	private void LoadPhoto()
	{
		m_state.SetState(State.LoadingPhoto);

		var thumbnail = photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(m_selectedIndex);
		ScreenshotManager.Instance.LoadImage(photo, thumbnail.ScreenshotId);

		photoHover.enabled = false;
		photoHover.transform.localPosition = Vector3.zero;
		photoHover.transform.localRotation = Quaternion.identity;

		photoPivot.position = photoEnterNode.position;
		// Stops a running hide tween from moving the pivot after it has been placed.
		Go.killAllTweensWithTarget(photoPivot);
		photoTouchInteraction.Reset();
		photoTouchInteraction.IsPressed = false;
	}

	private void ShowPhoto()
	{
		m_state.SetState(State.ShowingPhoto);
		photoTouchInteraction.Reset();

		Go.killAllTweensWithTarget(photoPivot);
		// Starts from m_nextEnterNode and tweens to photoShowNode, offset by the current drag. The
		// completion callback switches to IdlePhoto and enables hover.
		photoPivot.position = m_nextEnterNode.position;
		photoPivot.localScale = m_nextEnterNode.localScale;

		Go.to(photoPivot, photoShowTransitionDuration, new GoTweenConfig()
			.localPosition(photoShowNode.localPosition + new Vector3(photoTouchInteraction.DragX, photoTouchInteraction.DragY), false)
			.scale(photoShowNode.localScale, false)
			.setEaseType(GoEaseType.QuadOut)
			.onComplete(OnShowPhotoComplete));

		if (showPhotoSounds.Length > 0)
		{
			m_audio.PlayOneShot(showPhotoSounds[Random.Range(0, showPhotoSounds.Length)].clip);
		}
	}

	private void OnShowPhotoComplete(AbstractGoTween tween)
	{
		m_state.SetState(State.IdlePhoto);
		photoHover.enabled = true;
	}

	/// <summary>
	/// Moves the selection into m_previousIndex and sets m_selectedIndex to -1, so whatever a
	/// caller assigns afterwards is what loads on completion. With instant set, the tween and sound
	/// are skipped and completion runs immediately.
	/// </summary>
	private void HidePhoto(Transform exitNode, bool instant = false)
	{
		m_state.SetState(State.HidingPhoto);

		deletePopup.Hide();
		deleteButton.IsSelected = false;

		m_previousIndex = m_selectedIndex;
		m_selectedIndex = -1;

		Go.killAllTweensWithTarget(photoPivot);

		if (!instant)
		{
			Go.to(photoPivot, photoHideTransitionDuration, new GoTweenConfig()
				.position(exitNode.position, false)
				.scale(exitNode.localScale, false)
				.setEaseType(GoEaseType.QuadOut)
				.onComplete(OnHidePhotoComplete));

			if (hidePhotoSounds.Length > 0)
			{
				m_audio.PlayOneShot(hidePhotoSounds[Random.Range(0, hidePhotoSounds.Length)].clip);
			}
		}
		else
		{
			photoPivot.position = exitNode.position;
			OnHidePhotoComplete(null);
		}
	}

	/// <summary>
	/// For example, hiding photo 2 to select 3 unloads the image of 2 and then loads 3. A selection
	/// of -1 or one outside the list loads nothing.
	/// </summary>
	private void OnHidePhotoComplete(AbstractGoTween tween)
	{
		if (m_previousIndex >= 0 && m_previousIndex < photoList.ElementCount)
		{
			var thumbnail = photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(m_previousIndex);
			ScreenshotManager.Instance.UnloadImage(photo, thumbnail.ScreenshotId);
		}

		if (m_selectedIndex >= 0 && m_selectedIndex < photoList.ElementCount)
		{
			LoadPhoto();
		}
	}

	private void OnScreenshotThumbnailClicked(GUIButton button)
	{
		var photoIndex = photoList.FindElementIndex<GUIElement_HubPhotoThumbnail>(s => s.button == button);
		// With nothing selected, the photo enters from photoEnterNode. Otherwise a later thumbnail
		// enters from photoRightNode and an earlier one from photoLeftNode: with 2 selected,
		// clicking 5 uses the right node.
		var enterNode = m_selectedIndex == -1 ? photoEnterNode : photoIndex > m_selectedIndex ? photoRightNode : photoLeftNode;
		SelectPhoto(photoIndex, enterNode);
	}

	/// <summary>
	/// The finally block moves to FinishSharing even when the path is empty and the method returns
	/// early, so the popup is still hidden later.
	/// </summary>
	private void PerformSharing()
	{
		try
		{
			var thumbnail = photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(m_selectedIndex);
			string imagePath = ScreenshotManager.Instance.GetImageFullPath(thumbnail.ScreenshotId);

			if (string.IsNullOrEmpty(imagePath))
				return;

			EtceteraAndroid.shareWithNativeShareIntent(GUIUtils.GetTermTranslation(shareText), GUIUtils.GetTermTranslation(shareTitle), GUIUtils.GetTermTranslation(shareNativePromptText), imagePath);
		}
		finally
		{
			m_state.SetState(State.FinishSharing);
		}
	}

	/// <summary>
	/// Keeps thumbnails active only near the clipped area. With clipOffset.x 1000, width 800, half
	/// width 120 and padding 200, the range is 1000−320=680 to 1000+800+200=2000.
	/// </summary>
	private void UpdateThumbnailVisibility()
	{
		float scrollX = scrollPanel.clipOffset.x;
		float minX = scrollX - (photoThumbnailVisibleHalfWidth + photoThumbnailVisibilityPadding);
		float maxX = scrollX + scrollPanel.width + photoThumbnailVisibilityPadding;

		for (int i = 0; i < photoList.ElementCount; ++i)
		{
			var thumbnail = photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(i);
			thumbnail.gameObject.SetActive(thumbnail.transform.localPosition.x >= minX && thumbnail.transform.localPosition.x <= maxX);
		}
	}

	private void OnPhotoCountChanged()
	{
		bool hasPhotos = photoList.ElementCount > 0;

		photoPivot.gameObject.SetActive(hasPhotos);

		noPhotos.SetVisible(!hasPhotos);

		if (!hasPhotos)
		{
			GUITransitionUtils.HideAll(transitions);
		}
	}

	/// <summary>
	/// Only the controller scheme toggles the size by clicking. The zoom is reset to match the new
	/// mode, so IdlePhoto's thresholds do not flip it straight back.
	/// </summary>
	private void OnPhotoClicked(GUIButton button)
	{
		if (UICamera.currentScheme != UICamera.ControlScheme.Controller)
			return;

		if (m_isMaximised)
		{
			MinimisePhoto();
			photoTouchInteraction.zoom.Reset(photoMinimiseZoom);
		}
		else
		{
			MaximisePhoto();
			photoTouchInteraction.zoom.Reset(photoMaximiseZoom);
		}
	}

	private void OnShareClicked(GUIButton button)
	{
		sharingPopup.Show();
		m_state.SetState(State.Sharing);
		AnalyticsManager.SendEvent("photo_share_clicked");
	}

	private void OnDeleteClicked(GUIButton button)
	{
		deletePopup.SetVisible(button.IsSelected);
	}

	/// <summary>
	/// With five photos, deleting index 4 leaves four, so selectIndex=min(4,3)=3, which is below 4
	/// and enters from photoLeftNode. Deleting index 1 selects the new index 1 from photoRightNode.
	/// </summary>
	private void OnDeleteConfirmClicked(GUIButton button)
	{
		if (m_selectedIndex >= 0 && m_selectedIndex < photoList.ElementCount)
		{
			int previousIndex = m_selectedIndex;

			// An instant hide unloads the image while the element at previousIndex still exists,
			// and leaves m_selectedIndex at -1.
			HidePhoto(photoExitNode, true);

			GUIElement_HubPhotoThumbnail thumbnail = photoList.GetElementAt<GUIElement_HubPhotoThumbnail>(previousIndex);
			ScreenshotManager.Instance.DeleteImage(thumbnail.ScreenshotId);
			photoList.RemoveElementAt(previousIndex);
			photoList.UpdateElementPositions();

			int selectIndex = Mathf.Min(previousIndex, photoList.ElementCount - 1);

			if (selectIndex >= 0)
			{
				// The state is still HidingPhoto after the instant hide, so SelectPhoto only
				// stores the index, and LoadPhoto must be called explicitly.
				SelectPhoto(selectIndex, selectIndex >= previousIndex ? photoRightNode : photoLeftNode);
				LoadPhoto();
			}

			OnPhotoCountChanged();
			UpdateThumbnailVisibility();
			AnalyticsManager.SendEvent("photo_deleted");
		}

		deletePopup.Hide();
		deleteButton.IsSelected = false;
		scrollView.InvalidateBounds();
		scrollView.RestrictWithinBounds(false);
	}

	private void MaximisePhoto()
	{
		m_isMaximised = true;
		// Setting DragY's default to the negative of the show node's y makes the photo's rest
		// position sit at local y zero. The zoom stays at the maximised value instead of
		// returning.
		photoTouchInteraction.DragY.defaultValue = -photoShowNode.localPosition.y;
		photoTouchInteraction.zoom.defaultValue = photoMaximiseZoom;
		photoTouchInteraction.zoom.returnToDefault = false;
		photoHover.MagnitudeScale = 0.25f;

		GUITransitionUtils.HideAll(maximisedPhotoHideTransitions);
		GUITransitionUtils.ShowAll(maximisedPhotoShowTransitions);

		GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();
	}

	private void MinimisePhoto()
	{
		m_isMaximised = false;
		photoTouchInteraction.DragY.defaultValue = 0f;
		photoTouchInteraction.zoom.defaultValue = photoMinimiseZoom;
		photoTouchInteraction.zoom.returnToDefault = true;
		photoHover.MagnitudeScale = 1f;

		GUITransitionUtils.ShowAll(maximisedPhotoHideTransitions);
		GUITransitionUtils.HideAll(maximisedPhotoShowTransitions);

		GUIPiece.Get<GUIPiece_HubScreenTitle>().Show();
	}

	public override void OnOpening()
	{
		base.OnOpening();
		GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(titleText);

		// Game time is stopped under this key while the screen is open, and OnClosing restores it
		// to 1.
		TimeScaleManager.SetTimeScale("gui_photos", 0f);

		photoPivot.position = photoEnterNode.position;

		m_state.SetState(State.None);

		// The list is cleared here and in OnClosed, so the thumbnails are rebuilt from
		// ScreenshotManager on each opening.
		photoList.ClearElements();
	}

	public override void OnOpened()
	{
		base.OnOpened();
		AnalyticsManager.SendEvent("open_photos");

		// Add screenshots to list
		//

		foreach (var screenshot in ScreenshotManager.Instance.Screenshots)
		{
			var thumbnail = photoList.AddElement<GUIElement_HubPhotoThumbnail>();
			thumbnail.ScreenshotId = screenshot.screenshotId;
			thumbnail.IsSelected = false;
			thumbnail.IsNew = screenshot.viewCount == 0;
			thumbnail.button.Clicked = OnScreenshotThumbnailClicked;
			// Thumbnails start inactive, and UpdateThumbnailVisibility below activates the ones in
			// range.
			thumbnail.gameObject.SetActive(false);
		}

		// Reversing puts the last entry of the manager's Screenshots list at index 0, which is the
		// photo Initialising selects first.
		photoList.ReverseElements();
		photoList.UpdateElementPositions();
		scrollView.InvalidateBounds();
		scrollView.ResetPosition();
		scrollView.RestrictWithinBounds(true);
		// Recording the offset stops OnUpdate from recomputing visibility until the list actually
		// scrolls.
		m_prevScrollPanelX = scrollPanel.clipOffset.x;

		OnPhotoCountChanged();
		UpdateThumbnailVisibility();

		m_selectedIndex = -1;
		m_previousZoom = photoTouchInteraction.zoom;

		m_state.SetState(State.Initialising);
	}

	public override void OnClosing()
	{
		base.OnClosing();
		TimeScaleManager.SetTimeScale("gui_photos", 1f);
		m_audio.Stop();

		// Go back to minimised settings
		//

		photoTouchInteraction.DragY.defaultValue = 0f;
		// These mirror MinimisePhoto, so the next opening starts with the minimised settings even
		// if the screen closed while maximised.
		photoTouchInteraction.zoom.defaultValue = photoMinimiseZoom;
		photoTouchInteraction.zoom.returnToDefault = true;
		photoHover.MagnitudeScale = 1f;

		ScreenshotManager.Instance.MarkAllScreenshotsViewed();
	}

	public override void OnClosed()
	{
		base.OnClosed();

		photoList.ClearElements();
	}

	/// <summary>
	/// Always reports the back press as handled after hiding the photo and popping the screen.
	/// </summary>
	public override bool OnBack()
	{
		HidePhoto(photoExitNode);
		noPhotos.Hide();

		GUIScreenManager.PopScreen();

		return true;
	}

	private enum State
	{
		None,
		Initialising,
		NoPhotos,
		LoadingPhoto,
		ShowingPhoto,
		IdlePhoto,
		Sharing,
		FinishSharing,
		MaximisingPhoto,
		MinimisingPhoto,
		HidingPhoto,
	}

	/// <summary>
	/// Runs from m_state.UpdateState in OnUpdate, with the current state and the time spent in it.
	/// </summary>
	private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
	{
		switch (state)
		{
			case State.None:
				break;

			case State.Initialising:

				// Wait a screen so layout stabilises
				//
				if (stateRealTime > 0f)
				{
					GUIPiece.Get<GUIPiece_HubScreenTitle>().Show();

					if (photoList.ElementCount > 0)
					{
						GUITransitionUtils.ShowAll(transitions);
						SelectPhoto(0, photoEnterNode);

						scrollView.InvalidateBounds();
						scrollView.ResetPosition();
						scrollView.RestrictWithinBounds(true);
						scrollView.currentMomentum = Vector3.zero;
					}
					else
					{
						m_state.SetState(State.IdlePhoto);
					}
				}
				break;

			case State.LoadingPhoto:
				// Polls on each update until the image load has assigned a texture.
				if (photo.mainTexture)
				{
					ShowPhoto();
				}
				break;

			case State.ShowingPhoto:
				// The position is left to the show tween, but the scale is rewritten on each
				// update from the current zoom.
				photoPivot.transform.localScale = photoShowNode.localScale * photoTouchInteraction.zoom;
				break;

			case State.IdlePhoto:
				photoPivot.transform.localPosition = photoShowNode.localPosition + new Vector3(photoTouchInteraction.DragX, photoTouchInteraction.DragY);
				photoPivot.transform.localScale = photoShowNode.localScale * photoTouchInteraction.zoom;

				bool showLeftBookend = false;
				bool showRightBookend = false;

				// A drag past photoChangeDistance, or a release faster than photoChangeSpeed,
				// changes the photo. A negative drag goes to the next index, entering from the
				// right.
				if (photoTouchInteraction.DragX < -photoChangeDistance || (!photoTouchInteraction.IsPressed && photoTouchInteraction.DragX.Speed < -photoChangeSpeed))
				{
					// Go to next photo
					//
					if (m_selectedIndex < photoList.ElementCount - 1)
					{
						SelectPhoto(m_selectedIndex + 1, photoRightNode);
					}
					else
					{
						showRightBookend = true;
						// Alpha is the overshoot past photoChangeDistance as a share of the
						// remaining range to the drag limit. With a distance of 600, a limit of
						// −1000 and a drag of −800, it is (800−600)/(1000−600)=0.5, times 0.75,
						// which gives 0.375.
						photoBookendRight.alpha = ((-photoTouchInteraction.DragX - photoChangeDistance) / (-photoTouchInteraction.DragX.limit.min - photoChangeDistance)) * photoBookendAlphaMax;
					}
				}
				else if (photoTouchInteraction.DragX > photoChangeDistance || (!photoTouchInteraction.IsPressed && photoTouchInteraction.DragX.Speed > photoChangeSpeed))
				{
					// Go to previous photo
					//
					if (m_selectedIndex > 0)
					{
						SelectPhoto(m_selectedIndex - 1, photoLeftNode);
					}
					else
					{
						showLeftBookend = true;
						photoBookendLeft.alpha = ((photoTouchInteraction.DragX - photoChangeDistance) / (photoTouchInteraction.DragX.limit.max - photoChangeDistance)) * photoBookendAlphaMax;
					}
				}
				else if (!m_isMaximised && photoTouchInteraction.zoom >= photoMaximiseZoomThreshold)
				{
					// Maximise
					//
					MaximisePhoto();
				}
				else if (m_isMaximised && photoTouchInteraction.zoom <= photoMinimiseZoomThreshold)
				{
					// Minimise
					//
					MinimisePhoto();
				}
				else
				{
					// Keep hover disabled while pressing, perhaps temporarily
					//
					photoHover.enabled = !photoTouchInteraction.IsPressed;
				}

				// Play effect if stretched enough this update
				if (photoTouchInteraction.zoom >= zoomStretchThreshold && photoTouchInteraction.zoom > m_previousZoom && !m_audio.isPlaying)
				{
					m_audio.clip = zoomStretchSounds[Random.Range(0, zoomStretchSounds.Length)].clip;
					m_audio.loop = false;
					m_audio.Play();
				}

				m_previousZoom = photoTouchInteraction.zoom;
				// Both bookends are disabled on each update unless this update's overshoot set
				// them.
				photoBookendLeft.enabled = showLeftBookend;
				photoBookendRight.enabled = showRightBookend;
				break;

			case State.Sharing:
				// stomp changes
				photoPivot.transform.localPosition = photoShowNode.localPosition + new Vector3(photoTouchInteraction.DragX, photoTouchInteraction.DragY);
				photoPivot.transform.localScale = photoShowNode.localScale * photoTouchInteraction.zoom;

				if (stateRealTime > sharingPopup.showDuration)
				{
					PerformSharing();
				}
				break;

			case State.FinishSharing:

				// Keeps the sharing popup up for one second of real time before returning to
				// IdlePhoto.
				if (stateRealTime >= 1f)
				{
					sharingPopup.Hide();
					m_state.SetState(State.IdlePhoto);
				}
				break;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		m_audio = audioSourceSettings.CreateSource(gameObject);

		m_state.StateUpdated += OnStateUpdated;
		photoButton.Clicked += OnPhotoClicked;
		shareButton.Clicked += OnShareClicked;
		deleteButton.Clicked += OnDeleteClicked;
		deleteConfirmButton.Clicked += OnDeleteConfirmClicked;
	}

	public override void OnUpdate()
	{
		m_state.UpdateState();

		// Visibility is recomputed while the list is being dragged, and also when the clip offset
		// moves without a drag, as with momentum.
		if (scrollView.isDragging || scrollPanel.clipOffset.x != m_prevScrollPanelX)
		{
			// Improve performance by enabling/disabling thumbnails when off-screen
			//

			UpdateThumbnailVisibility();
			m_prevScrollPanelX = scrollPanel.clipOffset.x;
		}
	}
}
