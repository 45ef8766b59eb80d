using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A threat that rolls along the ground after the player, speeding up as it goes, never falling
/// more than maxDistanceBehindPlayer behind and never passing it, so a player that flies over it is
/// caught when it comes down. Every free destroyable that comes inside it is caught and handed to
/// OnLiftDestroyable; a caught player is killed.
/// </summary>
public abstract class WallThreat : Threat
{
	[Header("Movement")]
	public float startSpeed = 15f;
	public float acceleration = 1f;
	public float maxSpeed = 80f;
	public float maxDistanceBehindPlayer = 250f;

	[Header("Catching")]
	public bool disableDestroyablePhysics = true;

	protected Vector2 m_direction = Vector2.right;
	protected float m_currentSpeed;

	private bool m_isOnGround;
	private float m_lastGroundHeight;
	private float m_fallSpeed;

	//--- Properties ---
	public bool IsOnGround
	{
		get { return m_isOnGround; }
	}

	public float LastGroundHeight
	{
		get { return m_lastGroundHeight; }
	}

	//--- Methods ---
	/// <summary>
	/// Moves along the ground at the current speed; with no ground below it falls.
	/// </summary>
	protected virtual void UpdateMovement()
	{
		float deltaTime = Time.deltaTime;
		m_currentSpeed = Mathf.Min(maxSpeed, m_currentSpeed + acceleration * deltaTime);

		Vector3 position = transform.position;
		position.x += m_direction.x * m_currentSpeed * deltaTime;
		if (Player.Instance && !Player.Instance.IsDead)
		{
			float playerX = Player.Instance.transform.position.x;
			position.x = Mathf.Clamp(position.x, playerX - maxDistanceBehindPlayer, playerX);
		}

		float groundHeight = position.y;
		Vector2 groundNormal = Vector2.up;
		m_isOnGround = Singleton<PhysicsManager>.Instance.GetGroundHeightAndNormal(position.x, ref groundHeight, ref groundNormal);
		if (m_isOnGround)
		{
			position.y = groundHeight;
			m_lastGroundHeight = groundHeight;
			m_fallSpeed = 0f;
			m_direction = GeometryUtils.RotateRight(groundNormal);
		}
		else
		{
			m_fallSpeed -= Physics2D.gravity.y * deltaTime;
			position.y -= m_fallSpeed * deltaTime;
			m_direction = Vector2.right;
		}

		transform.position = position;
	}

	protected virtual void OnLiftDestroyable(ThreatDestroyable destroyable)
	{
	}

	/// <summary>
	/// The subclasses move themselves; the base keeps its ground height in step.
	/// </summary>
	protected virtual void OnLocationOriginChanged(Vector3 offset)
	{
		m_lastGroundHeight += offset.y;
	}

	protected virtual void OnUpdate()
	{
		List<ThreatDestroyable> freeInstances = ThreatDestroyable.FreeInstances;
		for (int i = freeInstances.Count - 1; i >= 0; i--)
		{
			if (i >= freeInstances.Count)
			{
				continue;
			}

			ThreatDestroyable destroyable = freeInstances[i];
			if (!Contains(destroyable.TargetPos))
			{
				continue;
			}

			destroyable.ContainByThreat(disableDestroyablePhysics);
			OnLiftDestroyable(destroyable);

			Player player = destroyable.GetComponent<Player>();
			if (player)
			{
				player.Kill();
			}
		}
	}

	protected virtual void OnFixedUpdate()
	{
	}

	protected virtual void OnLateUpdate()
	{
	}

	//--- MonoBehaviour ---
	protected override void Awake()
	{
		base.Awake();

		m_currentSpeed = startSpeed;
		m_lastGroundHeight = transform.position.y;
		Location.OriginChanged += OnLocationOriginChanged;
	}

	protected virtual void OnDisable()
	{
	}

	private void Update()
	{
		UpdateMovement();
		OnUpdate();
	}

	private void FixedUpdate()
	{
		OnFixedUpdate();
	}

	private void LateUpdate()
	{
		OnLateUpdate();
	}

	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, transform.position + (Vector3)m_direction * 5f);
	}
}
