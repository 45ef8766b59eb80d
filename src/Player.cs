using System;
using UnityEngine;

/// <summary>
/// The rider. It slides down the ground on its Actor, never slower than minSpeed along it; held lift
/// input jumps off the ground and slows the fall in the air; tricks are done in the air and count
/// for the stunt combo when finished, while landing in the middle of one ends the combo. It picks up
/// the coins it touches, and dies when a threat catches it.
/// </summary>
public class Player : MonoBehaviour
{
	public enum TrickDirection
	{
		Left,
		Right,
		Up,
		Down
	}

	/// <summary>
	/// The stunt a trick makes: its name (a term) and its points.
	/// </summary>
	[Serializable]
	public class Trick
	{
		public string name;
		public int points;
	}

	[Serializable]
	public class PhotoCameraSettings
	{
		public float photoZoomOffset;
		/// <summary>
		/// How far the rider reaches from its look-at point, for framing photos.
		/// </summary>
		public float visualRadius = 1f;
	}

	/// <summary>
	/// The local player; set by PlayerManager.
	/// </summary>
	public static Player Instance;
	public static bool ReverseControls;

	[Header("Movement")]
	public float minSpeed = 20f;
	public float maxSpeed = 60f;
	public float groundAcceleration = 50f;
	public float jumpSpeed = 12f;
	public float liftAcceleration = 4f;

	[Header("Tricks")]
	public float trickDuration = 0.6f;
	/// <summary>
	/// The trick of each direction, in TrickDirection order.
	/// </summary>
	public Trick[] tricks;

	[Header("Pickups")]
	public float pickupRadius = 1f;

	[Header("Death")]
	public Player_Dead deadPrefab;

	[Header("Camera")]
	public Vector3 lookAtOffset = new Vector3(0f, 1f, 0f);
	public PhotoCameraSettings cameraSettings = new PhotoCameraSettings();

	private Actor m_actor;
	private bool m_wasOnGround;
	private float m_lastLiftInput;
	private bool m_isPerformingTrick;
	private TrickDirection m_trickDirection;
	private float m_trickTime;

	//--- Properties ---
	public Actor Actor
	{
		get { return m_actor; }
	}

	/// <summary>
	/// 1 while the lift is held, 0 when not; negative pushes down.
	/// </summary>
	public float LiftInput
	{
		get;
		set;
	}

	/// <summary>
	/// The flame power-up on the player, if any: one on the prefab, or set by the power-up.
	/// </summary>
	public FlamePowerup FlamePowerup
	{
		get;
		set;
	}

	public bool IsPerformingTrick
	{
		get { return m_isPerformingTrick; }
	}

	public bool IsDead
	{
		get;
		protected set;
	}

	public Vector3 LookAtPos
	{
		get { return transform.position + lookAtOffset; }
	}

	private Transform ModelTransform
	{
		get { return (m_actor && m_actor.model) ? m_actor.model.transform : transform; }
	}

	//--- Methods ---
	/// <summary>
	/// Starts a trick when in the air and not already doing one.
	/// </summary>
	public void StartTrick(TrickDirection direction)
	{
		if (IsDead || m_isPerformingTrick || m_actor.IsOnGround)
		{
			return;
		}

		m_isPerformingTrick = true;
		m_trickDirection = direction;
		m_trickTime = 0f;
	}

	/// <summary>
	/// A hard landing passes through a passable surface: coming down on it while facing away from
	/// it, e.g. upside down in the middle of a flip.
	/// </summary>
	public bool ShouldPass(PassableCollisionHandler handler, Actor.ContactInfo contactInfo)
	{
		return handler.passOnHardLanding && Vector2.Dot(ModelTransform.up, contactInfo.normal) < 0f;
	}

	/// <summary>
	/// Caught by a threat: the combo ends, the dead rider takes over when there is one, and the
	/// mission is told.
	/// </summary>
	public void Kill()
	{
		if (IsDead)
		{
			return;
		}

		IsDead = true;
		LiftInput = 0f;
		EndTrick();
		Singleton<StuntManager>.Instance.BreakCombo();

		if (deadPrefab)
		{
			PlayerManager.ReplacePlayer(this, deadPrefab);
		}
		if (Mission.Instance)
		{
			Mission.Instance.HandlePlayerKilled();
		}
	}

	private void EndTrick()
	{
		m_isPerformingTrick = false;
		ModelTransform.localRotation = Quaternion.identity;
	}

	private void UpdateTrick()
	{
		if (!m_isPerformingTrick)
		{
			return;
		}

		m_trickTime += Time.deltaTime;
		if (m_trickTime >= trickDuration)
		{
			EndTrick();
			Trick trick = tricks[(int)m_trickDirection];
			Singleton<StuntManager>.Instance.AddTrick(trick.name, trick.points);
			return;
		}

		// One full turn over the trick: flips for left and right, a spin for up, a roll for down.
		float angle = 360f * m_trickTime / trickDuration;
		switch (m_trickDirection)
		{
		case TrickDirection.Left:
			ModelTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
			break;
		case TrickDirection.Right:
			ModelTransform.localRotation = Quaternion.Euler(0f, 0f, -angle);
			break;
		case TrickDirection.Up:
			ModelTransform.localRotation = Quaternion.Euler(0f, angle, 0f);
			break;
		case TrickDirection.Down:
			ModelTransform.localRotation = Quaternion.Euler(angle, 0f, 0f);
			break;
		}
	}

	private void OnLanded()
	{
		// Landing in the middle of a trick is a crash.
		if (m_isPerformingTrick)
		{
			EndTrick();
			Singleton<StuntManager>.Instance.BreakCombo();
		}
	}

	private void CollectCoins()
	{
		Vector3 centre = LookAtPos;
		for (int i = Coin.ActiveCoins.Count - 1; i >= 0; i--)
		{
			Coin coin = Coin.ActiveCoins[i];
			float reach = pickupRadius + coin.radius;
			if ((coin.transform.position - centre).sqrMagnitude <= reach * reach)
			{
				coin.Collect();
			}
		}
	}

	private void CollectPowerups()
	{
		Vector3 centre = LookAtPos;
		for (int i = PowerupPickup.ActivePickups.Count - 1; i >= 0; i--)
		{
			PowerupPickup pickup = PowerupPickup.ActivePickups[i];
			float reach = pickupRadius + pickup.radius;
			if ((pickup.transform.position - centre).sqrMagnitude <= reach * reach)
			{
				pickup.PickUp();
			}
		}
	}

	private void UpdateMovement(float deltaTime)
	{
		bool isOnGround = m_actor.IsOnGround;
		Vector2 velocity = m_actor.Velocity;

		if (isOnGround)
		{
			if (!m_wasOnGround)
			{
				OnLanded();
			}

			Vector2 normal = m_actor.GroundNormal;
			Vector2 along = GeometryUtils.RotateRight(normal);
			float speed = Vector2.Dot(velocity, along);
			if (speed < minSpeed)
			{
				velocity += along * Mathf.Min(minSpeed - speed, groundAcceleration * deltaTime);
			}

			// A new press jumps off the ground.
			if (LiftInput > 0f && m_lastLiftInput <= 0f)
			{
				velocity += normal * jumpSpeed;
			}

			transform.rotation = GeometryUtils.QuaternionFromUp(normal);
		}
		else if (LiftInput != 0f)
		{
			velocity.y += liftAcceleration * LiftInput * deltaTime;
		}

		if (velocity.sqrMagnitude > maxSpeed * maxSpeed)
		{
			velocity = velocity.normalized * maxSpeed;
		}
		m_actor.Velocity = velocity;

		m_wasOnGround = isOnGround;
		m_lastLiftInput = LiftInput;
	}

	//--- MonoBehaviour ---
	protected virtual void Awake()
	{
		m_actor = GetComponent<Actor>();
		FlamePowerup = GetComponentInChildren<FlamePowerup>();
	}

	private void Update()
	{
		if (IsDead)
		{
			return;
		}

		UpdateTrick();
		CollectCoins();
		CollectPowerups();
	}

	private void FixedUpdate()
	{
		if (IsDead || !m_actor.enabled)
		{
			return;
		}

		UpdateMovement(Time.fixedDeltaTime);
	}
}
