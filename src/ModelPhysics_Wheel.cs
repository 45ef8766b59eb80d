using UnityEngine;

/// <summary>
/// Model physics support for rotating a wheel.
/// </summary>
public class ModelPhysics_Wheel : ModelPhysics
{
    [Header("Wheel")]
    public string node = "front_wheel"; // name of the wheel node
    public float radius = 0.5f; // radius of the wheel to calculate ground speed from
    public Vector3 rotationAxis = Vector3.up; // axis to rotate the node in local space
    public float deceleration = 90f; // rate at which the wheel will slow down when in the air
    public float raycastPadding = 0.25f; // extra distance below the wheel that is used to determine ground speed

    private Transform m_transform; // transform of the wheel being rotated
    private Quaternion m_initialLocalRot; // initial local rotation of the wheel node
    private bool m_isOnGround = false; // whether the wheel is currently in contact with the ground
    private Vector3 m_lastGroundPos; // position of wheel on the ground last frame, used to determine local ground speed
    private float m_rotation; // current rotation of the wheel in Radians
    private float m_rotationSpeed; // current speed in Radians/second at which the whell is rotating

    public override bool IsOnGround { get { return m_isOnGround; } }

    /// <summary>
    /// If any nodes that could be found were not assigned then find them by their node names.
    /// </summary>
    protected override bool FindNodeTransforms()
    {
        m_transform = ModelMesh.FindNode (node, true);
        // Implicit Unity bool: false when the node is missing, which marks the model invalid.
        return m_transform;
    }

    /// <summary>
    /// Cache local transform states for node transforms that will be manipulated due to physics.
    /// </summary>
    protected override void CacheInitialTransformStates()
    {
        m_initialLocalRot = m_transform.localRotation;
    }

    /// <summary>
    /// Set intiial values on variables that will be modified each frame.
    /// </summary>
    protected override void InitialiseVariables()
    {
        m_isOnGround = false;
        m_rotation = 0;
        m_rotationSpeed = 0;
    }

    /// <summary>
    /// Called each frame to update node transforms that are affected by physics.
    /// </summary>
    protected override void UpdateTransforms(float deltaTime)
    {
        if (IsEngineStarted)
        {
            // raycast from wheel position down to find whether we are on the ground
            bool isOnGround = false;
            float distanceToGround = 0f;
            Vector2 groundNormal = Vector2.up;
            // Probes along the parent's down direction rather than the wheel node's, so the
            // wheel's own spin does not tilt the ray.
            Vector3 dir = -transform.up;
            // The probe reaches radius plus padding, so a wheel resting just above the ground
            // still counts as on the ground.
            if (GetGroundDistanceAndNormal(m_transform.position, dir, radius + raycastPadding, ref distanceToGround, ref groundNormal))
            {
                // calculate position of the wheel on the ground
                Vector3 groundPos = m_transform.position + dir * distanceToGround;

                // calculate rotation speed based on distance travelled (local to the ground)
                if (m_isOnGround && deltaTime > float.Epsilon)
                {
                    // calculate local velocity of the wheel by comparing to last ground pos
                    Vector3 velocity = (groundPos - m_lastGroundPos) / deltaTime;
                    // calculate the speed of the wheel along the ground tangent
                    float groundSpeed = Vector2.Dot (velocity, GeometryUtils.RotateRight (groundNormal));
                    // rotation speed based on rate ground is moving relative to the wheel
                    m_rotationSpeed = groundSpeed / radius;

                    isOnGround = true;
                }
                m_lastGroundPos = groundPos;
                m_isOnGround = true;
            } else {
                m_isOnGround = false;
            }

            // if the rotation speed was not updated from the ground speed (ie. we're not touching the ground) then slow the wheel down
            if (!isOnGround)
            {
                // Decays toward zero from either sign and clamps there, so the wheel never
                // reverses direction in the air.
                if (m_rotationSpeed > 0f)
                    m_rotationSpeed = Mathf.Max(0, m_rotationSpeed - deceleration * deltaTime);
                else
                    m_rotationSpeed = Mathf.Min (0, m_rotationSpeed + deceleration * deltaTime);
            }
        }
    }

    protected void Update()
    {
        if (IsEngineStarted)
        {
            // Rotation is integrated every frame from the speed found in UpdateTransforms, so the
            // spin stays smooth even when that update runs less often.
            m_rotation += m_rotationSpeed * Time.deltaTime;
            m_transform.localRotation = m_initialLocalRot * Quaternion.AngleAxis (m_rotation * Mathf.Rad2Deg, rotationAxis);
        }
    }

    /// <summary>
    /// Non-runtime visualisation of wheel transforms.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (ModelIsValid)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawLine (m_transform.position, m_transform.position + transform.up * -(radius + raycastPadding));
        }
    }
}
