/*
 * Simulates a tornado threat whose cone stretches when the body drops and then springs back to a
 * default height. UpdateMovement turns the body's vertical step into a change in cone height,
 * clamps it, accelerates it back toward coneHeightDefault, then scales and spins the cone;
 * Contains uses that height for its destroy box. Each frame, OnUpdate spawns whirls, caches the
 * spine nodes in world space, sizes the wind particles to the gap below and updates debris.
 * OnFixedUpdate pushes actors on the left side to the right, and OnLateUpdate scrolls the cone
 * texture and retires finished whirls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Tornado : WallThreat
{
	public static Tornado Instance;
	[Serializable]
	public class SpineNode
	{
		public Vector3 position;
		public float size;
	}

	public ParticleSystem windParticles;

	[Header("Cone")]
	public Transform cone;

	[Header("Effects")]
	public Transform coneGroundEffects;
	public SpineNode[] spineNodes;
	public Renderer coneRenderer;
	public TornadoWhirl whirlPrefab;
    float m_timeToNextWhirl;

	[Header("Destruction")]
	public float destroyDistanceTolerance = 2;
	public float destroyHeightBelowTolerance = 2;
	public float destroyHeightAboveTolerance = 2;
	/// <summary>
	/// Allocated in Awake with one slot per spine node, and refilled every frame from the cone's
	/// current transform.
	/// </summary>
	private Vector3[] m_spineWorldPositions;

	[Header("Lift")]
	public FloatRange liftAxisRadiusSpeed = new FloatRange(2, 5);
	public FloatRange liftVerticalSpeedRange = new FloatRange(5, 10);
	public float liftVerticalAlignmentFilter = 5;
	public FloatRange liftAxisAngularSpeedRange = new FloatRange(360, 720);
	public Vector3Range liftSelfAngularVelocityRange = new Vector3Range(new Vector3(30, 30, 0), new Vector3(90, 90, 30));
	public FloatRange liftLaunchAxisAngle = new FloatRange(160, 200);

	[Header("Launch")]
	public float launchConeHeightRatio = 0.5f;
	public float launchDespawnCameraOffsetZ = -2;

	[Header("Wind")]
	public float windMinHeightAboveGround = 1;
	public float windPushAcceleration = 50;

	public float coneHeightMin = 20;
	public float coneHeightDefault = 25;
	public float coneHeightMax = 40;
	public float coneHeightAcceleration = 20;
	/// <summary>
	/// Height at which the cone model has a y scale of 1; a cone height of 40 gives a scale of 1.6.
	/// </summary>
	public float coneVisualHeight = 25;
	public float rotationSpeed = -180;
	public Vector2 coneTextureSpeed = new Vector2(-1.5f, -0.5f);

	public float whirlIntervalMin = 0.25f;
	public float whirlIntervalMax = 0.5f;

	protected float m_coneHeight;
	protected float m_coneHeightSpeed;
	protected float m_windGroundHeight;

	private List<TornadoWhirl> m_whirls = new List<TornadoWhirl>();
	protected List<TornadoDebris> m_debrisList = new List<TornadoDebris>();

	public float ConeHeight { get { return m_coneHeight; } }

	//--- Methods ---
	public override Vector3 GetCameraTarget()
	{
		return cone.position;
	}

	public override bool Contains(Vector3 position)
	{
		Vector2 offset = position - this.transform.position;

		// Example with tolerances of 2 and cone height 25: an offset is inside when x is within -2
		// to 2 and y is within -2 to 27. z is ignored.
		if(offset.x > destroyDistanceTolerance || offset.x < -destroyDistanceTolerance) {
			return false;
		}

		if(offset.y < -destroyHeightBelowTolerance || offset.y > m_coneHeight + destroyHeightAboveTolerance) {
			return false;
		}

		return true;
	}

	public void GetSpineLocalPositionAndSize(float progress, out Vector3 position, out float size)
	{
		// Progress from 0 to 1 maps across the nodes. With 5 nodes, 0.6 scales to 2.4, so index 2
		// and fraction 0.4 blend nodes 2 and 3.
		float scaledProgress = progress * (spineNodes.Length - 1);
		int spineNodeIndex = Mathf.FloorToInt(scaledProgress);
		float spineNodeInterpolatedProgress = scaledProgress - spineNodeIndex;
		// Progress at or past the end returns the last node unchanged, which also keeps index + 1
		// in bounds.
		if(spineNodeIndex >= spineNodes.Length - 1)
		{
			position = spineNodes[spineNodes.Length - 1].position;
			size = spineNodes[spineNodes.Length - 1].size;
			return;
		}
		position = Vector3.Lerp(spineNodes[spineNodeIndex].position, spineNodes[spineNodeIndex + 1].position, spineNodeInterpolatedProgress);
		size = Mathf.Lerp(spineNodes[spineNodeIndex].size, spineNodes[spineNodeIndex + 1].size, spineNodeInterpolatedProgress);
	}

	public Vector3 GetSpineIntersectPosition(float y)
	{
		// A height below the first cached node, and likewise one above every node, returns the
		// last node's x and z at that height.
		if(y < m_spineWorldPositions[0].y)
		{
			Vector3 outPosition = m_spineWorldPositions[m_spineWorldPositions.Length - 1];
			outPosition.y = y;
			return outPosition;
		}
		for(int i = 1; i < m_spineWorldPositions.Length; i++)
		{
			if(y <= m_spineWorldPositions[i].y)
			{
				// Finds the first node at or above y and blends from the node before it. With node
				// heights 0, 10 and 20, a y of 15 gives 0.5 between nodes 1 and 2. Max keeps the
				// fraction from going negative.
				float interpolation = Mathf.Max(0, (y - m_spineWorldPositions[i - 1].y) / (m_spineWorldPositions[i].y - m_spineWorldPositions[i - 1].y));
				return Vector3.Lerp(m_spineWorldPositions[i - 1], m_spineWorldPositions[i], interpolation);
			}
		}

		Vector3 bottomOutPosition = m_spineWorldPositions[m_spineWorldPositions.Length - 1];
		bottomOutPosition.y = y;
		return bottomOutPosition;
	}

	// --- Overrides Pre-simulation Start ---
	protected override void UpdateMovement()
	{
		base.UpdateMovement();

		// Simulate gravity.
		Vector2 posA = this.transform.position;
		Vector2 posB = posA + (m_direction * m_currentSpeed + Physics2D.gravity * Time.deltaTime) * Time.deltaTime;
		float difY = posB.y - posA.y;

		// The cone height moves opposite to the body: a drop of 0.1 this frame lengthens the cone
		// by 0.1.
		m_coneHeight -= difY;

		// At either limit, the height is clamped and any speed that pushes further outward is
		// cleared.
		if(m_coneHeight < coneHeightMin)
		{
			m_coneHeight = coneHeightMin;
			m_coneHeightSpeed = Mathf.Max(m_coneHeightSpeed, 0);
		}
		else if(m_coneHeight > coneHeightMax)
		{
			m_coneHeight = coneHeightMax;
			m_coneHeightSpeed = Mathf.Min(m_coneHeightSpeed, 0);
		}

		// Speed builds toward the default. At height 30, with acceleration 20 and a 0.02 s frame,
		// the speed falls by 0.4 and the height by 0.008 that frame.
		if(m_coneHeight > coneHeightDefault)
		{
			m_coneHeightSpeed -= coneHeightAcceleration * Time.deltaTime;
		}
		else if(m_coneHeight < coneHeightDefault)
		{
			m_coneHeightSpeed += coneHeightAcceleration * Time.deltaTime;
		}
		else
		{
			m_coneHeightSpeed = 0;
		}

		if(m_coneHeightSpeed < 0)
		{
			m_coneHeight += m_coneHeightSpeed * Time.deltaTime;
			// Reaching or crossing the default snaps the height to it and stops the speed, so the
			// height settles there instead of swinging past it.
			if(m_coneHeight <= coneHeightDefault)
			{
				m_coneHeight = coneHeightDefault;
				m_coneHeightSpeed = 0;
			}
		}
		else if(m_coneHeightSpeed > 0)
		{
			m_coneHeight += m_coneHeightSpeed * Time.deltaTime;
			if(m_coneHeight >= coneHeightDefault)
			{
				m_coneHeight = coneHeightDefault;
				m_coneHeightSpeed = 0;
			}
		}

		cone.position = this.transform.position;
		cone.localScale = new Vector3(1, m_coneHeight / coneVisualHeight, 1);
		
		coneGroundEffects.position = this.transform.position;
		cone.localRotation *= Quaternion.Euler(0, rotationSpeed * Time.deltaTime, 0);
	}

	private void UpdateWhirls()
	{
		m_timeToNextWhirl -= Time.deltaTime;
		if(m_timeToNextWhirl <= 0)
		{
			// Whirls are parented under the cone. The timer starts at 0, so the first whirl spawns
			// on the first update.
			m_whirls.Add(TransformUtils.Instantiate<TornadoWhirl>(whirlPrefab, cone, true, true));
			m_timeToNextWhirl = UnityEngine.Random.Range(whirlIntervalMin, whirlIntervalMax);
		}
	}

	void UpdateSpineWorldPositions()
	{
		for(int i = 0; i < spineNodes.Length; i++)
		{
			m_spineWorldPositions[i] = cone.TransformPoint(spineNodes[i].position);
		}
	}

	void UpdateWind()
	{
		float gapBetweenLowestAndTornado = 0;
		float lowestHeight = 0;
		// When no dynamic height is found at the tornado's x, the gap stays 0 and the wind is
		// turned off.
		if(Singleton<PhysicsManager>.Instance.GetLowestDynamicHeight(transform.position.x, ref lowestHeight))
			gapBetweenLowestAndTornado = transform.position.y - lowestHeight;

		if(gapBetweenLowestAndTornado <= windMinHeightAboveGround)
		{
			windParticles.enableEmission = false;
		}
		else
		{
			windParticles.enableEmission = true;
			// Particles sit halfway down the gap and stretch to its full length: a gap of 6 gives
			// local y -3 and a y scale of 6.
			windParticles.transform.localPosition = new Vector3(0, -gapBetweenLowestAndTornado * 0.5f);
			windParticles.transform.localScale = new Vector3(1, gapBetweenLowestAndTornado, 1);
		} 
	}

	// --- Overrides Pre-simulation Start ---
	protected override void OnLiftDestroyable(ThreatDestroyable destroyable)
	{
		m_debrisList.Add(new TornadoDebris(destroyable, this));
	}

	protected override void OnLocationOriginChanged(Vector3 offset)
	{
		base.OnLocationOriginChanged(offset);

		this.transform.position += offset;
		// Cached world points move by the same offset, so they stay on the cone until the next
		// refresh.
		for(int i = 0; i < m_spineWorldPositions.Length; i++)
		{
			m_spineWorldPositions[i] += offset;
		}
	}

	// --- Overrides Post-simulation End ---
	protected override void Awake()
	{
		base.Awake();

		Instance = this;

		m_spineWorldPositions = new Vector3[spineNodes.Length];

		m_coneHeight = coneHeightDefault;
		m_coneHeightSpeed = 0;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Location.OriginChanged -= OnLocationOriginChanged;
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if(Time.deltaTime == 0) {
			return;
		}

		// Update whirls
		UpdateWhirls();
        // Spine points are refreshed before the debris update, so anything reading them this frame
        // sees the cone's current pose.
        UpdateSpineWorldPositions();

		UpdateWind();

		// Update debris.
		ListUtils.RemoveAllNoAlloc(m_debrisList, delegate (TornadoDebris d) {
			return !d.Update();
		});
	}

	protected override void OnFixedUpdate()
	{
		base.OnFixedUpdate();

		FixedUpdateWind();
	}

	void FixedUpdateWind()
	{
		Vector3 pos = transform.position;
		List<Actor> actors = Actor.AllActors;
		for(int i = 0; i < actors.Count; ++i)
		{
			Actor actor = actors[i];

			// Make sure the actor is in the wind's sphere of influence
			Vector2 diff = actor.transform.position - pos;
			// Upper left quadrant of tornado
			if(diff.x < 0 && diff.y < m_coneHeight)
			{
				// In FixedUpdate, Time.deltaTime is the fixed step. With acceleration 50 and a
				// 0.02 s step, each actor left of the tornado and below its cone top gains 1 unit
				// per second of rightward speed per step. There is no lower or leftward limit.
				actor.Velocity += new Vector2(windPushAcceleration * Time.deltaTime, 0);
			}
		}
	}

	protected override void OnLateUpdate()
	{
		coneRenderer.material.mainTextureOffset += coneTextureSpeed * Time.deltaTime;

		// The index advances only when a whirl stays, because RemoveAt shifts the next whirl into
		// slot i.
		for(int i = 0; i < m_whirls.Count;)
		{
			if(!m_whirls[i].UpdateAnimation(this))
			{
				Pool.Despawn(m_whirls[i]);
				m_whirls.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();

		// Draw cone.
		if(spineNodes.Length > 0 && cone)
		{
			Gizmos.color = new Color(0, 1.0f, 0, 0.05f);
			// Spine nodes are drawn in cone space. The matrix is reset afterwards so later gizmos
			// use world coordinates.
			Gizmos.matrix = cone.localToWorldMatrix;
			Gizmos.DrawSphere(spineNodes[0].position, spineNodes[0].size);

			for(int i = 1; i < spineNodes.Length; ++i)
			{
				Gizmos.DrawLine(spineNodes[i - 1].position, spineNodes[i].position);
				Gizmos.DrawSphere(spineNodes[i].position, spineNodes[i].size);
			}
			Gizmos.matrix = Matrix4x4.identity;
		}

		if(m_spineWorldPositions != null)
		{
			Gizmos.color = Color.red;
			for(int i = 1; i < m_spineWorldPositions.Length; ++i)
			{
				Gizmos.DrawLine(m_spineWorldPositions[i - 1], m_spineWorldPositions[i]);
			}
		}


		// Draw destroy area.
		Gizmos.color = Color.red;
		Rect destroyArea = new Rect(transform.position, new Vector2(destroyDistanceTolerance * 2, destroyHeightBelowTolerance * 2));
		destroyArea.yMax = transform.position.y + m_coneHeight;
		Gizmos.DrawWireCube(destroyArea.center, destroyArea.size);
	}
}
