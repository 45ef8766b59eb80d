using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List helpers that work on arrays and lists alike.
/// </summary>
public static class ListUtils
{
	/// <summary>
	/// The first match, or default(T) when there is none.
	/// </summary>
	public static T Find<T>(IList<T> list, Predicate<T> match)
	{
		for (int i = 0; i < list.Count; i ++)
		{
			if (match(list[i]))
				return list[i];
		}
		return default(T);
	}

	public static int Count<T>(IEnumerable<T> list, Predicate<T> match)
	{
		int count = 0;
		foreach (T item in list)
		{
			if (match(item))
			{
				count ++;
			}
		}
		return count;
	}

	public static bool Contains<T>(IList<T> list, T item)
	{
		return list.IndexOf(item) >= 0;
	}

	public static void ForEach<T>(IList<T> list, Action<T> action)
	{
		for (int i = 0; i < list.Count; i ++)
		{
			action(list[i]);
		}
	}

	/// <summary>
	/// Adds the items that the list does not hold yet, in their order.
	/// </summary>
	public static void AddRangeUnique<T>(List<T> list, IEnumerable<T> items)
	{
		foreach (T item in items)
		{
			if (!list.Contains(item))
			{
				list.Add(item);
			}
		}
	}

	public static void Shuffle<T>(IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i --)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	/// <summary>
	/// Removes the matches in place, keeping the order of the rest. The predicate sees every item
	/// once, first to last. Returns the number removed.
	/// </summary>
	public static int RemoveAllNoAlloc<T>(List<T> list, Predicate<T> match)
	{
		int kept = 0;
		for (int i = 0; i < list.Count; i ++)
		{
			T item = list[i];
			if (!match(item))
			{
				list[kept ++] = item;
			}
		}

		int removed = list.Count - kept;
		if (removed > 0)
		{
			list.RemoveRange(kept, removed);
		}
		return removed;
	}
}
