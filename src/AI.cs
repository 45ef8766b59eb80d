using UnityEngine;

/// <summary>
/// Drives a computer-controlled actor: along the ground it keeps running at its speed.
/// </summary>
public class AI : MonoBehaviour
{
	public float speed = 5f;

	private Actor m_actor;

	//--- MonoBehaviour ---
	private void Awake()
	{
		m_actor = GetComponent<Actor>();
	}

	private void FixedUpdate()
	{
		if (m_actor && m_actor.IsOnGround)
		{
			Vector2 velocity = m_actor.Velocity;
			velocity.x = speed;
			m_actor.Velocity = velocity;
		}
	}
}
