using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something that moves through the world on a Rigidbody2D (by its velocity, under gravity) and
/// stands on the ground: each physics step a ray down from above its feet finds the surface; moving
/// into it, the actor is put on it and loses the speed into it, unless the surface's collision
/// handler lets it pass.
/// </summary>
public class Actor : MonoBehaviour
{
	[Serializable]
	public class ContactInfo
	{
		public Vector2 normal;
		/// <summary>
		/// Speed into the surface along its normal.
		/// </summary>
		public float normalSpeed;
		public Vector2 relativeVelocity;
		public Vector3 position;
	}

	[Serializable]
	public class BasePhysics
	{
		public bool collideWithRails = true;
		/// <summary>
		/// The ground ray starts this far above the feet, so a surface the actor sank into is found.
		/// </summary>
		public float groundProbeHeight = 1f;
		/// <summary>
		/// While on the ground, a surface this far below still holds the actor.
		/// </summary>
		public float groundSnapDistance = 0.1f;
	}

	private static List<Actor> s_allActors = new List<Actor>();

	public BasePhysics basePhysics = new BasePhysics();
	public ModelRenderer model;

	private Rigidbody2D m_rigidbody;
	private RaycastHit2D[] m_groundHits = new RaycastHit2D[4];
	private ContactInfo m_contactInfo = new ContactInfo();
	private bool m_isOnGround;
	private Vector2 m_groundNormal = Vector2.up;

	/// <summary>
	/// The enabled actors.
	/// </summary>
	public static List<Actor> AllActors
	{
		get { return s_allActors; }
	}

	public Vector2 Velocity
	{
		get { return m_rigidbody.velocity; }
		set { m_rigidbody.velocity = value; }
	}

	public bool IsOnGround
	{
		get { return m_isOnGround; }
	}

	public Vector2 GroundNormal
	{
		get { return m_groundNormal; }
	}

	//--- Methods ---
	private void UpdateGroundContact()
	{
		Vector3 position = transform.position;
		Vector2 velocity = Velocity;
		// Raised by the last step's fall too, so a fall that carried the feet through a surface finds it.
		float probeHeight = basePhysics.groundProbeHeight + Mathf.Max(0f, -velocity.y) * Time.deltaTime;
		float snapDistance = m_isOnGround ? basePhysics.groundSnapDistance : 0f;

		Vector2 origin = new Vector2(position.x, position.y + probeHeight);
		int hitCount = Physics2D.RaycastNonAlloc(origin, -Vector2.up, m_groundHits, probeHeight + snapDistance, Singleton<PhysicsManager>.Instance.groundLayerMask);

		m_isOnGround = false;
		for (int i = 0; i < hitCount; i++)
		{
			RaycastHit2D hit = m_groundHits[i];
			// The actor's own colliders are not ground.
			if (hit.rigidbody == m_rigidbody)
			{
				continue;
			}

			float normalSpeed = -Vector2.Dot(velocity, hit.normal);
			// Moving away from the surface, e.g. jumping off it.
			if (normalSpeed < 0f)
			{
				continue;
			}

			m_contactInfo.normal = hit.normal;
			m_contactInfo.normalSpeed = normalSpeed;
			m_contactInfo.relativeVelocity = velocity;
			m_contactInfo.position = hit.point;

			CollisionHandler handler = hit.collider.GetComponent<CollisionHandler>();
			if (handler && !handler.CollisionTest(this, m_contactInfo))
			{
				handler.CollisionIgnore(this, m_contactInfo);
				continue;
			}

			position.x = hit.point.x;
			position.y = hit.point.y;
			transform.position = position;
			Velocity = velocity + hit.normal * normalSpeed;

			m_isOnGround = true;
			m_groundNormal = hit.normal;
			return;
		}
	}

	//--- MonoBehaviour ---
	protected virtual void Awake()
	{
		m_rigidbody = GetComponent<Rigidbody2D>();
	}

	protected virtual void OnEnable()
	{
		s_allActors.Add(this);
	}

	protected virtual void OnDisable()
	{
		s_allActors.Remove(this);
		m_isOnGround = false;
	}

	protected virtual void FixedUpdate()
	{
		UpdateGroundContact();
	}
}
