using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A piece of a location's ground with its colliders. It starts at its own position and ends at
/// endPoint (local), where the next chunk begins, and spawns its objects when placed.
/// </summary>
public class TerrainChunk : MonoBehaviour
{
	[Serializable]
	public class SpawnSettings
	{
		public List<string> challengeFlags = new List<string>();
		public List<SpawnParams> spawnParams = new List<SpawnParams>();
	}

	public Vector2 endPoint = new Vector2(100f, -30f);
	public SpawnSettings spawnSettings = new SpawnSettings();

	public float EndX
	{
		get { return transform.position.x + endPoint.x; }
	}

	/// <summary>
	/// Places the spawn rows on the ground under them; a row whose prefab the collectable manager
	/// holds back, or of power-ups outside a match that has them, is skipped.
	/// </summary>
	public void SpawnObjects()
	{
		foreach (SpawnParams spawn in spawnSettings.spawnParams)
		{
			if (!spawn.prefab || (spawn.prefab.GetComponent<PowerupPickup>() && !PowerupPickup.CanSpawn) || UnityEngine.Random.value > spawn.chance)
			{
				continue;
			}
			if (Singleton<CollectableManager>.Instance && !Singleton<CollectableManager>.Instance.CanSpawn(spawn.prefab.name))
			{
				continue;
			}

			for (int i = 0; i < spawn.count; i++)
			{
				float x = transform.position.x + spawn.offset.x + i * spawn.spacing;
				float y = transform.position.y;
				Singleton<PhysicsManager>.Instance.GetGroundHeight(x, ref y);
				GameObject instance = Instantiate(spawn.prefab, new Vector3(x, y + spawn.offset.y, 0f), Quaternion.identity);
				instance.transform.parent = transform;
			}
		}
	}
}
