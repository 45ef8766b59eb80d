/*
 * Rotates a scarf pivot in response to model events and to how fast and in which direction the
 * pivot moves. An attached event switches it on once, and freeze and thaw events set a bool
 * parameter. After that, LateUpdate measures the pivot's speed to set the mesh's 'speed'
 * parameter, turns the pivot to trail behind its motion, and eases its yaw toward lookAtYaw while
 * MainCamera has model look-at enabled.
 */
using UnityEngine;

public class ScarfAnimation : MonoBehaviour
{
    private ModelMesh m_modelMesh;
    private bool m_isAttached = false;
    private Vector2 m_lastPosition;
    private Vector3 m_filteredRotation;
    private float m_targetAngle;

    public Transform pivot;

    public string freezeModelEvent = "freeze";
    public string thawModelEvent = "thaw";
    public string attachedModelEvent = "attached";

    public FloatRange animationSpeedRange = new FloatRange(0.1f, 2.0f);
    public FloatRange movementSpeedRange = new FloatRange(0.0f, 50.0f);

    public float secondaryRotationSpeedThreshold = 5.0f;
    public float secondaryRotationFilter = 5.0f;

    public float lookAtYaw = 45.0f;
    public float lookAtYawFilter = 15.0f;

    public Vector3 rotationOffset = Vector3.zero;

    void OnModelEvent(ModelMesh.ModelEvent ev)
    {
        if (ev.name == attachedModelEvent)
        {
            if (!m_isAttached)
            {
                m_isAttached = true;
                OnAttached();
            }
        }
        else if (ev.name == freezeModelEvent)
        {
            m_modelMesh.SetBool(freezeModelEvent, true);
        }
        else if (ev.name == thawModelEvent)
        {
            // Freeze and thaw both write the same parameter, named by freezeModelEvent.
            m_modelMesh.SetBool(freezeModelEvent, false);
        }
    }

    private void OnAttached()
    {
        // Resetting the last position keeps the first speed reading after attaching from spanning
        // a jump.
        m_lastPosition = pivot.position;
        m_targetAngle = 180;
        m_filteredRotation = new Vector3(0, 0, m_targetAngle);
        pivot.rotation = Quaternion.Euler(m_filteredRotation) * Quaternion.Euler(rotationOffset);
    }

    private void OnModelLookAtUpdated(Vector3 pos, bool snap)
    {
        if (snap)
        {
            // A snap sets the yaw at once instead of easing it in LateUpdate.
            m_filteredRotation.y = lookAtYaw;
            pivot.rotation = Quaternion.Euler(m_filteredRotation) * Quaternion.Euler(rotationOffset);
        }
    }

    void Awake()
    {
        m_modelMesh = GetComponent<ModelMesh>();
    }

    void OnEnable()
    {
        // m_isAttached survives disabling, so re-enabling restores the attached pose.
        if (m_isAttached)
        {
            OnAttached();
        }
        MainCamera.ModelLookAtUpdated += OnModelLookAtUpdated;
    }

    void OnDisable()
    {
        MainCamera.ModelLookAtUpdated -= OnModelLookAtUpdated;
    }

    void LateUpdate()
    {
        if (m_isAttached)
        {
            float targetYaw = MainCamera.Instance.EnableModelLookAt ? lookAtYaw : 0.0f;
            // Yaw eases with unscaled time, so it keeps moving while the game is paused.
            m_filteredRotation.y = Mathf.Lerp(m_filteredRotation.y, targetYaw, lookAtYawFilter * Time.unscaledDeltaTime);

            // work out speed
            if (Time.deltaTime > float.Epsilon)
            {
                Vector2 pos = pivot.position;
                Vector2 deltaPosition = pos - m_lastPosition;
                float distance = deltaPosition.magnitude;
                // Moving 0.5 units in a 0.02 s frame gives a speed of 25.
                float speed = distance / Time.deltaTime;

                // calculate speed, set animation speed
                float normalisedSpeed = movementSpeedRange.GetNormalisedValue(speed);
                m_modelMesh.SetFloat("speed", animationSpeedRange.GetValue(normalisedSpeed));

                // work out direction
                if (speed >= secondaryRotationSpeedThreshold)
                {
                    // Dividing by the negative distance gives a unit vector opposite the motion,
                    // so moving right gives (-1, 0) and an angle of 180, the same as the attached
                    // default. Below the threshold the previous angle is kept.
                    Vector2 dir = deltaPosition / -distance;
                    m_targetAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                }

                m_lastPosition = pos;
            }
            else
            {
                // While paused the target drops to 0, but the later z lerp scales by deltaTime, so
                // z holds until time resumes.
                m_targetAngle = 0;
            }

            // filter rotation
            m_filteredRotation.z = Mathf.LerpAngle(m_filteredRotation.z, m_targetAngle, secondaryRotationFilter * Time.deltaTime);

            // set rotation
            pivot.rotation = Quaternion.Euler(m_filteredRotation) * Quaternion.Euler(rotationOffset);
        }
    }
}
