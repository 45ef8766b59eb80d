using UnityEngine;

/// <summary>
/// Support for model physics using a suspension system.
/// </summary>
public class ModelPhysics_Suspension : ModelPhysics
{
    [Header("Suspension")]
    public string suspensionContactNode = "front_contact"; // node that determines how far travelled
    public FloatRange suspensionRange = new FloatRange(-0.15f, 0.15f); // allowed travel
    public float suspensionFilter = 10f; // rate to lower having left the ground
    public string suspensionAnimNode = "front_suspension"; // node that is moved for animation
    public Vector3 suspensionAnimLocalDir = Vector3.back; // direction to move the node in local space

    private Transform m_contactTransform; // transform used to calculate the suspension distance
    private Transform m_suspensionAnimTransform; // transform to be moved for suspension animation
    private Vector3 m_suspensionAnimInitialLocalPos; // initial local position of the suspension anim transform (used when moving)
    private float m_suspensionDistance; // current distance along the suspension direction that the anim transform has moved
    private bool m_isOnGround = false; // Whether the front contact position is touching the ground

    public override bool IsOnGround { get { return m_isOnGround; } }

    /// <summary>
    /// If any nodes that could be found were not assigned then find them by their node names.
    /// </summary>
    protected override bool FindNodeTransforms()
    {
        m_contactTransform = ModelMesh.FindNode (suspensionContactNode, true);
        m_suspensionAnimTransform = ModelMesh.FindNode (suspensionAnimNode, true);
        // Both nodes must resolve for the model to be valid.
        return (m_contactTransform && m_suspensionAnimTransform);
    }

    /// <summary>
    /// Cache local transform states for node transforms that will be manipulated due to physics.
    /// </summary>
    protected override void CacheInitialTransformStates()
    {
        m_suspensionAnimInitialLocalPos = m_suspensionAnimTransform.localPosition;
    }

    /// <summary>
    /// Set intiial values on variables that will be modified each frame.
    /// </summary>
    protected override void InitialiseVariables()
    {
        m_suspensionDistance = 0f;
    }

    /// <summary>
    /// Called each frame to update node transforms that are affected by physics.
    /// </summary>
    protected override void UpdateTransforms(float deltaTime)
    {
        if (IsEngineStarted)
        {
            // update suspension position along the specified direction
            float newSuspensionDistance = suspensionRange.max; // the amount of travel from the max
            Vector2 groundNormal = Vector2.up; // default normal is up
            // A miss leaves newSuspensionDistance at the range max, so the suspension extends
            // smoothly while airborne.
            m_isOnGround = GetGroundDistanceAndNormal(m_contactTransform.position, m_contactTransform.forward, suspensionRange, ref newSuspensionDistance, ref groundNormal);

            // handle filtering of the suspension down, and apply to position
            if (newSuspensionDistance > m_suspensionDistance)
                m_suspensionDistance = Mathf.Lerp(m_suspensionDistance, newSuspensionDistance, suspensionFilter * deltaTime);
            else
                m_suspensionDistance = newSuspensionDistance;

            // apply transform changes
            m_suspensionAnimTransform.localPosition = m_suspensionAnimInitialLocalPos + suspensionAnimLocalDir * m_suspensionDistance;
        }
    }

    /// <summary>
    /// Non-runtime visualisation of suspension transforms.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (ModelIsValid)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawLine (m_contactTransform.position + m_suspensionAnimTransform.forward * suspensionRange.min, m_contactTransform.position + m_suspensionAnimTransform.forward * suspensionRange.max);
        }
    }
}
