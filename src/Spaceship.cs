/*
 * Runs a flying saucer threat that beams objects up and shrinks them into the saucer. Contains
 * tests a box around the transform, from destroyHeightBelowTolerance under it to beamHeight plus
 * destroyHeightAboveTolerance above it. Each destroyable passed to OnLiftDestroyable becomes a
 * SpaceshipDebris. OnUpdate advances each debris once per frame and drops it when its Update
 * returns false. A debris that reaches the top calls OnDebrisConsumed, which spawns the consume
 * effect under the saucer. OnUpdate also keeps the ground particles at the last ground height and
 * ping-pongs a camera offset percent that GetCameraTarget reads; a player death restarts that ease
 * from the top.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Spaceship : WallThreat
{
	public static Spaceship Instance;

	/// <summary>
	/// Beam length above the transform. It sets the top of the destroy box, and it is the offset at
	/// which a SpaceshipDebris finishes and its scale ease ends.
	/// </summary>
	public float beamHeight = 10;
	[Header("Beam")]
	public Transform beam;

	[Header("Saucer")]
	public Transform saucer;

	[Header("Destruction")]
	public FloatRange destroyDistance = new FloatRange(-1, 1);
	public float destroyHeightBelowTolerance = 2;
	public float destroyHeightAboveTolerance = 2;

	[Header("Lift")]
	public FloatRange liftVerticalSpeedRange = new FloatRange(5, 10);
	/// <summary>
	/// Lerp factor per second that pulls debris toward its target height. At 5 and 60 frames per
	/// second, each frame closes about 8 percent of the gap.
	/// </summary>
	public float liftVerticalAlignmentFilter = 5;
	public Vector3Range liftSelfAngularVelocityRange = new Vector3Range(new Vector3(30, 30, 0), new Vector3(90, 90, 30));

	[Header("Scale")]
	public FloatRange scaleTarget = new FloatRange(0.1f, 0.15f);
	public GoEaseType scaleEaseType = GoEaseType.QuadIn;

	[Header("Camera")]
	public GoEaseType cameraEaseType = GoEaseType.QuadInOut;
	public float cameraEaseDuration = 10;
	public Vector3Range cameraOffsetRange = new Vector3Range(Vector3.zero, Vector3.up * 10);

	[Header("Effects")]
	public Renderer beamRenderer;
	public GameObject consumeDebrisEffect;
	public ParticleSystem[] groundParticles;
	
	protected float m_cameraEaseStartTime;
	protected bool m_cameraEaseReversed;
	protected float m_cameraOffsetPercent;

	protected List<SpaceshipDebris> m_debrisList = new List<SpaceshipDebris>();

	//--- Properties ---
	public Vector3 GroundPosition { get { return beam.position; } }
	public Vector3 SaucerPosition { get { return saucer.position; } }
	public float BeamHeight { get { return beamHeight; } }

	//--- Methods ---
	public override Vector3 GetCameraTarget()
	{
		// Adds the offset at the current eased percent, so the camera aim drifts between the two
		// ends of cameraOffsetRange.
		return this.transform.position + cameraOffsetRange.GetValue(m_cameraOffsetPercent);
	}

	public override bool Contains(Vector3 position)
	{
		// Casting to Vector2 drops z, so only x and y count. Example with the defaults and
		// beamHeight 10: offset (0.5, 11) passes because 11 is at most 12, while (0.5, -3) fails
		// the lower bound of -2.
		Vector2 offset = position - this.transform.position;
		if(!destroyDistance.IsInRange(offset.x)) {
			return false;
		}
		if(offset.y < -destroyHeightBelowTolerance || offset.y > beamHeight + destroyHeightAboveTolerance) {
			return false;
		}
		return true;
	}

	//--- Overrides Pre-simulation Start ---
	protected override void UpdateMovement()
	{
		base.UpdateMovement();

		// Simulate gravity.
		Vector2 posA = this.transform.position;
		Vector2 posB = posA + (m_direction * m_currentSpeed + Physics2D.gravity * Time.deltaTime) * Time.deltaTime;
		float difY = posB.y - posA.y;
	}

	protected override void OnLiftDestroyable(ThreatDestroyable destroyable)
	{
		// Animate!
		m_debrisList.Add(new SpaceshipDebris(destroyable, this, OnDebrisConsumed));
	}

	protected override void OnLocationOriginChanged(Vector3 offset)
	{
		base.OnLocationOriginChanged(offset);

		// Shifts the ship by the same offset as the location origin.
		this.transform.position += offset;
	}

	public void OnDebrisConsumed(SpaceshipDebris debris)
	{
		if(consumeDebrisEffect)
		{
			TransformUtils.Instantiate(consumeDebrisEffect, saucer, true, true);
		}
	}

	//--- Overrides Post-simulation End ---
	protected override void Awake()
	{
		base.Awake();

		Instance = this;
	}

	protected virtual void OnEnable()
	{
		// Paired with the removal in OnDisable, so the handler is attached only while the ship is
		// enabled.
		Mission.PlayerKilled += OnPlayerKilled;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		Mission.PlayerKilled -= OnPlayerKilled;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Location.OriginChanged -= OnLocationOriginChanged;
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		// A zero delta skips effects, camera and debris for that frame, so lifts freeze instead of
		// stepping by zero.
		if(Time.deltaTime == 0) {
			return;
		}

		UpdateEffects();
		UpdateCamera();

		// Update debris.
		ListUtils.RemoveAllNoAlloc(m_debrisList, delegate (SpaceshipDebris d) {
			return !d.Update();
		});
	}

	protected override void OnFixedUpdate()
	{
		base.OnFixedUpdate();
	}

	protected override void OnLateUpdate()
	{

	}

	protected void UpdateEffects()
	{
		// Ground area is always within view, so sync it with the ground height at all time.
		bool onGround = IsOnGround;
		float groundHeight = LastGroundHeight;
		for(int i = 0; i < groundParticles.Length; ++i)
		{
			ParticleSystem ps = groundParticles[i];
			ps.enableEmission = onGround;
			Vector3 position = ps.transform.position;
			position.y = groundHeight;
			ps.transform.position = position;
		}
	}

	protected void UpdateCamera()
	{
		float time = Time.time;
		// Example with duration 10: a half-cycle that starts at 0 runs until time passes 10. Then
		// the direction flips and a new half-cycle starts, so the percent goes 0 to 1 and then 1
		// back to 0.
		if(time > m_cameraEaseStartTime + cameraEaseDuration)
		{
			m_cameraEaseReversed = !m_cameraEaseReversed;
			m_cameraEaseStartTime = time;
		}

		GoTweenUtils.EaseFunc easeFunc = GoTweenUtils.easeFunctionForType(cameraEaseType);
		// Normalized elapsed fraction of the half-cycle, passed through the configured ease curve.
		float percent = easeFunc((time - m_cameraEaseStartTime) / cameraEaseDuration, 0, 1, 1);

		m_cameraOffsetPercent = m_cameraEaseReversed ? 1 - percent : percent;
	}

	private void OnPlayerKilled()
	{
		// Restarts a reversed half-cycle at percent 1, so after a death the camera offset eases
		// from the full end back toward zero over cameraEaseDuration.
		m_cameraEaseStartTime = Time.time;
		m_cameraEaseReversed = true;
		m_cameraOffsetPercent = 1;
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();

		// Draw destroy area.
		Gizmos.color = Color.red;
		Rect destroyArea = new Rect();
		// Same bounds as Contains, so the red box shows the area where objects are destroyed.
		destroyArea.xMin = this.transform.position.x + destroyDistance.min;
		destroyArea.xMax = this.transform.position.x + destroyDistance.max;
		destroyArea.yMin = this.transform.position.y - destroyHeightBelowTolerance;
		destroyArea.yMax = this.transform.position.y + beamHeight + destroyHeightAboveTolerance;
		Gizmos.DrawWireCube(destroyArea.center, destroyArea.size);

		// Draw ground point
		Gizmos.color = IsOnGround ? Color.magenta : Color.cyan;
		Vector3 groundPoint = transform.position;
		groundPoint.y = LastGroundHeight;
		Gizmos.DrawWireSphere(groundPoint, 1);
	}
}


/// <summary>
/// Drives one lifted object. Each Update pulls it onto the beam line, raises it, spins it and
/// shrinks it until its offset passes beamHeight.
/// </summary>
[Serializable]
public class SpaceshipDebris
{
	//--- Fields ---
	private ThreatDestroyable m_destroyable;
	private Transform m_target;
	private Spaceship m_spaceship;

	private Action<SpaceshipDebris> m_finishedCallback;

	private Vector3 m_originalScale;
	private Vector3 m_finalScale;

	private float m_liftVerticalOffset;
	private float m_liftVerticalSpeed;
	private Vector3 m_liftSelfAngularVelocity;

	//--- Constructors ---
	public SpaceshipDebris(ThreatDestroyable destroyable, Spaceship spaceship, Action<SpaceshipDebris> finishedCallback)
	{
		m_destroyable = destroyable;
		// The lift acts on the destroyable's assigned target transform when there is one, and
		// otherwise on the destroyable's own transform.
		m_target = destroyable.target ? destroyable.target : destroyable.transform;
		m_spaceship = spaceship;
		m_finishedCallback = finishedCallback;

		// Store original values.
		m_originalScale = m_target.localScale;
		m_finalScale = m_target.localScale * spaceship.scaleTarget.GetRandomValue();

		// Calculate relative position.
		Vector2 offset = m_target.position - spaceship.transform.position;
		// The lift starts from the object's height above the ship transform. Update adds this
		// offset to the beam origin's y.
		m_liftVerticalOffset = offset.y;

		// Calculate random values.
		m_liftVerticalSpeed = spaceship.liftVerticalSpeedRange.GetRandomValue();
		m_liftSelfAngularVelocity = spaceship.liftSelfAngularVelocityRange.GetRandomValue();
	}

	public ThreatDestroyable Target
	{
		get { return m_destroyable; }
	}

	//--- Methods ---
	public bool Update()
	{
		// Sanity checks.
		if(!m_target || !m_target.gameObject.activeSelf) {
			// A missing or deactivated target ends the lift. If the transform still exists, its
			// scale is restored so the object is not left shrunk.
			if(m_target) {
				m_target.localScale = m_originalScale;
			}
			return false;
		}

		Vector3 beamOrigin = m_spaceship.GroundPosition;
		Vector3 position = m_target.position;

		// Compute vertical offset.
		m_liftVerticalOffset += m_liftVerticalSpeed * Time.deltaTime;

		// Update position.
		position.y = Mathf.Lerp(position.y, beamOrigin.y + m_liftVerticalOffset, m_spaceship.liftVerticalAlignmentFilter * Time.deltaTime);
		// x and z snap straight to the beam while y is smoothed, so the object joins the column at
		// once but rises gradually.
		position.x = beamOrigin.x;
		position.z = beamOrigin.z;
		m_target.position = position;

		// Update rotation
		m_target.rotation *= Quaternion.Euler(m_liftSelfAngularVelocity * Time.deltaTime);

		// Update scale
		GoTweenUtils.EaseFunc easeFunc = GoTweenUtils.easeFunctionForType(m_spaceship.scaleEaseType);
		// Lift progress drives the shrink. With beamHeight 10, an offset of 5 feeds 0.5 into the
		// ease.
		float scalePercent = easeFunc((m_liftVerticalOffset / m_spaceship.BeamHeight), 0, 1, 1);
		m_target.localScale = Vector3.Lerp(m_originalScale, m_finalScale, scalePercent);

		// Check for end of lift.
		if(m_liftVerticalOffset > m_spaceship.BeamHeight)
		{
			if(m_finishedCallback != null) {
				m_finishedCallback(this);
			}
			// Scale is restored before Despawn, so a pooled or reactivated object comes back at
			// its normal size.
			m_target.localScale = m_originalScale;
			m_destroyable.Despawn();
			return false;
		}

		return true;
	}
}
