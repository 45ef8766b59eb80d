using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of effect prefabs. Spawn takes an idle copy of the prefab, or makes one;
/// Despawn puts a spawned copy away inactive. An object that did not come from Spawn is destroyed.
/// </summary>
public static class Pool
{
	private static Dictionary<GameObject, List<GameObject>> s_idleInstances = new Dictionary<GameObject, List<GameObject>>();
	private static Dictionary<GameObject, GameObject> s_prefabOfInstance = new Dictionary<GameObject, GameObject>();

	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		List<GameObject> idle;
		if (s_idleInstances.TryGetValue(prefab, out idle))
		{
			while (idle.Count > 0)
			{
				GameObject instance = idle[idle.Count - 1];
				idle.RemoveAt(idle.Count - 1);

				// Idle copies go with their scene
				if (instance)
				{
					instance.transform.position = position;
					instance.transform.rotation = rotation;
					instance.SetActive(true);
					return instance;
				}
				s_prefabOfInstance.Remove(instance);
			}
		}

		GameObject newInstance = Object.Instantiate(prefab, position, rotation);
		s_prefabOfInstance[newInstance] = prefab;
		return newInstance;
	}

	public static void Despawn(GameObject instance)
	{
		if (!instance)
			return;

		GameObject prefab;
		if (!s_prefabOfInstance.TryGetValue(instance, out prefab))
		{
			Object.Destroy(instance);
			return;
		}

		List<GameObject> idle;
		if (!s_idleInstances.TryGetValue(prefab, out idle))
		{
			idle = new List<GameObject>();
			s_idleInstances[prefab] = idle;
		}

		if (!idle.Contains(instance))
		{
			instance.SetActive(false);
			idle.Add(instance);
		}
	}

	public static void Despawn(Component instance)
	{
		if (instance)
		{
			Despawn(instance.gameObject);
		}
	}
}
