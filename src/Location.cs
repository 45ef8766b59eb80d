using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loaded location: its environment and camera settings, the ground (chunks from its chunk
/// sets, laid ahead of the player and dropped far behind), the threat, and the floating origin
/// that moves the world back near zero when the player gets far from it.
/// </summary>
public class Location : MonoBehaviour
{
	[Serializable]
	public class EnvironmentSettings
	{
		public CameraSettings cameraSettings = new CameraSettings();
		public Vector3 titlePivotOffset;
	}

	[Serializable]
	public class SpawnSettings
	{
		public float playerSpawnHeightOffset = 1f;
		/// <summary>
		/// How far ahead of where it was caught a revived player comes back.
		/// </summary>
		public float playerReviveDistance = 60f;
		public Threat threatPrefab;
	}

	[Serializable]
	public class TerrainSettings
	{
		public TerrainChunkSet startChunkSet;
		/// <summary>
		/// Where the first chunk starts; it must lie far enough behind the start for the threat.
		/// </summary>
		public Vector3 startPosition = new Vector3(-300f, 0f, 0f);
		public float spawnAheadDistance = 300f;
		public float cullBehindDistance = 100f;
	}

	public static Location Instance;

	/// <summary>
	/// Raised when the location goes away.
	/// </summary>
	public static event Action Unloaded;

	/// <summary>
	/// Raised when the world is moved by offset to bring the player back near the origin; the
	/// location, its ground and the players are moved already, everything else moves itself.
	/// </summary>
	public static event Action<Vector3> OriginChanged;

	public EnvironmentSettings environmentSettings = new EnvironmentSettings();
	public SpawnSettings spawnSettings = new SpawnSettings();
	public TerrainSettings terrainSettings = new TerrainSettings();
	/// <summary>
	/// The player's distance from the origin that moves the world; 0 turns it off.
	/// </summary>
	public float originShiftDistance = 1000f;

	private Vector3 m_initialPosition;
	private List<TerrainChunk> m_chunks = new List<TerrainChunk>();
	private TerrainChunkSet m_currentChunkSet;
	private int m_chunksLeftInSet;
	private Vector3 m_nextChunkPosition;
	private Threat m_threat;

	//--- Methods ---
	/// <summary>
	/// Puts the location's threat on the ground at x; a threat already there is replaced.
	/// </summary>
	public void SpawnThreat(float x)
	{
		if (m_threat)
		{
			// Off at once, so the threat being replaced catches no one before it is gone.
			m_threat.gameObject.SetActive(false);
			Destroy(m_threat.gameObject);
		}
		if (!spawnSettings.threatPrefab)
		{
			return;
		}

		float y = 0f;
		Singleton<PhysicsManager>.Instance.GetGroundHeight(x, ref y);
		m_threat = Instantiate(spawnSettings.threatPrefab, new Vector3(x, y, 0f), Quaternion.identity);
	}

	/// <summary>
	/// Back to the state after loading: the threat goes, the origin moves back and the ground is
	/// laid again from the start.
	/// </summary>
	public void Reload()
	{
		if (m_threat)
		{
			Destroy(m_threat.gameObject);
			m_threat = null;
		}

		foreach (TerrainChunk chunk in m_chunks)
		{
			if (chunk)
			{
				Destroy(chunk.gameObject);
			}
		}
		m_chunks.Clear();

		transform.position = m_initialPosition;
		StartTerrain();
	}

	private void StartTerrain()
	{
		m_currentChunkSet = terrainSettings.startChunkSet;
		m_chunksLeftInSet = m_currentChunkSet ? m_currentChunkSet.chunkCount : 0;
		m_nextChunkPosition = terrainSettings.startPosition;
		UpdateTerrain();
	}

	private void UpdateTerrain()
	{
		if (!m_currentChunkSet)
		{
			return;
		}

		// The threat needs ground too, ahead of it and behind it.
		float focusX = GetFocusX();
		float aheadX = focusX;
		float behindX = focusX;
		if (m_threat)
		{
			aheadX = Mathf.Max(aheadX, m_threat.transform.position.x);
			behindX = Mathf.Min(behindX, m_threat.transform.position.x);
		}

		while (m_nextChunkPosition.x < aheadX + terrainSettings.spawnAheadDistance)
		{
			SpawnChunk();
		}
		while (m_chunks.Count > 1 && m_chunks[0].EndX < behindX - terrainSettings.cullBehindDistance)
		{
			Destroy(m_chunks[0].gameObject);
			m_chunks.RemoveAt(0);
		}
	}

	private float GetFocusX()
	{
		if (Player.Instance)
		{
			return Player.Instance.transform.position.x;
		}
		return Mission.Instance ? Mission.Instance.StartPos.x : 0f;
	}

	private void SpawnChunk()
	{
		if (m_chunksLeftInSet <= 0)
		{
			if (m_currentChunkSet.nextChunkSets.Count > 0)
			{
				m_currentChunkSet = m_currentChunkSet.nextChunkSets[UnityEngine.Random.Range(0, m_currentChunkSet.nextChunkSets.Count)];
			}
			m_chunksLeftInSet = m_currentChunkSet.chunkCount;
		}
		m_chunksLeftInSet--;

		TerrainChunk prefab = m_currentChunkSet.chunks[UnityEngine.Random.Range(0, m_currentChunkSet.chunks.Count)];
		TerrainChunk chunk = Instantiate(prefab, m_nextChunkPosition, Quaternion.identity);
		chunk.transform.parent = transform;
		m_chunks.Add(chunk);
		m_nextChunkPosition += (Vector3)prefab.endPoint;

		chunk.SpawnObjects();
	}

	private void UpdateOrigin()
	{
		if (originShiftDistance <= 0f || !Player.Instance)
		{
			return;
		}

		Vector3 playerPosition = Player.Instance.transform.position;
		if (Mathf.Abs(playerPosition.x) < originShiftDistance && Mathf.Abs(playerPosition.y) < originShiftDistance)
		{
			return;
		}

		Vector3 offset = new Vector3(-playerPosition.x, -playerPosition.y, 0f);
		transform.position += offset;
		m_nextChunkPosition += offset;
		PlayerManager.MovePlayers(offset);

		if (OriginChanged != null)
		{
			OriginChanged(offset);
		}
	}

	//--- MonoBehaviour ---
	private void Awake()
	{
		Instance = this;
		m_initialPosition = transform.position;
	}

	private void Start()
	{
		StartTerrain();
	}

	private void LateUpdate()
	{
		UpdateTerrain();
		UpdateOrigin();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (Unloaded != null)
		{
			Unloaded();
		}
	}
}
