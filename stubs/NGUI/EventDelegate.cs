// Stand-in for NGUI's EventDelegate: a callback wired in the scene, either a delegate or a
// method of a behaviour given by name (called with no arguments).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	MonoBehaviour m_target;
	string m_methodName;
	Callback m_callback;

	public EventDelegate(Callback call)
	{
		m_callback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_target = target;
		m_methodName = methodName;
	}

	public MonoBehaviour target { get { return m_target; } }
	public string methodName { get { return m_methodName; } }

	/// <summary>A named method's behaviour must be alive and enabled.</summary>
	public bool isEnabled
	{
		get { return m_callback != null || (m_target && m_target.enabled); }
	}

	public void Execute()
	{
		if (m_callback != null)
		{
			m_callback();
			return;
		}
		if (!m_target)
			return;
		MethodInfo method = null;
		for (var type = m_target.GetType(); type != null && method == null; type = type.BaseType)
			method = type.GetMethod(m_methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
		if (method == null)
			throw new System.MissingMethodException(m_target.GetType().Name, m_methodName);
		method.Invoke(m_target, null);
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		foreach (var del in list.ToArray())
		{
			if (del != null && del.isEnabled)
				del.Execute();
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		var del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		Add(list, callback);
	}
}
