// Stand-in for NGUI's EventDelegate: a callback wired in the scene, a method of a behaviour given
// by name (called with no arguments).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	MonoBehaviour m_target;
	string m_methodName;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_target = target;
		m_methodName = methodName;
	}

	/// <summary>Calls each callback whose behaviour is alive and enabled.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		foreach (var del in list.ToArray())
		{
			if (del == null || !del.m_target || !del.m_target.enabled)
				continue;
			MethodInfo method = null;
			for (var type = del.m_target.GetType(); type != null && method == null; type = type.BaseType)
				method = type.GetMethod(del.m_methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
			if (method == null)
				throw new System.MissingMethodException(del.m_target.GetType().Name, del.m_methodName);
			method.Invoke(del.m_target, null);
		}
	}
}
