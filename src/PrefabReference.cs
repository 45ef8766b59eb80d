using UnityEngine;

/// <summary>
/// Stands in the layout for a prefab: the first GetInstance makes the copy, as a child here, and
/// later calls return the same copy.
/// </summary>
public class PrefabReference : MonoBehaviour
{
	public GameObject prefab;

	private GameObject m_instance;

	public T GetInstance<T>() where T : Component
	{
		if (!m_instance)
		{
			m_instance = TransformUtils.Instantiate(prefab, transform);
			m_instance.name = prefab.name;
		}
		return m_instance.GetComponent<T>();
	}
}
