/*
 * Freezes game time and lets the player frame a photo by dragging and zooming the camera, or
 * record a short replay video, then reports the result through the static PhotoTaken and
 * PhotoCancelled actions. A SimpleStateMachine drives the flow: a photo goes WaitingForUser,
 * BeforeShot, WaitingForShot, AfterShot, and a video goes PreparingRecording, StartingRecording,
 * Recording, StoppingRecording, PreviewingRecording. OnUpdate runs UpdateSounds and then advances
 * the machine, whose per-frame callback OnStateUpdated does the work for the current state. The
 * camera override turns touch drag and zoom into an orbit and pan offset held in m_cameraTarget.
 * The replay manager's finish callbacks are subscribed in OnOpening and removed in OnClosing, and
 * they move the video states forward. In automatic mode no input is shown and a random camera
 * target is built at shot time.
 */
using System;
using UnityEngine;

public class GUIScreen_GamePhoto : GUIScreen
{
	/// <summary>
	/// PlayerPrefs.GetInt returns 0 for a missing key, so the mic starts off until the user turns
	/// it on.
	/// </summary>
	private const string VideoMicEnabledKey = "video_mic_enabled";

	///<summary>Gets/sets whether the current photo is automatic (true) or manual (false).</summary>
	public bool IsAutomaticPhoto { get; set; }

	///<summary>Gets/sets whether mic is enabled while recording video.</summary>
	private bool VideoMicEnabled
	{
		// Only a stored 1 reads as enabled; any other value reads as disabled.
		get { return PlayerPrefs.GetInt( VideoMicEnabledKey ) == 1; }
		set { PlayerPrefs.SetInt( VideoMicEnabledKey, value ? 1 : 0 ); }
	}

	//****************************************************************************
	// Editor
	//****************************************************************************
	//------------------------ Frame ---------------------------------------------
	[Header( "Frame" )]
	public UIWidget viewWidget = null;

	/// <summary>
	/// Shown by ShowCrop and hidden when video preparation starts.
	/// </summary>
	public GUITransition[] viewTransitions;

	public GUIButton cancelButton = null;

	//--------------------- Touch interaction ------------------------------------
	[Header( "Touch interaction" )]
	public GUITouchInteraction touchInteraction = null;

	/// <summary>
	/// The camera eases from its starting target to the user-driven target over this duration,
	/// counted from the elapsedTime passed to UpdateCameraTarget.
	/// </summary>
	[Header( "Initial transition" )]
	public GoEaseType initialCameraEaseType = GoEaseType.QuintOut;
	public float initialCameraEaseDuration = 0.5f;
	public Vector3 cropShowPosition = new Vector3( -150.0f, 0.0f );		///< Position of <see cref="viewWidget"/> when showing.
	public Vector3 cropHidePosition = Vector3.zero;						///< Position of <see cref="viewWidget"/> when hiding.
	public float cropShowDuration = 1.0f;
	public float cropHideDuration = 0.8f;
	public GoEaseType cropShowEaseType = GoEaseType.CubicInOut;
	public GoEaseType cropHideEaseType = GoEaseType.QuintOut;

	//---------------------------- Camera info ---------------------------------------
	[Header( "Camera info" )]
	public GUIButton takePhotoButton = null;
	public GUIButton rotateButton = null;
	public GUIButton panButton = null;
	public GUIButton eyeButton = null;
	public string touchSettingsRotate = "rotate";
	public string touchSettingsPan = "pan";
	/// <summary>
	/// Random ranges used only for automatic photos: yaw and pitch seed the rotate drag, the X and
	/// Y ranges seed the pan drag, and the zoom range seeds the zoom.
	/// </summary>
	public FloatRange automaticOrbitPitchRange = new FloatRange( -5.0f, 10.0f );
	public FloatRange automaticOrbitYawRange = new FloatRange( -30.0f, 5.0f );
	/// <summary>
	/// Lower bound for the radius that scales pan drag in UpdateCameraTarget.
	/// </summary>
	public float minPan = 1.0f;
	public FloatRange automaticPanXRange = new FloatRange( -0.75f, 0.75f );
	public FloatRange automaticPanYRange = new FloatRange( -0.75f, 0.75f );
	/// <summary>
	/// Base camera distance, divided by zoom: with zoom 2 it becomes -10, bringing the camera
	/// closer.
	/// </summary>
	public float defaultZ = -20.0f;
	public FloatRange automaticZoomRange = new FloatRange( 0.4f, 2.0f );

	//------------------- Video ----------------------
	[Header( "Video" )]
	public int[] videoDurations = new int[]{ 5, 10, 15, 30 };
	/// <summary>
	/// Index into videoDurations; the default of 1 selects 10 seconds.
	/// </summary>
	public int defaultVideoDurationIndex = 1;
	public UILabel videoDurationLabel = null;
	public GUIButton videoDurationButton = null;
	public GUIButton videoMicButton = null;
	public GUIButton takeVideoButton = null;
	public GUIButton stopVideoButton = null;
	/// <summary>
	/// Remaining recording time is capped to this many seconds once the player is gone or dead.
	/// </summary>
	public float maxDeadRecordDuration = 2.0f;
	/// <summary>
	/// When recording starts, the rotate tool's X drag (used as yaw in degrees) is clamped to plus
	/// or minus this value.
	/// </summary>
	public float videoRotateXLimit = 20;

	//------------------------------------------------
	[Header( "Transitions" )]
	public GUITransition[] cameraControlsTransitions;
	public GUITransition flashTransition = null;
	public float flashDuration = 0.2f;
	public GUITransition[] videoControlsTransitions;
	public GUITransition videoSplashTransition;
	public GUITransition videoRecordingTransition;

	//****************************************************************************
	[Header( "Supersampling" )]
	public float highQualitySamplingRatio = 1.0f;

	//****************************************************************************

	//------------------------------- Sound -------------------------------
	[Header( "Audio" )]
	public Sound[] focusSounds = null;
	public Sound[] shootSounds = null;

	/// <summary>
	/// Smallest per-frame change in pan drag that queues a quiet camera sound; it is compared
	/// squared, so no square root is taken.
	/// </summary>
	public float panNoiseThreshold = 0.03f;
	public Sound[] quietCameraSounds = null;

	/// <summary>
	/// Same test for rotate drag, which also plays the quiet sounds.
	/// </summary>
	public float rotateNoiseThreshold = 1.0f;

	/// <summary>
	/// Smallest per-frame zoom change that queues a loud camera sound.
	/// </summary>
	public float zoomNoiseThreshold = 0.01f;
	public Sound[] loudCameraSounds = null;

	//////////////////////////////////////
	public enum State
	{
		WaitingForUser,		//!< The user is free to manipulate the camera and is waiting to take the photo
		BeforeShot,			//!< The UI is playing transitions before taking the screenshot
		WaitingForShot,		//!< The screenshot is being capturing in the background
		/// <summary>
		/// The photo is on screen; the state waits for the photo piece to close (or skips the wait
		/// in automatic mode) before reporting PhotoTaken.
		/// </summary>
		AfterShot,

		/// <summary>
		/// Waits for the crop hide animation before asking the replay manager to record.
		/// </summary>
		PreparingRecording,
		/// <summary>
		/// Waits for OnStartRecordingFinished and retries the start once after 5 real seconds.
		/// </summary>
		StartingRecording,
		/// <summary>
		/// Counts m_videoTimer down in game time and forwards player input.
		/// </summary>
		Recording,
		/// <summary>
		/// Waits for OnStopRecordingFinished.
		/// </summary>
		StoppingRecording,
		/// <summary>
		/// The replay manager previews the clip, and its finish callback cancels the screen.
		/// </summary>
		PreviewingRecording,
	}

	/// <summary>
	/// OnStateUpdated is attached in Awake and runs from UpdateState in OnUpdate.
	/// </summary>
	SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();

	/// <summary>
	/// BeforePhotoTaken is checked for null, but PhotoTaken and PhotoCancelled are called directly,
	/// so a handler must be attached to each while the screen is open.
	/// </summary>
	static public System.Action BeforePhotoTaken;
	static public System.Action<int> PhotoTaken;	//!< Param is screenshot id
	static public System.Action PhotoCancelled;

	//////////////////////////////////////
	private enum Tool
	{
		Rotate,
		Pan,
		Eye,
	}

	/// <summary>
	/// Selects which drag accumulator UpdateCameraTarget refreshes; the Eye tool refreshes neither.
	/// </summary>
	Tool m_currentTool = Tool.Rotate;
	/// <summary>
	/// Set once the Eye tool is held. After that, recording keeps the fixed look-at point, and
	/// starting a video leaves model look-at untouched.
	/// </summary>
	bool m_overridingLookAtPos = false;
	/// <summary>
	/// Last rotate drag: x is used as yaw and y as pitch. It is kept so switching back to the tool
	/// restores it through ResetDrag.
	/// </summary>
	Vector2 m_rotateDrag = Vector2.zero;
	/// <summary>
	/// These three flags are set by UpdateCameraTarget and are consumed and cleared by
	/// UpdateSounds.
	/// </summary>
	bool m_playPanSound = false;

	bool m_playRotateSound = false;

	bool m_playZoomSound = false;

	//----
	float m_nextQuietSoundTime = 0.0f;

	float m_nextLoudSoundTime = 0.0f;

	/// <summary>
	/// Zoom from the previous camera update, used to detect a change in zoom.
	/// </summary>
	float m_previousZoom = 0.0f;

	float m_screenshotDelay = 0.0f;

	/// <summary>
	/// Id passed back by ScreenshotManager and later handed to PhotoTaken.
	/// </summary>
	int m_screenshotId = 0;

	Vector2 m_panDrag = Vector2.zero;
	int m_videoDurationIndex = 0;
	/// <summary>
	/// True once the single StartRecording retry has been spent.
	/// </summary>
	bool m_videoStartRecordingHack = false;
	/// <summary>
	/// Seconds of recording left; it is set from videoDurations when recording begins.
	/// </summary>
	float m_videoTimer = 0.0f;
	/// <summary>
	/// Reused across frames, and also returned as the automatic target.
	/// </summary>
	CameraTarget m_cameraTarget = new CameraTarget();

	//////////////////////////////////////
	public override bool UpdateCameraTarget( float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget )
	{
		// Only manual mode with a live player drives the camera; otherwise the method returns
		// false without touching currentTarget.
		if (Player.Instance && !IsAutomaticPhoto)
		{
			Vector3 widgetPos = viewWidget.transform.position;
			// Converts the crop widget's world position to the UI camera's viewport coordinates (0
			// to 1), used as the framing centre.
			Vector3 viewportPos = GUIScreenManager.Instance.uiCamera.GetComponent<Camera>().WorldToViewportPoint( widgetPos );
			UpdateCameraTarget( viewportPos );

			// The method restarts from the initial target on every call and eases by total elapsed
			// time, so after initialCameraEaseDuration the camera sits fully on the user-driven
			// target.
			currentTarget.Copy( initialTarget );
			currentTarget.EaseTo( m_cameraTarget, initialCameraEaseType, elapsedTime, initialCameraEaseDuration );
			return true;
		}

		return false;
	}

	//----
	public override bool UseCameraShake()
	{
		return false;
	}

	//********************************
	float ShowCrop()
	{
		// The widget starts at full UI width in the hide position, then tweens its width to
		// UIHeight and moves to cropShowPosition. The return value is the animation length.
		viewWidget.gameObject.SetActive( true );
		viewWidget.width = GUIUtils.UIWidth;
		viewWidget.transform.localPosition = cropHidePosition;

		// Killing existing tweens first stops a running HideCrop tween from fighting the new one.
		Go.killAllTweensWithTarget( viewWidget );
		Go.killAllTweensWithTarget( viewWidget.transform );

		Go.to( viewWidget, cropShowDuration, new GoTweenConfig()
			.intProp( "width", GUIUtils.UIHeight )
			.setEaseType( cropShowEaseType ) );

		Go.to( viewWidget.transform, cropShowDuration, new GoTweenConfig()
			.localPosition( cropShowPosition )
			.setEaseType( cropShowEaseType ) );

		GUITransitionUtils.ShowAll( viewTransitions );
		return cropShowDuration;
	}

	//----
	float HideCrop( float initialDelay = 0.0f )
	{
		// Reverses ShowCrop, with an optional delay, but leaves the widget active.
		Go.killAllTweensWithTarget( viewWidget );
		Go.killAllTweensWithTarget( viewWidget.transform );

		Go.to( viewWidget, cropHideDuration, new GoTweenConfig()
			.intProp( "width", GUIUtils.UIWidth )
			.setEaseType( cropHideEaseType )
			.setDelay( initialDelay ) );

		Go.to( viewWidget.transform, cropHideDuration, new GoTweenConfig()
			.localPosition( cropHidePosition )
			.setEaseType( cropHideEaseType )
			.setDelay( initialDelay ) );
		return cropHideDuration;
	}

	//********************************
	void UpdateCameraTarget( Vector2 centre )
	{
		// Position look at position based on tool settings
		m_cameraTarget.pos = Player.Instance.LookAtPos;
		m_cameraTarget.centre = centre;

		float zoom = touchInteraction.zoom;
		// Example: defaultZ -20 with zoom 2 and an offset of 0 gives z = -10.
		float z = (defaultZ / zoom) - Player.Instance.cameraSettings.photoZoomOffset;	// Amount to offset from lookat position
		MainCamera mainCamera = MainCamera.Instance;

		// Continuing with z = -10 and a 60 degree field of view: tan(60 degrees) is about 1.732,
		// times 5 gives about 8.66. The result is never below 0.
		float minZoom = Mathf.Max( 0, Mathf.Tan( mainCamera.GetComponent<Camera>().fieldOfView * Mathf.Deg2Rad ) * (-z * 0.5f ));
		// With visualRadius 3 the pan radius is about 5.66; any result under minPan is raised to
		// minPan.
		float minPanRadius = Mathf.Max( minPan, minZoom - Player.Instance.cameraSettings.visualRadius );

		// We use the entire visible area for Eyes tool, so it doesn't need settings
		switch (m_currentTool)
		{
		case Tool.Rotate:
			Vector2 curDrag = new Vector2( touchInteraction.DragX, touchInteraction.DragY );
			// A drag change of at least the threshold since the last update queues a rotate sound.
			if ((m_rotateDrag - curDrag).sqrMagnitude >= rotateNoiseThreshold * rotateNoiseThreshold)
			{
				m_playRotateSound = true;
			}
			m_rotateDrag = curDrag;
			break;

		case Tool.Pan:
			curDrag = new Vector2( touchInteraction.DragX, touchInteraction.DragY );
			if ((m_panDrag - curDrag).sqrMagnitude >= panNoiseThreshold * panNoiseThreshold)
			{
				m_playPanSound = true;
			}
			m_panDrag = curDrag;
			break;
		}

		if (Mathf.Abs( m_previousZoom - zoom ) >= zoomNoiseThreshold)
		{
			m_playZoomSound = true;
		}
		m_previousZoom = zoom;


		// Drag y becomes pitch (Euler x) and drag x becomes yaw (Euler y).
		Vector3 angles = new Vector3( m_rotateDrag.y, m_rotateDrag.x );
		// Pan drag is negated and scaled by the radius: a drag of 0.5 with radius 5.66 gives about
		// -2.83. z keeps the camera distance.
		Vector3 pan = new Vector3( m_panDrag.x * -minPanRadius, m_panDrag.y * -minPanRadius, z );
		// Rotating the offset by the orbit angles keeps panning in the camera's rotated plane.
		pan = Quaternion.Euler( angles ) * pan;

		m_cameraTarget.offset = pan;
		m_cameraTarget.rotation = angles;
	}

	//********************************
	void OnScreenshotTaken( int screenshotId )
	{
		// Flashes the screen, hides the crop after 0.1 s, plays a shutter sound and shows the
		// photo. The photo piece's second argument is true only in manual mode.
		m_screenshotId = screenshotId;

		//------
		flashTransition.SnapShow();
		flashTransition.Hide();

		//------
		HideCrop( 0.1f );
		SoundManager.Instance.PlayRandomSound( shootSounds, SoundGroup.UI );

		var photoPiece = GUIPiece.Get<GUIPiece_GameTrickShotPhoto>();
		photoPiece.ShowPhoto( m_screenshotId, !IsAutomaticPhoto );

		m_stateMachine.SetState( State.AfterShot );
	}

	//----------------
	CameraTarget GetAutomaticCameraTarget()
	{
		// Rotate
		touchInteraction.zoom.Reset( automaticZoomRange.GetRandomValue() );
		// Passed to TakeScreenshot as the camera target callback for automatic photos. Each tool
		// is selected and its drag reset to a random value before UpdateCameraTarget records it,
		// so the pan pass keeps the rotation stored by the rotate pass.
		m_previousZoom = touchInteraction.zoom;

		touchInteraction.ApplyDragSettings( touchSettingsRotate );
		touchInteraction.ResetDrag( this.automaticOrbitYawRange.GetRandomValue(), automaticOrbitPitchRange.GetRandomValue() );
		m_currentTool = Tool.Rotate;
		UpdateCameraTarget( new Vector2(0.5f, 0.5f) );

		// Pan
		touchInteraction.ApplyDragSettings( this.touchSettingsPan );
		touchInteraction.ResetDrag( this.automaticPanXRange.GetRandomValue(), this.automaticPanYRange.GetRandomValue() );
		m_currentTool = Tool.Pan;
		UpdateCameraTarget( new Vector2( 0.5f, 0.5f ) );

		return m_cameraTarget;
	}

	//============================ Events  ===========================
	void OnTakePhotoClick( GUIButton button )
	{
		if (m_stateMachine.State == State.WaitingForUser)
		{
			SoundManager.Instance.PlayRandomSound( focusSounds, SoundGroup.UI );

			// Disabling touch freezes the framing before the controls hide; BeforeShot captures
			// only after all camera controls report hidden.
			touchInteraction.gameObject.SetActive( false );
			GUITransitionUtils.HideAll( cameraControlsTransitions );
			GUITransitionUtils.HideAll( videoControlsTransitions );

			m_stateMachine.SetState( State.BeforeShot );
		}
	}

	//----
	void OnCancelClicked( GUIButton button )
	{
		PhotoCancelled();
	}

	//----
	void OnRotateClicked( GUIButton button )
	{
		// The tool buttons are sticky toggles, so these handlers deselect the other two to act
		// like radio buttons.
		panButton.IsSelected = false;
		eyeButton.IsSelected = false;

		m_currentTool = Tool.Rotate;

		// Apply settings
		touchInteraction.ApplyDragSettings( touchSettingsRotate );
		// Restores the stored drag so the view does not jump when switching tools.
		touchInteraction.ResetDrag( m_rotateDrag.x, m_rotateDrag.y );
	}

	//----
	void OnPanClicked( GUIButton button )
	{
		rotateButton.IsSelected = false;
		eyeButton.IsSelected = false;

		m_currentTool = Tool.Pan;

		// Apply settings
		touchInteraction.ApplyDragSettings( touchSettingsPan );
		touchInteraction.ResetDrag( m_panDrag.x, m_panDrag.y );
	}

	//----
	void OnEyeClicked( GUIButton button )
	{
		rotateButton.IsSelected = false;
		panButton.IsSelected = false;

		// The Eye tool changes no drag settings; while it is held in WaitingForUser, the touch
		// point fixes the look-at position.
		m_currentTool = Tool.Eye;
	}

	//----
	void OnTakeVideoClick( GUIButton button )
	{
		if (m_stateMachine.State == State.WaitingForUser)
		{
			m_stateMachine.SetState( State.PreparingRecording );

			m_currentTool = Tool.Rotate;
			touchInteraction.ApplyDragSettings( this.touchSettingsRotate );
			// Forces the rotate tool and clamps its X drag: a value of 35 becomes 20 with the
			// default limit.
			touchInteraction.CurrentDragSettings.dragX.FilteredValue = Mathf.Clamp( touchInteraction.CurrentDragSettings.dragX, -videoRotateXLimit, videoRotateXLimit );

			touchInteraction.gameObject.SetActive( false );
			if (!m_overridingLookAtPos)
			{
				// Without an Eye override, model look-at stays off here, and Recording decides it
				// frame by frame.
				MainCamera.Instance.EnableModelLookAt = false;
			}

			GUITransitionUtils.HideAll( cameraControlsTransitions );
			GUITransitionUtils.HideAll( videoControlsTransitions );

			// PreparingRecording waits cropHideDuration so this hide can finish first.
			HideCrop();
			GUITransitionUtils.HideAll( viewTransitions );

			videoSplashTransition.Show();
		}
	}

	//----
	void OnVideoDurationClick( GUIButton button )
	{
		if (m_stateMachine.State == State.WaitingForUser)
		{
			// Cycles through the durations: with four entries, index 3 wraps to 0. The label shows
			// the seconds.
			m_videoDurationIndex++;
			if (m_videoDurationIndex >= videoDurations.Length)
			{
				m_videoDurationIndex = 0;
			}
		
			videoDurationLabel.text = videoDurations[ m_videoDurationIndex ].ToString();
		}
	}

	//----
	void OnVideoMicClick( GUIButton button )
	{
		if (m_stateMachine.State == State.WaitingForUser)
		{
			// Stores the button's selected state, so the setting persists across sessions.
			VideoMicEnabled = button.IsSelected;
		}
	}

	//----
	void StopRecording()
	{
		// From Recording, this freezes game time and asks the replay manager to stop. During a
		// stop or preview, a press only cancels once that state has lasted more than 5 real
		// seconds. In any other state it does nothing.
		if (m_stateMachine.State == State.Recording)
		{
			TimeScaleManager.SetTimeScale( "game_photo", 0.0f );
			m_stateMachine.SetState( State.StoppingRecording );
			MitaTra.ReplayManager.Instance.StopRecording();
		}
		else if ((m_stateMachine.State == State.StoppingRecording) || m_stateMachine.State == State.PreviewingRecording)
		{
			if (m_stateMachine.StateRealTime > 5.0f)
			{
				PhotoCancelled();
			}
		}
	}

	//----
	void OnStopVideoClick( GUIButton button )
	{
		StopRecording();
	}

	//********************************
	void OnStateUpdated( State state, float stateRealTime, float stateGameTime )
	{
		// Runs every frame with real and game time spent in the current state.
		switch (state)
		{
		case State.WaitingForUser:
			if (m_currentTool == Tool.Eye)
			{
				if (touchInteraction.IsHeld)
				{
					// While the Eye touch is held, each frame projects the touch centre onto a
					// fixed look-at point.
					MainCamera.Instance.SetModelLookAtFixed( MainCamera.Instance.ProjectScreenLookAtPos( touchInteraction.LastTouchCenter ) );
					m_overridingLookAtPos = true;
				}
			}

			break;

		case State.BeforeShot:
			if (GUITransitionUtils.AreAllHidden( cameraControlsTransitions ))
			{
				float cropRatio = IsAutomaticPhoto ? 0.0f : cropShowPosition.x;
				float samplingRatio = IsAutomaticPhoto ? 1.0f : highQualitySamplingRatio;

				ScreenshotManager.CameraTargetCallback cameraTargetCallback = null;
				if (IsAutomaticPhoto)
				{
					cameraTargetCallback = GetAutomaticCameraTarget;
				}

				if (BeforePhotoTaken != null)
				{
					BeforePhotoTaken();
				}

				// For manual photos the callback stays null.
				Singleton<ScreenshotManager>.Instance.TakeScreenshot( OnScreenshotTaken,
													cropRatio / GUIUtils.UIWidth,
													samplingRatio,
													cameraTargetCallback
													);
				m_stateMachine.SetState( State.WaitingForShot );
			}

			break;

		case State.WaitingForShot:
			// If no screenshot callback arrives within 3 real seconds, the screen cancels.
			if (stateRealTime > 3.0f)
			{
				PhotoCancelled();
			}
			break;

		case State.AfterShot:
			// A manual photo waits for the photo piece to close, and both modes wait until
			// GUIScreenManager is not blocked; the state then returns to WaitingForUser for
			// another shot.
			if (!GUIPiece.Get<GUIPiece_GameTrickShotPhoto>().IsShowing || IsAutomaticPhoto)
			{
				if (!GUIScreenManager.IsBlocked)
				{
					PhotoTaken( m_screenshotId );
					m_stateMachine.SetState( State.WaitingForUser );
				}
			}
			break;

		case State.PreparingRecording:
			// With the default of 0.8 s, this matches the HideCrop started in OnTakeVideoClick.
			if (stateRealTime >= cropHideDuration)
			{
				// Clears the retry flag so each recording gets its own single retry.
				m_videoStartRecordingHack = false;

				m_stateMachine.SetState( State.StartingRecording );
				MitaTra.ReplayManager.Instance.StartRecording( VideoMicEnabled );
			}
		
			break;

		case State.StartingRecording:

			if (stateRealTime >= 5.0f)
			{
				// After one retry there are no further attempts; only the callback or a cancel
				// leaves this state.
				if (!m_videoStartRecordingHack)
				{
					// Retry once
					m_videoStartRecordingHack = true;
					MitaTra.ReplayManager.Instance.StartRecording( VideoMicEnabled );
				}
			}
			break;

		case State.Recording:
			if (!Player.Instance || (Player.Instance is Player_Dead))
			{
				// Min only shortens the time: 8 s left becomes 2 s with the default cap.
				m_videoTimer = Mathf.Min( m_videoTimer, maxDeadRecordDuration );
			}

			// Counts in game time, which OnStartRecordingFinished has set back to normal speed.
			m_videoTimer -= Time.deltaTime;

			if (m_videoTimer <= 0.0f)
			{
				StopRecording();
			}
			else
			{
				// Keeps the Eye override fixed; otherwise model look-at is on only while the
				// player performs a trick.
				if (m_overridingLookAtPos)
				{
					MainCamera.Instance.SetModelLookAtFixed( MainCamera.Instance.ProjectScreenLookAtPos( touchInteraction.LastTouchCenter ) );
				}
				else
				{
					MainCamera.Instance.EnableModelLookAt = Player.Instance && Player.Instance.IsPerformingTrick;
				}
				// Gameplay continues during recording, so input is passed to the game screen, as
				// gestures are in OnGesture.
				GUIScreen.Get<GUIScreen_Game>().UpdatePlayerInput();
			}
			break;
		}
	}

	//****************************
	// Called every frame
	void UpdateSounds()
	{
		// Uses real time because game time is frozen while this screen is open.
		float curTime = Time.realtimeSinceStartup;

		//-------
		if (m_playPanSound || m_playRotateSound)
		{
			// Try to play sound if time's right
			if (curTime >= m_nextQuietSoundTime)
			{
				// Falls back to 0.1 s spacing when the array is empty or the picked entry is null.
				// With a 0.4 s clip played at t = 10, the next quiet sound waits until 10.4.
				float clipLength = 0.1f;
				Sound sound = quietCameraSounds.Length > 0 ? quietCameraSounds[ UnityEngine.Random.Range( 0, quietCameraSounds.Length ) ] : null;
				if (sound)
				{
					SoundManager.Instance.PlaySound( sound, SoundGroup.UI );
					clipLength = sound.clip.length;
				}

				m_nextQuietSoundTime = curTime + clipLength;
				// Flags are cleared whether or not a sound played, so a frame's movement never
				// queues a sound for later.
				m_playPanSound = false;
				m_playRotateSound = false;
			}
			else
			{
				// Suppress sound this frame
				m_playPanSound = false;
				// Pan and rotate share one cooldown and one sound set.
				m_playRotateSound = false;
			}
		}

		//-----
		if (m_playZoomSound)
		{
			// Try to play sound if time's right
			if (curTime >= m_nextLoudSoundTime)
			{
				// Zoom uses the same scheme with its own cooldown and the loud sound set.
				float clipLength = 0.1f;
				Sound sound = loudCameraSounds.Length > 0 ? loudCameraSounds[ UnityEngine.Random.Range( 0, loudCameraSounds.Length ) ] : null;
				if (sound)
				{
					SoundManager.Instance.PlaySound( sound, SoundGroup.UI );
					clipLength = sound.clip.length;
				}

				m_nextLoudSoundTime = curTime + clipLength;
				m_playZoomSound = false;
			}
			else
			{
				// Suppress sound this frame
				m_playZoomSound = false;
			}
		}
	}

	//----
	void OnStartRecordingFinished( string error )
	{
		// A null or empty error means success: game time resumes, the recording UI shows, and the
		// timer is set to the chosen duration (10 s at index 1). Any error cancels the screen.
		if (String.IsNullOrEmpty( error ))
		{
			TimeScaleManager.SetTimeScale( "game_photo", 1.0f );
			videoSplashTransition.Hide();
			videoRecordingTransition.Show();

			// Mute
			SoundManager.Instance.DuckChannel( DuckGroup.World, AudioDuckGroupName, 1.0f );
			SoundManager.Instance.SetMusicLowpass( gameObject.name, false );

			m_videoTimer = videoDurations[ m_videoDurationIndex ];

			m_stateMachine.SetState( State.Recording );
		}
		else
		{
			PhotoCancelled();
		}
	}

	//----
	void OnStopRecordingFinished( string error )
	{
		// On success, game time freezes and music volume drops to 0 before the preview starts; any
		// error cancels the screen.
		if (String.IsNullOrEmpty( error ))
		{
			videoRecordingTransition.Hide();
			videoSplashTransition.Show();

			TimeScaleManager.SetTimeScale( "game_photo", 0.0f );
			SoundManager.Instance.SetMusicVolumeScale( 0.0f );
			SoundManager.Instance.DuckChannel( DuckGroup.World, AudioDuckGroupName, 0.0f );

			m_stateMachine.SetState( State.PreviewingRecording );
			MitaTra.ReplayManager.Instance.PreviewRecording();
		}
		else
		{
			PhotoCancelled();
		}
	}

	//----
	void OnPreviewRecordingFinished( string error )
	{
		// The screen cancels whether or not the preview reported an error.
		PhotoCancelled();
	}

	//********************************
	public override void OnOpening()
	{
		base.OnOpening();

		float curTime = Time.realtimeSinceStartup;
		// Game time stays frozen under this key until OnClosed sets it back to 1.
		TimeScaleManager.SetTimeScale( "game_photo", 0.0f );

		MainCamera.Instance.EnableModelLookAt = true;
		m_overridingLookAtPos = false;

		m_currentTool = Tool.Rotate;		// Default to rotate
		touchInteraction.gameObject.SetActive( true );
		touchInteraction.ApplyDragSettings( touchSettingsRotate );
		rotateButton.IsSelected = true;
		panButton.IsSelected = false;
		eyeButton.IsSelected = false;

		m_rotateDrag = Vector2.zero;
		m_panDrag = Vector2.zero;

		// The stored drags are zeroed along with the touch state, so the first camera update
		// starts from a neutral view.
		touchInteraction.Reset();

		m_previousZoom = touchInteraction.zoom;

		// Setting the flags with cooldowns at the current time plays one quiet and one loud sound
		// on the first update.
		if (!IsAutomaticPhoto)
		{
			m_playPanSound = true;
			m_playRotateSound = true;
			m_playZoomSound = true;
			m_nextQuietSoundTime = curTime;
			m_nextLoudSoundTime = curTime;

			GUIPiece.Get<GUIPiece_GamePauseToggle>().Hide();
			ShowCrop();
			GUITransitionUtils.ShowAll( cameraControlsTransitions );

			// Video controls appear only when the replay manager reports it is available; the mic
			// button mirrors the saved preference.
			if (MitaTra.ReplayManager.Instance.IsAvailable())
			{
				GUITransitionUtils.ShowAll( videoControlsTransitions );
				videoMicButton.IsSelected = VideoMicEnabled;
			}

			GUIPiece.Get<GUIPiece_Commentator>().Hide();

			m_stateMachine.SetState( State.WaitingForUser, true );
		}
		else
		{
			// Automatic mode hides all input and the crop widget and goes straight to BeforeShot.
			touchInteraction.gameObject.SetActive( false );
			m_playPanSound = false;
			m_playRotateSound = false;
			m_playZoomSound = false;
			viewWidget.gameObject.SetActive( false );

			m_stateMachine.SetState( State.BeforeShot, true );
		}

		// Subscribed on every open and removed in OnClosing; the two must stay paired or handlers
		// would run twice.
		MitaTra.ReplayManager.StartRecordingFinished += OnStartRecordingFinished;
		MitaTra.ReplayManager.StopRecordingFinished += OnStopRecordingFinished;
		MitaTra.ReplayManager.PreviewRecordingFinished += OnPreviewRecordingFinished;
	}

	//----
	public override void OnOpened()
	{
		base.OnOpened();
	}

	//----
	public override void OnClosing()
	{
		base.OnClosing();

		// Undoes any Eye override and resets the drags and touch state, so the next opening starts
		// fresh.
		MainCamera.Instance.ClearModelLookAtFixed();
		MainCamera.Instance.EnableModelLookAt = false;

		m_rotateDrag = Vector2.zero;
		m_panDrag = Vector2.zero;

		touchInteraction.Reset();

		HideCrop();

		SoundManager.Instance.DuckChannel( DuckGroup.World, AudioDuckGroupName, 1.0f );
		SoundManager.Instance.SetMusicLowpass( gameObject.name, false );
		SoundManager.Instance.SetMusicVolumeScale( 1.0f );

		MitaTra.ReplayManager.StartRecordingFinished -= OnStartRecordingFinished;
		MitaTra.ReplayManager.StopRecordingFinished -= OnStopRecordingFinished;
		MitaTra.ReplayManager.PreviewRecordingFinished -= OnPreviewRecordingFinished;

		// Discards any recording left by this session.
		MitaTra.ReplayManager.Instance.DiscardRecording();
	}

	//----
	public override void OnClosed()
	{
		base.OnClosed();

		// Time is restored only after the close transition, so the game stays frozen until the
		// screen is gone.
		TimeScaleManager.SetTimeScale( "game_photo", 1.0f );
	}

	//----
	public override bool OnBack()
	{
		// Back always cancels and reports the event as handled.
		PhotoCancelled();
		return true;
	}

	//----
	public override void OnGesture( GUIGestureType gesture )
	{
		// Gestures are forwarded only while recording, when gameplay runs.
		if (m_stateMachine.State == State.Recording)
		{
			GUIScreen.Get<GUIScreen_Game>().OnGesture( gesture );
		}
	}

	//----
	public override void OnUpdate()
	{
		// Sounds are processed before the state step, using the flags raised by the latest camera
		// update.
		UpdateSounds();
		m_stateMachine.UpdateState();
	}

	//----
	protected override void Awake()
	{
		base.Awake();

		// Handlers are attached once for the object's lifetime, unlike the replay callbacks, which
		// are attached on each open.
		m_videoDurationIndex = defaultVideoDurationIndex;
		m_stateMachine.StateUpdated += OnStateUpdated;

		takePhotoButton.Clicked += OnTakePhotoClick;
		cancelButton.Clicked += OnCancelClicked;

		rotateButton.Clicked += OnRotateClicked;
		panButton.Clicked += OnPanClicked;
		eyeButton.Clicked += OnEyeClicked;

		takeVideoButton.Clicked += OnTakeVideoClick;
		videoDurationButton.Clicked += OnVideoDurationClick;
		videoMicButton.Clicked += OnVideoMicClick;
		stopVideoButton.Clicked += OnStopVideoClick;

		rotateButton.toggleMode = GUIButton.ToggleMode.StickyToggle;
		panButton.toggleMode = GUIButton.ToggleMode.StickyToggle;
		eyeButton.toggleMode = GUIButton.ToggleMode.StickyToggle;
	}
}
