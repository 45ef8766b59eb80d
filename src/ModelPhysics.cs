using UnityEngine;

/// <summary>
/// Base of the vehicle parts that animate nodes of a model from ground contact (suspension, skis,
/// swingarms, wheels). On Start the part finds its nodes; when all are found it caches their rest
/// state, and then updates them at the physics rate while the engine is started.
/// </summary>
public abstract class ModelPhysics : MonoBehaviour
{
	public bool isEngineStarted = true;

	private ModelMesh m_modelMesh;
	private bool m_modelIsValid;
	private RaycastHit2D[] m_groundHits = new RaycastHit2D[1];

	//--- Properties ---
	public virtual bool IsOnGround
	{
		get { return false; }
	}

	public bool IsEngineStarted
	{
		get { return isEngineStarted && m_modelIsValid; }
	}

	/// <summary>
	/// True once every node the part needs was found.
	/// </summary>
	public bool ModelIsValid
	{
		get { return m_modelIsValid; }
	}

	protected ModelMesh ModelMesh
	{
		get { return m_modelMesh; }
	}

	//--- Methods ---
	protected virtual bool FindNodeTransforms()
	{
		return true;
	}

	protected virtual void CacheInitialTransformStates()
	{
	}

	protected virtual void InitialiseVariables()
	{
	}

	protected virtual void UpdateTransforms(float deltaTime)
	{
	}

	/// <summary>
	/// Probes for ground along dir from origin, between range.min and range.max along it; on a hit,
	/// distance is how far along dir from origin the ground is.
	/// </summary>
	protected bool GetGroundDistanceAndNormal(Vector3 origin, Vector3 dir, FloatRange range, ref float distance, ref Vector2 normal)
	{
		Vector2 start = origin + dir * range.min;
		int hitCount = Physics2D.RaycastNonAlloc(start, dir, m_groundHits, range.max - range.min, Singleton<PhysicsManager>.Instance.groundLayerMask);
		if (hitCount > 0)
		{
			distance = range.min + Vector2.Distance(start, m_groundHits[0].point);
			normal = m_groundHits[0].normal;
			return true;
		}
		return false;
	}

	protected bool GetGroundDistanceAndNormal(Vector3 origin, Vector3 dir, float maxDistance, ref float distance, ref Vector2 normal)
	{
		return GetGroundDistanceAndNormal(origin, dir, new FloatRange(0f, maxDistance), ref distance, ref normal);
	}

	/// <summary>
	/// A world direction in the model's local space.
	/// </summary>
	protected Vector3 GetModelDir(Vector2 worldDir)
	{
		return m_modelMesh.transform.InverseTransformDirection(worldDir);
	}

	//--- MonoBehaviour ---
	protected virtual void Start()
	{
		m_modelMesh = GetComponentInParent<ModelMesh>();
		m_modelIsValid = m_modelMesh && FindNodeTransforms();
		if (m_modelIsValid)
		{
			CacheInitialTransformStates();
			InitialiseVariables();
		}
	}

	protected virtual void FixedUpdate()
	{
		if (IsEngineStarted)
		{
			UpdateTransforms(Time.fixedDeltaTime);
		}
	}
}
