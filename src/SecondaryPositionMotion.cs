/*
 * Makes the object sway against its own acceleration by offsetting its local position from the
 * rest pose taken in Awake. The offset is clamped to range and eased back toward zero each frame.
 * Freeze stops all updates until the component is next enabled.
 */
using UnityEngine;

public class SecondaryPositionMotion : MonoBehaviour
{

    private Vector2 m_initialLocalPosition;
    private Vector2 m_lastPosition;
    private Vector2 m_lastLocalVelocity;
    private bool m_frozen;
    private bool m_firstUpdate;

    public Vector2 accelerationInfluence = Vector2.one;
    public Vector2 filter = new Vector2(5, 5);

    public Vector2Range range = new Vector2Range(-1.0f, -1.0f, 1.0f, 1.0f);

    public void Freeze()
    {
        m_frozen = true;
    }

    void Awake()
    {
        m_initialLocalPosition = transform.localPosition;
    }

    void OnEnable()
    {
        m_frozen = false;
        m_firstUpdate = true;
    }

    void LateUpdate()
    {
        // Skipping near-zero frames avoids dividing by deltaTime.
        if (m_frozen || Time.deltaTime <= Mathf.Epsilon)
        {
            return;
        }

        if (m_firstUpdate)
        {
            // Starting from rest with zero velocity stops the first frame from reading stale state
            // as a large acceleration.
            transform.localPosition = m_initialLocalPosition;
            m_lastPosition = transform.position;
            m_lastLocalVelocity = Vector2.zero;
            m_firstUpdate = false;
        }

        Vector2 pos = transform.position;
        Vector2 deltaPosition = pos - m_lastPosition;
        Vector2 localDeltaPosition = transform.InverseTransformDirection(deltaPosition);
        Vector2 localVelocity = localDeltaPosition / Time.deltaTime;
        Vector2 localAcceleration = localVelocity - m_lastLocalVelocity;
        localAcceleration = localAcceleration / Time.deltaTime;
        Vector2 localLocalPosition = transform.localPosition;
        // Acceleration times dt² equals this frame's velocity change times dt, so a sudden push
        // shifts the object back by that much, scaled per axis.
        localLocalPosition.x -= localAcceleration.x * accelerationInfluence.x * Time.deltaTime * Time.deltaTime;
        localLocalPosition.y -= localAcceleration.y * accelerationInfluence.y * Time.deltaTime * Time.deltaTime;

        localDeltaPosition = range.Clamp(localLocalPosition - m_initialLocalPosition);
        // With filter 5 at 0.02 s per frame, 90% of the clamped offset is kept.
        localLocalPosition.x = m_initialLocalPosition.x + Mathf.Lerp(localDeltaPosition.x, 0, filter.x * Time.deltaTime);
        localLocalPosition.y = m_initialLocalPosition.y + Mathf.Lerp(localDeltaPosition.y, 0, filter.y * Time.deltaTime);

        transform.localPosition = localLocalPosition;

        // The position is recorded after the sway is applied, so the sway itself counts toward the
        // next frame's movement.
        m_lastPosition = transform.position;
        m_lastLocalVelocity = localVelocity;

    }

}
