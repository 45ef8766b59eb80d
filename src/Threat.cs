using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for level hazards: a camera target, a containment test, and removal when the location
/// unloads.
/// </summary>
public abstract class Threat : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it holds the most recently woken threat of any subclass.
	/// </summary>
	public static Threat Instance;

	public FXCameraShake cameraShake;
	public string category;

	public virtual Vector3 GetCameraTarget()
	{
		return this.transform.position;
	}

	public virtual float GetDistanceToPoint(Vector3 point)
	{
		return Vector3.Distance(this.transform.position, point);
	}

	public abstract bool Contains(Vector3 position);

	//--- MonoBehaviour ---
	void OnLocationUnloaded()
	{
		// Threats are removed with their location rather than kept between locations.
		Destroy(this.gameObject);
	}

	protected virtual void Awake()
	{
		Instance = this;

		// Must be matched by the removal in OnDestroy, otherwise the location event would hold a
		// destroyed object.
		Location.Unloaded += OnLocationUnloaded;
	}

	protected virtual void OnDestroy()
	{
		Location.Unloaded -= OnLocationUnloaded;
	}
}

/// <summary>
/// Store information about what to animate and what to animate it with
/// Used to attempt to manage what gets destroyed
/// </summary>
public class ThreatDestroyable : MonoBehaviour
{
	public bool allowTornadoShake;
	public bool allowTornadoLift = true;
	public bool allowLavaBurn;
	public Transform target;

	private AI m_ai;
	private Actor m_actor;
	private Rigidbody2D m_rigidBody;
	private Vector3 m_initialPosition;
	private Quaternion m_initialRotation;
	private bool m_isContainedByThreat;

	private static List<ThreatDestroyable> s_freeInstances = new List<ThreatDestroyable>();
	private static List<ThreatDestroyable> s_boundInstances = new List<ThreatDestroyable>();

	/// <summary>
	/// These are instances of the ThreatDestroyables that aren't attached to something in the threat already
	/// </summary>
	public static List<ThreatDestroyable> FreeInstances
	{
		get { return s_freeInstances; }
	}

	/// <summary>
	/// These are instances of the ThreatDestroyables that are already attached to something in the threat
	/// </summary>
	public static List<ThreatDestroyable> BoundInstances
	{
		get { return s_boundInstances; }
	}

	//--- Properties ---
	public Vector3 TargetPos
	{
		get { return this.transform.position; }
	}

	public Actor Actor
	{
		get { return m_actor; }
	}

	//--- Methods ---
	public void ContainByThreat(bool disablePhysics)
	{
		if(m_isContainedByThreat) {
			return;
		}

		if(m_ai) {
			m_ai.enabled = false;
		}

		if(m_actor) {
			m_actor.enabled = false;
			if(m_actor.model) {
				// Switches the model to the flailing pose while carried by a threat.
				m_actor.model.SetBool("flail", true);
			}
		}

		if(disablePhysics && m_rigidBody)
		{
			m_rigidBody.simulated = false;
		}

		FreeInstances.Remove(this);
		BoundInstances.Add(this);
		m_isContainedByThreat = true;
	}

	public void Despawn()
	{
		// With a separate target only that child is hidden, to be shown again on enable; players
		// are never returned to the pool.
		if(target) {
			target.gameObject.SetActive(false);
		} else if(!GetComponent<Player>()) {
			Pool.Despawn(this.gameObject);
		}
	}

	//--- MonoBehaviour ---
	private void Awake()
	{
		m_ai = GetComponent<AI>();
		m_actor = GetComponent<Actor>();
		m_rigidBody = GetComponent<Rigidbody2D>();

		// Store initial position.
		if(target) {
			// Captured once so every enable can put the target back where it started.
			m_initialPosition = target.localPosition;
			m_initialRotation = target.localRotation;
		}
	}

	private void OnEnable()
	{
		if(m_ai) {
			m_ai.enabled = true;
		}

		if(m_actor) {
			m_actor.enabled = true;
		}

		if(m_rigidBody) {
			m_rigidBody.simulated = true;
		}

		// An object re-enabled after pooling starts free again and can be caught once more.
		FreeInstances.Add(this);
		m_isContainedByThreat = false;

		// Restore initial transform
		if(target) {
			target.localPosition = m_initialPosition;
			target.localRotation = m_initialRotation;
			target.gameObject.SetActive(true);
		}
	}

	private void OnDisable()
	{
		// Removes from the list matching the current state so neither list keeps a disabled
		// object.
		if(m_isContainedByThreat) {
			BoundInstances.Remove(this);
		} else {
			FreeInstances.Remove(this);
		}
	}
}
