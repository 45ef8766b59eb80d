using UnityEngine;

/// <summary>
/// Support for model physics using a swingarm-style suspension system.
/// </summary>
public class ModelPhysics_Swingarm : ModelPhysics
{
    [Header("Swingarm")]
    public string contactNode = "rear_contact"; // node that determines how far travelled
    public FloatRange suspensionRange = new FloatRange(-0.25f, 0.25f); // allowed travel
    public float suspensionFilter = 10f; // rate to lower having left the ground
    public string swingarmAnimNode = "rear_swingarm"; // node that is rotated for animation
    public Vector3 swingarmAnimRotationAxis = Vector3.back; // axis to rotate the node in local space
    
    private Transform m_contactTransform; // transform used to calculate the suspension distance
    private Transform m_swingarmAnimTransform; // transform that is rotated for swingarm animation
    private Quaternion m_swingarmAnimInitialLocalRot; // initial local rotation of the swingarm anim node (gets rotated in swingarm anim)
    private float m_swingarmAnimLength; // distance on model from swingarm anim transform to the contact transform
    private float m_suspensionDistance; // current distance along the suspension direction that the anim transform has moved = suspension/swingarm angle
    private bool m_isOnGround = false; // Whether the fornt contact position is touching the ground

    public override bool IsOnGround { get { return m_isOnGround; } }

    /// <summary>
    /// If any nodes that could be found were not assigned then find them by their node names.
    /// </summary>
    protected override bool FindNodeTransforms()
    {
        m_contactTransform = ModelMesh.FindNode (contactNode, true);
        m_swingarmAnimTransform = ModelMesh.FindNode (swingarmAnimNode, true);
        return (m_contactTransform && m_swingarmAnimTransform);
    }

    /// <summary>
    /// Cache local transform states for node transforms that will be manipulated due to physics.
    /// </summary>
    protected override void CacheInitialTransformStates()
    {
        m_swingarmAnimInitialLocalRot = m_swingarmAnimTransform.localRotation;
        // Arm length is measured once at the rest pose in world units; rescaling the model
        // afterwards makes the angle wrong.
        m_swingarmAnimLength = Vector3.Distance (m_contactTransform.position, m_swingarmAnimTransform.position);
    }

    /// <summary>
    /// Set intiial values on variables that will be modified each frame.
    /// </summary>
    protected override void InitialiseVariables()
    {
        m_suspensionDistance = 0f;
        // Starts on the ground, unlike the other parts, so IsOnGround is true before the first
        // update.
        m_isOnGround = true;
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
            m_isOnGround = GetGroundDistanceAndNormal(m_contactTransform.position, m_contactTransform.forward, suspensionRange, ref newSuspensionDistance, ref groundNormal);

            // handle filtering of the suspension down, and apply to position
            if (newSuspensionDistance > m_suspensionDistance)
                m_suspensionDistance = Mathf.Lerp(m_suspensionDistance, newSuspensionDistance, suspensionFilter * deltaTime);
            else
                m_suspensionDistance = newSuspensionDistance;

            // Turns linear travel at the arm's tip into a pivot angle. For example, 0.25 of travel
            // on an arm of length 1 gives atan2(0.25, 1) ≈ 14°. A zero arm length gives ±90°.
            float suspensionAngle = Mathf.Atan2 (m_suspensionDistance, m_swingarmAnimLength) * Mathf.Rad2Deg;

            // apply transform changes
            m_swingarmAnimTransform.localRotation = m_swingarmAnimInitialLocalRot * Quaternion.AngleAxis (suspensionAngle, swingarmAnimRotationAxis);
        }
    }

    /// <summary>
    /// Non-runtime visualisation of swingarm transforms.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (ModelIsValid)
        {
            // suspension line visualisation
            Gizmos.color = Color.white;
            Gizmos.DrawLine (m_contactTransform.position + m_contactTransform.forward * suspensionRange.min, m_contactTransform.position + m_contactTransform.forward * suspensionRange.max);

            // visualise the swingarm distance
            Gizmos.color = Color.cyan;
            // The cyan line shows the length that sets the ratio between travel and angle.
            Gizmos.DrawLine (m_swingarmAnimTransform.position, m_contactTransform.position);
        }
    }
}
