/*
 * Drives the in-game camera and turns player input into lift and tricks while the game screen is
 * open. Each UpdateCameraTarget call first simulates the player's path ahead to estimate height
 * above the floor. It then builds a raw target from the player, a starting mount, the threat or
 * the mission start, blending the threat, intro and ground/air settings. Finally it smooths
 * offset, centre and zoom into m_filteredCameraTarget. The snap flag, set initially, on opening
 * and by SnapNextCameraUpdate, makes the next update copy values directly instead of filtering,
 * and UpdateFilteredCameraTarget clears it at its end. A non-null override target replaces the
 * filtered one but has its position moved to the player's look-at point on every update.
 */
using UnityEngine;

public class GUIScreen_Game : GUIScreen
{
	[System.Serializable]
	private struct LookAheadCheck
	{
		public Vector2 startPos;

		public Vector2 velocity;

		public float stepDistance;

		public RaycastHit2D[] raycastHits;

		public int raycastHitCount;
	}

	public GoEaseType cameraEaseType = GoEaseType.SineInOut;

	public float cameraEaseDuration = 0.5f;

	/// <summary>
	/// Each filter rate is multiplied by the frame delta and used as a Lerp fraction, so 4 at 60
	/// fps closes about 6.7% of the remaining gap per frame; Lerp clamps the fraction at 1, so a
	/// delta of 0.25 s or more snaps fully.
	/// </summary>
	public float positionYFilter = 4f;

	public float offsetFilter = 4f;

	public float centreFilter = 4f;

	public float zoomFilter = 4f;

	public float playerChangeOffsetFilter = 4f;

	/// <summary>
	/// Screen aspects from 4:3 to 16:9 are normalised in this range and mapped into zoomRatioRange
	/// to scale the target offset's z.
	/// </summary>
	public FloatRange aspectRatioRange = new FloatRange(1.33333337f, 1.77777779f);

	public FloatRange zoomRatioRange = new FloatRange(1f, 0.85f);

	public Transform multiplayerCommentatorPosition;

	public Vector2 eventCameraCentreOffset;

	public Vector2 multiplayerChallengeCameraCentreOffset;

	public Vector2 multiplayerScoresOnlyCameraCentreOffset;

	private CameraSettings m_cameraSettings;

	private LookAheadCheck[] m_lookAheadChecks;

	private Vector2 m_heightRayStartPos;

	/// <summary>
	/// Only the first hit is read, so one slot is enough.
	/// </summary>
	private RaycastHit2D[] m_heightRaycastHits = new RaycastHit2D[1];

	private int m_heightRaycastHitCount;

	private float m_filteredHeightAboveFloor;

	public float m_filteredThreatDistance;

	/// <summary>
	/// Starts at minus the player-change offset and decays to zero, so the camera glides rather
	/// than jumping when the followed position shifts.
	/// </summary>
	private Vector3 m_playerChangeOffset;

	private bool m_snapNextCameraUpdate = true;

	private CameraTarget m_cameraTarget = new CameraTarget();

	private CameraTarget m_filteredCameraTarget = new CameraTarget();

	private CameraTargetSettings m_groundTargetSettings = new CameraTargetSettings();

	private CameraTargetSettings m_airTargetSettings = new CameraTargetSettings();

	private CameraTarget m_overrideCameraTarget;

    public override Transform CurrentCommentatorPosition
    {
        get
        {
            return Mission.Instance.IsMultiplayer ? multiplayerCommentatorPosition : base.CurrentCommentatorPosition;
        }
    }
	public override bool AutoSelectButtons => false;

	/// <summary>
	/// Settings are re-read from the current location on every call, before UpdateHeightAboveFloor
	/// and the filtering read them. For the first cameraEaseDuration seconds the result eases from
	/// initialTarget, and after that it copies the target directly. Returns true on every path.
	/// </summary>
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		m_cameraSettings = Location.Instance.environmentSettings.cameraSettings;
		UpdateHeightAboveFloor();
		UpdateFilteredCameraTarget(deltaTime);
		if (m_overrideCameraTarget != null)
		{
			m_overrideCameraTarget.pos = Player.Instance.LookAtPos;
		}
		CameraTarget cameraTarget = ((m_overrideCameraTarget != null) ? m_overrideCameraTarget : m_filteredCameraTarget);
		if (elapsedTime < cameraEaseDuration)
		{
			// Copying initialTarget first means each frame's ease is computed from the same start
			// and is not compounded onto last frame's result.
			currentTarget.Copy(initialTarget);
			currentTarget.EaseTo(cameraTarget, cameraEaseType, elapsedTime, cameraEaseDuration);
		}
		else
		{
			currentTarget.Copy(cameraTarget);
		}
		return true;
	}

	public void SnapNextCameraUpdate()
	{
		m_snapNextCameraUpdate = true;
	}

	public void SetOverrideCameraTarget(CameraTarget overrideCameraTarget)
	{
		m_overrideCameraTarget = overrideCameraTarget;
	}

	public void AddPlayerChangeOffset(Vector3 offset)
	{
		// Subtracting cancels the player's jump by offset; the filter then decays this back to
		// zero.
		m_playerChangeOffset -= offset;
	}

	/// <summary>
	/// Picks the raw target source in priority order: the player, then the starting mount NPC, then
	/// the threat, then the mission start position.
	/// </summary>
	private void UpdateFilteredCameraTarget(float deltaTime)
	{
		if (Player.Instance)
		{
			Vector3 lookAtPos = Player.Instance.LookAtPos;
			if (m_snapNextCameraUpdate)
			{
				m_playerChangeOffset = Vector3.zero;
				m_cameraTarget.pos = lookAtPos;
			}
			else
			{
				// X follows the look-at point exactly while y is smoothed, so vertical bobbing is
				// damped but horizontal motion is not.
				m_playerChangeOffset = Vector3.Lerp(m_playerChangeOffset, Vector3.zero, playerChangeOffsetFilter * deltaTime);
				lookAtPos += m_playerChangeOffset;
				m_cameraTarget.pos.x = lookAtPos.x;
				m_cameraTarget.pos.y = Mathf.Lerp(m_cameraTarget.pos.y, lookAtPos.y, positionYFilter * Time.deltaTime);
			}
			// With no threat present the distance counts as far, so the far settings apply in
			// full.
			float threatDistance = m_cameraSettings.threatFarDistance;
			if (Threat.Instance)
			{
				// Clamped at zero so a threat ahead of the player counts as touching.
				threatDistance = Mathf.Max(0f, Player.Instance.transform.position.x - Threat.Instance.transform.position.x);
			}
			if (m_snapNextCameraUpdate)
			{
				m_filteredThreatDistance = threatDistance;
			}
			else
			{
				m_filteredThreatDistance = Mathf.Lerp(m_filteredThreatDistance, threatDistance, m_cameraSettings.threatDistanceFilter * deltaTime);
			}
			// Maps the smoothed distance to 0 at threatCloseDistance and 1 at threatFarDistance;
			// e.g. close 10, far 30, distance 20 gives 0.5.
			float normalisedValue = Mathf.Clamp01((m_filteredThreatDistance - m_cameraSettings.threatCloseDistance) / (m_cameraSettings.threatFarDistance - m_cameraSettings.threatCloseDistance));
			m_groundTargetSettings.Copy(m_cameraSettings.groundThreatClose);
			m_groundTargetSettings.LerpTo(m_cameraSettings.groundThreatFar, normalisedValue);
			m_airTargetSettings.Copy(m_cameraSettings.airThreatClose);
			m_airTargetSettings.LerpTo(m_cameraSettings.airThreatFar, normalisedValue);
			float currentDistance = Mission.Instance.CurrentDistance;
			// The intro weight is 1 minus the distance normalised in introDistanceTransition, so
			// the intro settings dominate near the start of that range and fade out toward its
			// max.
			if (currentDistance < m_cameraSettings.introDistanceTransition.max)
			{
				float normalisedIntroValue = 1f - m_cameraSettings.introDistanceTransition.GetNormalisedValue(currentDistance);
				m_groundTargetSettings.LerpTo(m_cameraSettings.groundIntro, normalisedIntroValue);
				m_airTargetSettings.LerpTo(m_cameraSettings.airIntro, normalisedIntroValue);
			}
			// 0 at terrainHeightMin or below keeps the ground settings and 1 at terrainHeightMax
			// or above gives the air settings; e.g. min 2, max 10, height 6 gives 0.5.
			float normalisedHeightValue = Mathf.Clamp01((m_filteredHeightAboveFloor - m_cameraSettings.terrainHeightMin) / (m_cameraSettings.terrainHeightMax - m_cameraSettings.terrainHeightMin));
			m_groundTargetSettings.LerpTo(m_airTargetSettings, normalisedHeightValue);
			// Only the first showing piece, in the order event, challenge, points, adds its centre
			// offset.
			if (GUIPiece.Get<GUIPiece_GameEvent>().IsShowing)
			{
				m_groundTargetSettings.centre += eventCameraCentreOffset;
			}
			else if (GUIPiece.Get<GUIPiece_GameNetChallenge>().IsShowing)
			{
				m_groundTargetSettings.centre += multiplayerChallengeCameraCentreOffset;
			}
			else if (GUIPiece.Get<GUIPiece_GameNetPoints>().IsShowing)
			{
				m_groundTargetSettings.centre += multiplayerScoresOnlyCameraCentreOffset;
			}
			m_cameraTarget.ApplySettings(m_groundTargetSettings);
		}
		else if (Mission.Instance.CurrentStartingMountNPC)
		{
			m_cameraTarget.pos = Mission.Instance.CurrentStartingMountNPC.transform.position;
			// The y is passed by ref to receive the ground height at the mount's x, then raised by
			// the spawn height offset.
			Singleton<PhysicsManager>.Instance.GetGroundHeight(m_cameraTarget.pos.x, ref m_cameraTarget.pos.y);
			m_cameraTarget.pos.y += Location.Instance.spawnSettings.playerSpawnHeightOffset;
			m_groundTargetSettings.Copy(m_cameraSettings.groundThreatClose);
			m_cameraTarget.ApplySettings(m_groundTargetSettings);
		}
		else if (Threat.Instance)
		{
			m_cameraTarget.pos = Threat.Instance.transform.position;
			Singleton<PhysicsManager>.Instance.GetGroundHeight(m_cameraTarget.pos.x, ref m_cameraTarget.pos.y);
			m_cameraTarget.ApplySettings(m_cameraSettings.threat);
		}
		else
		{
			m_cameraTarget.pos = Mission.Instance.StartPos;
			m_groundTargetSettings.Copy(m_cameraSettings.loading);
			m_cameraTarget.ApplySettings(m_groundTargetSettings);
		}
		// With the default ranges a 4:3 screen keeps the full offset.z and a 16:9 screen uses 0.85
		// of it.
		m_cameraTarget.offset.z *= zoomRatioRange.GetValue(aspectRatioRange.GetNormalisedValue(MainCamera.Instance.GetComponent<Camera>().aspect));
		// Z is forced to zero so the target stays on the 2D play plane.
		m_cameraTarget.pos.z = 0f;
		if (m_snapNextCameraUpdate)
		{
			m_filteredCameraTarget.Copy(m_cameraTarget);
			m_snapNextCameraUpdate = false;
		}
		else
		{
			// Position is not filtered again here because its y was already smoothed above.
			m_filteredCameraTarget.pos = m_cameraTarget.pos;
			m_filteredCameraTarget.offset = Vector3.Lerp(m_filteredCameraTarget.offset, m_cameraTarget.offset, offsetFilter * deltaTime);
			m_filteredCameraTarget.centre = Vector2.Lerp(m_filteredCameraTarget.centre, m_cameraTarget.centre, centreFilter * deltaTime);
			m_filteredCameraTarget.zoom = Mathf.Lerp(m_filteredCameraTarget.zoom, m_cameraTarget.zoom, zoomFilter * deltaTime);
		}
	}

	public void UpdatePlayerInput()
	{
		if (Player.Instance)
		{
			UpdateJumpInput();
			UpdateTrickInput();
			UpdatePhotoInput();
		}
	}

	private void UpdateJumpInput()
	{
		// Lift is binary: a fall-through press, joystick button 0 or the Jump button gives 1,
		// otherwise 0.
		float liftInput = ((GUIScreenManager.FallThroughPressCount > 0) ? 1f : 0f);
		if (Input.GetKey("joystick button 0"))
		{
			liftInput = 1f;
		}
		if (Input.GetButton("Jump"))
		{
			liftInput = 1f;
		}
		// Reversed controls negate the lift to -1.
		if (Player.ReverseControls)
		{
			Player.Instance.LiftInput = 0f - liftInput;
		}
		else
		{
			Player.Instance.LiftInput = liftInput;
		}
	}

	private void UpdateTrickInput()
	{
		// The else-if chain starts at most one trick per frame, checking left, right, up, then
		// down.
		if (Input.GetButtonDown("Trick Left"))
		{
			Player.Instance.StartTrick(Player.TrickDirection.Left);
		}
		else if (Input.GetButtonDown("Trick Right"))
		{
			Player.Instance.StartTrick(Player.TrickDirection.Right);
		}
		else if (Input.GetButtonDown("Trick Up"))
		{
			Player.Instance.StartTrick(Player.TrickDirection.Up);
		}
		else if (Input.GetButtonDown("Trick Down"))
		{
			Player.Instance.StartTrick(Player.TrickDirection.Down);
		}
	}

	private void UpdatePhotoInput()
	{
		if (Mission.Instance.AllowPhotos && Input.GetButtonDown("Photo"))
		{
			TrickShotManager.Instance.TakePauseTrickShot();
		}
	}

	/// <summary>
	/// Steps the player's velocity under gravity for lookAheadTime in lookAheadSamples steps,
	/// casting one ray per step. A hit moves the probe off the surface and turns it along the slope
	/// at the same speed. A final downward ray from the end point measures the height; e.g.
	/// lookAheadTime 1 with 10 samples gives 0.1 s steps.
	/// </summary>
	private void UpdateHeightAboveFloor()
	{
		// Without a player the camera position is used and the path simulation is skipped, so the
		// height is measured straight below it.
		Vector3 lookAtPos = ((!Player.Instance) ? MainCamera.Instance.transform.position : Player.Instance.LookAtPos);
		lookAtPos.z = 0f;
		// The sample array is sized from lookAheadSamples, and sized again when the current
		// location's setting differs.
		if (m_lookAheadChecks == null || m_lookAheadChecks.Length != m_cameraSettings.lookAheadSamples)
		{
			m_lookAheadChecks = new LookAheadCheck[m_cameraSettings.lookAheadSamples];
			for (int i = 0; i < m_lookAheadChecks.Length; i++)
			{
				m_lookAheadChecks[i].raycastHits = new RaycastHit2D[1];
			}
		}
		Vector2 probePos = lookAtPos;
		if (Player.Instance)
		{
			Vector2 probeVelocity = Player.Instance.Actor.Velocity;
			float stepTime = m_cameraSettings.lookAheadTime / m_cameraSettings.lookAheadSamples;
			for (int j = 0; j < m_cameraSettings.lookAheadSamples; j++)
			{
				// Gravity is added before casting, so each step's ray uses the end-of-step
				// velocity.
				probeVelocity += Physics2D.gravity * stepTime;
				m_lookAheadChecks[j].startPos = probePos;
				m_lookAheadChecks[j].velocity = probeVelocity;
				m_lookAheadChecks[j].stepDistance = probeVelocity.magnitude * stepTime;
				m_lookAheadChecks[j].raycastHitCount = Physics2D.RaycastNonAlloc(probePos, probeVelocity.normalized, m_lookAheadChecks[j].raycastHits, m_lookAheadChecks[j].stepDistance, m_cameraSettings.terrainHeightLayerMask);
				if (m_lookAheadChecks[j].raycastHitCount == 0)
				{
					probePos += stepTime * probeVelocity;
					continue;
				}
				RaycastHit2D hit = m_lookAheadChecks[j].raycastHits[0];
				probePos = hit.point + hit.normal * m_cameraSettings.lookAheadCollisionRadius;
				// The normal rotated to a tangent is flipped when it points left, so the probe
				// always continues rightward along the slope.
				Vector2 slopeDirection = GeometryUtils.RotateRight(hit.normal);
				if (Vector2.Dot(slopeDirection, Vector2.right) < 0f)
				{
					slopeDirection = -slopeDirection;
				}
				probeVelocity = slopeDirection * probeVelocity.magnitude;
			}
		}
		m_heightRayStartPos = probePos;
		float heightAboveFloor = 0f;
		m_heightRaycastHitCount = Physics2D.RaycastNonAlloc(probePos, -Vector2.up, m_heightRaycastHits, float.PositiveInfinity, m_cameraSettings.terrainHeightLayerMask);
		if (m_heightRaycastHitCount > 0)
		{
			// Height is taken from a y between the current look-at y and the probe's y, weighted
			// by lookAheadHeightStartRatio, minus the floor y and clamped at 0; e.g. 10 and 6 at
			// ratio 0.5 give 8, and a floor at 2 gives 6.
			heightAboveFloor = Mathf.Max(0f, Mathf.Lerp(lookAtPos.y, m_heightRayStartPos.y, m_cameraSettings.lookAheadHeightStartRatio) - m_heightRaycastHits[0].point.y);
		}
		// This smoothing ignores the snap flag, so the height eases in even after a snap.
		m_filteredHeightAboveFloor = Mathf.Lerp(m_filteredHeightAboveFloor, heightAboveFloor, m_cameraSettings.heightAboveFloorFilter * Time.deltaTime);
	}

	public override void OnOpening()
	{
		base.OnOpening();
		// Snapping on open stops the camera drifting in from stale filter state.
		m_snapNextCameraUpdate = true;
		SoundManager.Instance.PlayMusic(music, false);
	}

	public override void OnOpened()
	{
		base.OnOpened();
	}

	public override void OnClosing()
	{
		base.OnClosing();
	}

	public override bool OnBack()
	{
		// Back pauses the mission and reports the press as handled.
		Mission.Instance.Pause();
		return true;
	}

	/// <summary>
	/// Swipes map to the same four trick directions as the trick buttons.
	/// </summary>
	public override void OnGesture(GUIGestureType gesture)
	{
		if (Player.Instance)
		{
			switch (gesture)
			{
			case GUIGestureType.SwipeLeft:
				Player.Instance.StartTrick(Player.TrickDirection.Left);
				break;
			case GUIGestureType.SwipeRight:
				Player.Instance.StartTrick(Player.TrickDirection.Right);
				break;
			case GUIGestureType.SwipeUp:
				Player.Instance.StartTrick(Player.TrickDirection.Up);
				break;
			case GUIGestureType.SwipeDown:
				Player.Instance.StartTrick(Player.TrickDirection.Down);
				break;
			}
		}
	}

	public override void OnUpdate()
	{
		UpdatePlayerInput();
	}

	/// <summary>
	/// Unity calls this when the application is paused or resumed; only the pause case acts.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (pause && Mission.Instance)
		{
			Mission.Instance.Pause();
		}
	}

	protected override void OnLocationOriginChanged(Vector3 offset)
	{
		base.OnLocationOriginChanged(offset);
		// Shifting both the raw and filtered positions keeps the filters from seeing the origin
		// move as motion.
		m_cameraTarget.pos += offset;
		m_filteredCameraTarget.pos += offset;
	}

	/// <summary>
	/// Draws the last probe: red lines end at hits, yellow lines show unobstructed steps, and a
	/// magenta 1000-unit line marks a missed downward ray.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (!Singleton<PhysicsManager>.Instance || !Player.Instance)
		{
			return;
		}
		for (int i = 0; i < m_cameraSettings.lookAheadSamples; i++)
		{
			if (m_lookAheadChecks[i].raycastHitCount > 0)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawLine(m_lookAheadChecks[i].startPos, m_lookAheadChecks[i].raycastHits[0].point);
			}
			else
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(m_lookAheadChecks[i].startPos, m_lookAheadChecks[i].startPos + m_lookAheadChecks[i].velocity.normalized * m_lookAheadChecks[i].stepDistance);
			}
		}
		if (m_heightRaycastHitCount > 0)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(m_heightRayStartPos, m_heightRaycastHits[0].point);
		}
		else
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(m_heightRayStartPos, m_heightRayStartPos + new Vector2(0f, -1000f));
		}
	}
}
