using UnityEngine;

/// <summary>
/// Something a tornado has caught: it circles the tornado's spine while rising, tumbling as it
/// goes, and at the launch height is flung out toward the camera and despawned before it reaches
/// it.
/// </summary>
public class TornadoDebris
{
	//--- Fields ---
	private ThreatDestroyable m_destroyable;
	private Transform m_target;
	private Tornado m_tornado;

	private float m_liftHeight;
	private float m_liftVerticalSpeed;
	private float m_radius;
	private float m_radiusSpeed;
	private float m_angle;
	private float m_angularSpeed;
	private Vector3 m_selfAngularVelocity;
	private float m_launchAngle;

	private bool m_isLaunched;
	private Vector3 m_launchVelocity;

	//--- Constructors ---
	public TornadoDebris(ThreatDestroyable destroyable, Tornado tornado)
	{
		m_destroyable = destroyable;
		m_target = destroyable.target ? destroyable.target : destroyable.transform;
		m_tornado = tornado;

		// Starts from where it was caught, relative to the tornado.
		Vector3 offset = m_target.position - tornado.transform.position;
		m_liftHeight = offset.y;
		m_radius = new Vector2(offset.x, offset.z).magnitude;
		m_angle = Mathf.Atan2(offset.z, offset.x) * Mathf.Rad2Deg;

		m_liftVerticalSpeed = tornado.liftVerticalSpeedRange.GetRandomValue();
		m_radiusSpeed = tornado.liftAxisRadiusSpeed.GetRandomValue();
		m_angularSpeed = tornado.liftAxisAngularSpeedRange.GetRandomValue();
		m_selfAngularVelocity = tornado.liftSelfAngularVelocityRange.GetRandomValue();
		m_launchAngle = tornado.liftLaunchAxisAngle.GetRandomValue();
	}

	//--- Methods ---
	/// <summary>
	/// Returns false once the debris is gone.
	/// </summary>
	public bool Update()
	{
		if (!m_target || !m_target.gameObject.activeSelf)
		{
			return false;
		}

		float deltaTime = Time.deltaTime;
		Vector3 position = m_target.position;

		if (!m_isLaunched)
		{
			m_liftHeight += m_liftVerticalSpeed * deltaTime;
			m_angle += m_angularSpeed * deltaTime;

			// The circle's radius moves toward the spine's size at this height.
			Vector3 spineLocalPosition;
			float spineSize;
			float progress = m_tornado.ConeHeight > 0f ? Mathf.Clamp01(m_liftHeight / m_tornado.ConeHeight) : 1f;
			m_tornado.GetSpineLocalPositionAndSize(progress, out spineLocalPosition, out spineSize);
			m_radius = Mathf.MoveTowards(m_radius, spineSize, m_radiusSpeed * deltaTime);

			Vector3 axis = m_tornado.GetSpineIntersectPosition(m_tornado.transform.position.y + m_liftHeight);
			float angleRad = m_angle * Mathf.Deg2Rad;
			position.x = axis.x + Mathf.Cos(angleRad) * m_radius;
			position.z = axis.z + Mathf.Sin(angleRad) * m_radius;
			position.y = Mathf.Lerp(position.y, axis.y, m_tornado.liftVerticalAlignmentFilter * deltaTime);

			if (m_liftHeight >= m_tornado.ConeHeight * m_tornado.launchConeHeightRatio)
			{
				// Flung out along the launch angle (180 faces the camera) at its circling speed.
				m_isLaunched = true;
				float speed = Mathf.Max(m_liftVerticalSpeed, m_radius * m_angularSpeed * Mathf.Deg2Rad);
				m_launchVelocity = Quaternion.Euler(0f, m_launchAngle, 0f) * Vector3.forward * speed + Vector3.up * m_liftVerticalSpeed;
			}
		}
		else
		{
			position += m_launchVelocity * deltaTime;

			if (MainCamera.Instance && position.z < MainCamera.Instance.transform.position.z - m_tornado.launchDespawnCameraOffsetZ)
			{
				m_destroyable.Despawn();
				return false;
			}
		}

		m_target.position = position;
		m_target.rotation *= Quaternion.Euler(m_selfAngularVelocity * deltaTime);
		return true;
	}
}
