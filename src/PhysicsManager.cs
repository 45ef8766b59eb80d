using UnityEngine;

/// <summary>
/// Manager for a generic interface to physics manipulation.
/// It is needed to stop individual world objects having to maintain references to collider objects
/// prevents having to do excessive comparisons to see which collider is in use, etc.
/// </summary>
public class PhysicsManager : Singleton<PhysicsManager>
{
    const float GroundRaycastStartHeight = 1000f;
    /// <summary>
    /// The ray is moved slightly left so it does not land exactly on a seam between quads.
    /// </summary>
    const float HeightRaycastFudgeOffsetX = -0.01f; // subtle X offset for the height raycast to avoid cast hitting the edge of a collision quad
    const int MaxLowerHeightLayers = 10;

    public LayerMask groundLayerMask;
    public LayerMask ceilingLayerMask;

    Vector2 m_heightRayOrigin;
    Vector2 m_heightRayDirection;
    /// <summary>
    /// A single slot, so the NonAlloc casts keep only the nearest hit (the highest surface, since
    /// the rays point down).
    /// </summary>
    RaycastHit2D[] m_heightRaycastResults;
    RaycastHit2D[] m_lowerHeightRaycastResults;

    public RaycastHit2D[] RaycastResults { get { return m_heightRaycastResults; } }

    /// <summary>
    /// Returns the height of an object along the ground.
    /// </summary>
    public bool GetGroundHeight (float posX, ref float height)
    {
        return GetDynamicHeight (posX, groundLayerMask, ref height);
    }

    /// <summary>
    /// Returns the height of an object along a specified dynamic layer.
    /// </summary>
    public bool GetDynamicHeight (float posX, LayerMask layerMask, ref float height)
    {
        m_heightRayOrigin.x = posX;
        m_heightRayOrigin.y = GroundRaycastStartHeight;

        m_heightRayOrigin.x += HeightRaycastFudgeOffsetX;
        // Colliders at any depth count, as in the other overloads.
        int hitCount = Physics2D.RaycastNonAlloc (m_heightRayOrigin, m_heightRayDirection, m_heightRaycastResults, Mathf.Infinity, layerMask.value, -Mathf.Infinity, Mathf.Infinity);

        if (hitCount > 0)
        {
            height = m_heightRaycastResults [0].point.y;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the height of the lowest layer at a specified X position.
    /// This precaution is required for road on bridges, where the mesh coordinates are in world space, and the child scaling cannot be modified easily.
    /// </summary>
    public bool GetLowestDynamicHeight (float posX, ref float height)
    {
        m_heightRayOrigin.x = posX;
        m_heightRayOrigin.y = GroundRaycastStartHeight;

        m_heightRayOrigin.x += HeightRaycastFudgeOffsetX;
        // Has no layer mask, so every layer counts. The last hit is the lowest surface, up to
        // MaxLowerHeightLayers; with more layers than that, it is the lowest one recorded rather
        // than the true lowest.
        int hitCount = Physics2D.RaycastNonAlloc (m_heightRayOrigin, m_heightRayDirection, m_lowerHeightRaycastResults, Mathf.Infinity);

        if (hitCount > 0)
        {
            height = m_lowerHeightRaycastResults [hitCount - 1].point.y;

            return true;
        }

        return false;
    }

    public bool GetGroundHeight (Vector2 pos, ref float height)
    {
        return GetDynamicHeight (pos, groundLayerMask, ref height);
    }

    public bool GetDynamicHeight (Vector2 pos, LayerMask layerMask, ref float height)
    {
        // Casts down from the given position, so surfaces above pos are ignored, unlike the
        // float-X overloads that start at 1000.
        m_heightRayOrigin = pos;

        m_heightRayOrigin.x += HeightRaycastFudgeOffsetX;
        int hitCount = Physics2D.RaycastNonAlloc (m_heightRayOrigin, m_heightRayDirection, m_heightRaycastResults, Mathf.Infinity, layerMask);

        if (hitCount > 0)
        {
            height = m_heightRaycastResults [0].point.y;

            return true;
        }

        return false;
    }

    public bool GetGroundHeightAndNormal (float posX, ref float height, ref Vector2 normal)
    {
        return GetDynamicHeightAndNormal (posX, groundLayerMask, ref height, ref normal);
    }

    public bool GetDynamicHeightAndNormal (float posX, LayerMask layerMask, ref float height, ref Vector2 normal)
    {
        m_heightRayOrigin.x = posX;
        m_heightRayOrigin.y = GroundRaycastStartHeight;

        m_heightRayOrigin.x += HeightRaycastFudgeOffsetX;
        int hitCount = Physics2D.RaycastNonAlloc (m_heightRayOrigin, m_heightRayDirection, m_heightRaycastResults, Mathf.Infinity, layerMask);

        if (hitCount > 0)
        {
            height = m_heightRaycastResults [0].point.y;
            normal = m_heightRaycastResults[0].normal;

            return true;
        }

        return false;
    }

    public bool GetGroundHeightAndNormal (Vector2 pos, ref float height, ref Vector2 normal)
    {
        return GetDynamicHeightAndNormal (pos, groundLayerMask, ref height, ref normal);
    }

    public bool GetDynamicHeightAndNormal (Vector2 pos, LayerMask layerMask, ref float height, ref Vector2 normal)
    {
        m_heightRayOrigin = pos;

        m_heightRayOrigin.x += HeightRaycastFudgeOffsetX;
        int hitCount = Physics2D.RaycastNonAlloc (m_heightRayOrigin, m_heightRayDirection, m_heightRaycastResults, Mathf.Infinity, layerMask);

        if (hitCount > 0)
        {
            height = m_heightRaycastResults [0].point.y;
            normal = m_heightRaycastResults[0].normal;

            return true;
        }

        return false;
    }

    public bool GetDistanceToCeiling (Vector2 pos, ref float distanceToCeiling)
    {
        m_heightRayOrigin = pos;

        // Casts up from pos, so the result is the nearest ceiling above it. The X offset is not
        // applied here.
        int hitCount = Physics2D.RaycastNonAlloc (m_heightRayOrigin, new Vector2 (0, 1), m_heightRaycastResults, Mathf.Infinity, ceilingLayerMask);

        if (hitCount > 0)
        {
            // The distance is non-negative because the hit lies at or above pos.
            distanceToCeiling = m_heightRaycastResults [0].point.y - pos.y;

            return true;
        }

        return false;
    }

    public bool IsPointInCave (Vector2 pos)
    {
        float distanceToCeiling = float.MaxValue;
        // In a cave means any ceiling-layer collider lies directly above the point; the distance
        // is not used.
        return GetDistanceToCeiling (pos, ref distanceToCeiling);
    }

    public bool IsPointAboveCave (Vector3 pos)
    {
        return false;
    }

    /// <summary>
    /// Test whether a specified world X position is either in a cave, or above the cave ceiling.
    /// </summary>
    public bool IsPositionInOrAboveCave (int posX)
    {
        return false;
    }

    protected override void Awake ()
    {
        base.Awake ();

        m_heightRayDirection = new Vector2 (0f, -1f);

        // These buffers are allocated once here; every query before Awake has no buffer to fill.
        m_heightRaycastResults = new RaycastHit2D [1];
        m_lowerHeightRaycastResults = new RaycastHit2D [MaxLowerHeightLayers];
    }
}
