using UnityEngine;

/// <summary>
/// Model physics for snowbike front ski that includes suspension support.
/// </summary>
public class ModelPhysics_Ski : ModelPhysics
{
    [Header("Suspension")]
    public string suspensionContactNode = "front_contact"; // node that determines how far travelled
    public FloatRange suspensionRange = new FloatRange(-0.15f, 0.15f); // allowed travel
    public float suspensionFilter = 10f; // rate to lower having left the ground
    public string suspensionAnimNode = "front_suspension"; // node that is moved for animation
    public Vector3 suspensionAnimLocalDir = Vector3.back; // direction to move the node in local space
    [Header("Ski")]
    public FloatRange skiRotationRange = new FloatRange(-20, 30); // rotation allowed in degrees
    public float skiRotationFilter = 10f; // rate to relax back to initial rotation
    public string skiAnimNode = "front_ski"; // node that is rotated for animation
    public Vector3 skiAnimRotationAxis = Vector3.up; // axis to rotate the node in local space

    private Transform m_contactTransform; // transform used to calculate the suspension distance
    private Transform m_suspensionAnimTransform; // transform to be moved for suspension animation
    private Vector3 m_suspensionAnimInitialLocalPos; // initial local position of the suspension anim transform (used when moving)
    private Transform m_skiAnimTransform; // transform to be rotated for ski animation
    private Quaternion m_skiAnimInitialLocalRot; // initial local rotation of the ski anim transform (used when rotating)
    private float m_suspensionDistance; // current distance along the suspension direction that the anim transform has moved
    private float m_skiRotation; // current rotation of the suspension nodes from initial rotation
    private bool m_isOnGround = false; // Whether the front contact position is touching the ground

    public override bool IsOnGround { get { return m_isOnGround; } }

    /// <summary>
    /// If any nodes that could be found were not assigned then find them by their node names.
    /// </summary>
    protected override bool FindNodeTransforms()
    {
        m_contactTransform = ModelMesh.FindNode (suspensionContactNode, true);
        m_suspensionAnimTransform = ModelMesh.FindNode (suspensionAnimNode, true);
        m_skiAnimTransform = ModelMesh.FindNode (skiAnimNode, true);
        // All three nodes must resolve for the model to count as valid; a single missing node
        // makes the whole ski model invalid.
        return (m_contactTransform && m_suspensionAnimTransform && m_skiAnimTransform);
    }

    /// <summary>
    /// Cache local transform states for node transforms that will be manipulated due to physics.
    /// </summary>
    protected override void CacheInitialTransformStates()
    {
        m_suspensionAnimInitialLocalPos = m_suspensionAnimTransform.localPosition;
        m_skiAnimInitialLocalRot = m_skiAnimTransform.localRotation;
    }

    /// <summary>
    /// Set intiial values on variables that will be modified each frame.
    /// </summary>
    protected override void InitialiseVariables()
    {
        m_suspensionDistance = 0f;
        m_skiRotation = 0f;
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
            float newSkiRotation = 0f; // angle required to reflect ground normal
            Vector2 groundNormal = Vector2.up; // default normal is up
            // On a miss the distance and normal keep their defaults, so the ski aims back at zero
            // rotation and the suspension extends.
            if (GetGroundDistanceAndNormal(m_contactTransform.position, m_contactTransform.forward, suspensionRange, ref newSuspensionDistance, ref groundNormal))
            {
                Vector3 modelGroundNormal = GetModelDir(groundNormal);
                // The ski pitch follows the ground normal as it appears in model space, so it
                // matches the slope under the contact node.
                newSkiRotation = GeometryUtils.RotationFromUp(modelGroundNormal);
                m_isOnGround = true;
            }
            else
            {
                m_isOnGround = false;
            }

            // handle filtering of the suspension down, and apply to position
            if (newSuspensionDistance > m_suspensionDistance)
                m_suspensionDistance = Mathf.Lerp(m_suspensionDistance, newSuspensionDistance, suspensionFilter * deltaTime);
            else
                m_suspensionDistance = newSuspensionDistance;

            // update pitch, limited to the allowed range
            m_skiRotation = Mathf.Clamp(Mathf.Lerp(m_skiRotation, newSkiRotation, skiRotationFilter * deltaTime), skiRotationRange.min, skiRotationRange.max);

            // apply transform changes
            m_suspensionAnimTransform.localPosition = m_suspensionAnimInitialLocalPos + suspensionAnimLocalDir * m_suspensionDistance;
            // The rotation is applied after the cached initial rotation, so the axis is in the
            // node's original local frame.
            m_skiAnimTransform.localRotation = m_skiAnimInitialLocalRot * Quaternion.AngleAxis (m_skiRotation, skiAnimRotationAxis);
        }
    }

    /// <summary>
    /// Non-runtime visualisation of ski transforms.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (ModelIsValid)
        {
            Gizmos.color = Color.white;
            // Draws the probe segment from range min to range max along the anim node's forward,
            // while the runtime probe uses the contact node's forward.
            Gizmos.DrawLine (m_contactTransform.position + m_suspensionAnimTransform.forward * suspensionRange.min, m_contactTransform.position + m_suspensionAnimTransform.forward * suspensionRange.max);
        }
    }
}
