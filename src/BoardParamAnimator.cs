/*
 * Feeds a 'lean' model parameter with the signed gap between the current z rotation and a lagging,
 * filtered copy of it.
 */
using UnityEngine;

public class BoardParamAnimator : MonoBehaviour
{
    private float m_lastAngle = 0.0f;

    public ModelRenderer model;

    public float angleFilter = 5.0f;

    void OnEnable()
    {
        m_lastAngle = this.transform.eulerAngles.z;
    }

    void Update()
    {
        float rot = this.transform.eulerAngles.z;

        // With angleFilter 5 at 0.02 s per frame, the copy closes 10% of the gap each frame.
        m_lastAngle = Mathf.LerpAngle(m_lastAngle, rot, angleFilter * Time.deltaTime);

        float lean = Mathf.DeltaAngle(rot, m_lastAngle);
        model.SetFloat("lean", lean);
    }
}
