/*
 * Spins the object about axis, in its local frame, at speed degrees per second.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{

    public Vector3 axis = Vector3.up;

    public float speed = 90;

    public bool useRealtime = true;

    void Update()
    {
        // Unscaled time keeps it turning while timeScale is 0.
        float dt = useRealtime ? Time.unscaledDeltaTime : Time.deltaTime;

        transform.rotation *= Quaternion.AngleAxis(speed * dt, axis);
    }
}
