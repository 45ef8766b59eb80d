/*
 * Bobs the object up and down around the local position it had when enabled.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{
    private Vector3 m_initialLocalPosition;

    public float bounceMagnitude = 1.0f;
    public float bounceFrequency = 1.0f;

    protected virtual void OnEnable()
    {
        m_initialLocalPosition = this.transform.localPosition;
    }

    protected virtual void LateUpdate()
    {
        // Real time ignores timeScale; sin(π·f·t) completes a cycle every 2/f seconds, so 2 s at
        // frequency 1.
        Vector3 offset = new Vector3(0, Mathf.Sin(Time.realtimeSinceStartup * Mathf.PI * this.bounceFrequency) * this.bounceMagnitude, 0);

        this.transform.localPosition = this.m_initialLocalPosition + offset;
    }
}
