using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A list of elements made from one prefab under this object, laid out one after another, spacing
/// apart: to the right when horizontal, otherwise downwards.
/// </summary>
public class GUIElementList : MonoBehaviour
{
	public GameObject elementPrefab;
	public bool horizontal;
	public float spacing = 100f;

	private List<GameObject> m_elements = new List<GameObject>();

	//--- Properties ---
	public int ElementCount { get { return m_elements.Count; } }

	/// <summary>
	/// Where the next element would go: the laid out extent, x growing right or y growing down
	/// (negative).
	/// </summary>
	public Vector2 AccumulatedSizeOffset { get { return GetElementOffset(m_elements.Count); } }

	//--- Methods ---
	public T AddElement<T>() where T : Component
	{
		GameObject element = CreateElement();
		T component = element.GetComponent<T>();
		if (!component)
		{
			component = element.AddComponent<T>();
		}
		return component;
	}

	public T GetElementAt<T>(int index) where T : Component
	{
		return m_elements[index].GetComponent<T>();
	}

	public T FindElement<T>(Predicate<T> match) where T : Component
	{
		int index = FindElementIndex(match);
		return (index >= 0) ? GetElementAt<T>(index) : null;
	}

	public int FindElementIndex<T>(Predicate<T> match) where T : Component
	{
		for (int i = 0; i < m_elements.Count; i++)
		{
			T element = m_elements[i].GetComponent<T>();
			if (element && match(element))
			{
				return i;
			}
		}
		return -1;
	}

	public void ForEachElement<T>(Action<T> action) where T : Component
	{
		for (int i = 0; i < m_elements.Count; i++)
		{
			T element = m_elements[i].GetComponent<T>();
			if (element)
			{
				action(element);
			}
		}
	}

	public void RemoveElementAt(int index)
	{
		Destroy(m_elements[index]);
		m_elements.RemoveAt(index);
	}

	public void RemoveElement<T>(Predicate<T> match) where T : Component
	{
		int index = FindElementIndex(match);
		if (index >= 0)
		{
			RemoveElementAt(index);
		}
	}

	/// <summary>
	/// Returns the number removed.
	/// </summary>
	public int RemoveAllElements<T>(Predicate<T> match) where T : Component
	{
		int count = 0;
		for (int i = m_elements.Count - 1; i >= 0; i--)
		{
			T element = m_elements[i].GetComponent<T>();
			if (element && match(element))
			{
				RemoveElementAt(i);
				count++;
			}
		}
		return count;
	}

	public void ClearElements()
	{
		for (int i = 0; i < m_elements.Count; i++)
		{
			Destroy(m_elements[i]);
		}
		m_elements.Clear();
	}

	/// <summary>
	/// Adds or removes elements at the end until there are count of them.
	/// </summary>
	public void Resize(int count)
	{
		while (m_elements.Count > count)
		{
			RemoveElementAt(m_elements.Count - 1);
		}
		while (m_elements.Count < count)
		{
			CreateElement();
		}
	}

	public void SortElements<T>(Comparison<T> comparison) where T : Component
	{
		m_elements.Sort((a, b) => comparison(a.GetComponent<T>(), b.GetComponent<T>()));
	}

	public void ReverseElements()
	{
		m_elements.Reverse();
	}

	public void UpdateElementPositions()
	{
		for (int i = 0; i < m_elements.Count; i++)
		{
			m_elements[i].transform.localPosition = GetElementOffset(i);
		}
	}

	private GameObject CreateElement()
	{
		GameObject element = Instantiate(elementPrefab);
		element.transform.parent = transform;
		element.transform.localPosition = GetElementOffset(m_elements.Count);
		element.transform.localRotation = Quaternion.identity;
		element.transform.localScale = Vector3.one;
		element.SetActive(true);
		m_elements.Add(element);
		return element;
	}

	private Vector2 GetElementOffset(int index)
	{
		return horizontal ? new Vector2(index * spacing, 0f) : new Vector2(0f, -index * spacing);
	}
}
