/*
 * Works out a rotation that faces away from the object's movement and stores it in
 * m_targetRotation; nothing here applies it to the transform.
 */
using UnityEngine;

public class ScarfRotator : MonoBehaviour
{

    private Vector2 m_lastPosition;

    public Quaternion m_targetRotation;

    public float movementThreshold = 2.0f;

    void OnEnable()
    {
        m_lastPosition = transform.position;
        m_targetRotation = Quaternion.identity;
    }

    void LateUpdate()
    {
        Vector2 pos = transform.position;
        Vector2 deltaPosition = pos - m_lastPosition;
        float distance = deltaPosition.magnitude;
        // The last position only advances when the threshold is crossed, so slow motion builds up:
        // at 0.5 units a frame with threshold 2, the target updates every fourth frame.
        if (distance >= movementThreshold)
        {

            // work out direction
            Vector2 dir = deltaPosition / -distance;

            m_targetRotation = GeometryUtils.QuaternionFromRight(dir);

            m_lastPosition = pos;
        }
    }
}
