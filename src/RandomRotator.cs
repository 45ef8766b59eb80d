/*
 * Spins the object at a velocity drawn from rotationVelocity each time it is enabled, in degrees
 * per second for each Euler axis.
 */
using UnityEngine;

public class RandomRotator : MonoBehaviour
{
    public Vector3Range rotationVelocity = new Vector3Range(new Vector3(0, 0, 90), new Vector3(0, 0, 180.0f));

    private Vector3 m_rotationVelocity;

    void OnEnable()
    {
        m_rotationVelocity = rotationVelocity.GetRandomValue();
    }

    void Update()
    {
        this.transform.localEulerAngles += m_rotationVelocity * Time.deltaTime;
    }
}
