/*
 * Launches a 2D rigidbody at initialVelocity when enabled and caps its speed at maxSpeed on each
 * physics step.
 */
using UnityEngine;

public class Train : MonoBehaviour
{
    private Rigidbody2D m_rigidbody;

    public Vector2 initialVelocity;

    public float maxSpeed = 40.0f;

    void Awake()
    {
        m_rigidbody = GetComponent<Rigidbody2D>();
    }

    void OnEnable()
    {
        m_rigidbody.velocity = initialVelocity;
    }

    void FixedUpdate()
    {
        // clamp to max velocity
        float speed = m_rigidbody.velocity.magnitude;
        speed = Mathf.Min(maxSpeed, speed);

        // calculate target velocity
        Vector2 targetVelocity = speed * m_rigidbody.velocity.normalized;

        // smoothly move towards the target
        var delta = targetVelocity - m_rigidbody.velocity;
        // An impulse of delta times mass changes velocity by exactly delta. At speed 50 with a max
        // of 40, delta is 10 against the motion, which leaves 40; below the cap, delta is zero.
        m_rigidbody.AddForce(delta * m_rigidbody.mass, ForceMode2D.Impulse);
    }

}
