// Part of the Unity stand-in: finds and calls script messages (Awake, Update, SendMessage targets...) by
// reflection, on any access level, the most derived declaration first. Exceptions are logged, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Per type and name: the method without parameters and the one with one parameter.
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		private static MethodInfo[] Lookup(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_cache.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo[]>();
				s_cache[type] = byName;
			}
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) { return found; }
			found = new MethodInfo[2];
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) { continue; }
					int count = m.GetParameters().Length;
					if (count < 2 && found[count] == null) { found[count] = m; }
				}
			}
			byName[name] = found;
			return found;
		}

		private static bool IsEngineBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Behaviour)
				|| t == typeof(Component) || t == typeof(Object) || t == typeof(object);
		}

		// Calls a message without arguments; a coroutine message (IEnumerator) is started as a coroutine.
		internal static bool Call(Object target, string name)
		{
			MethodInfo m = Lookup(target.GetType(), name)[0];
			if (m == null) { return false; }
			Run(target, m, null);
			return true;
		}

		// Calls a message that takes one argument (OnApplicationPause(bool) and the like), or none.
		internal static bool Call(Object target, string name, object arg)
		{
			MethodInfo[] ms = Lookup(target.GetType(), name);
			if (ms[1] != null) { Run(target, ms[1], new object[] { Argument(ms[1], arg) }); return true; }
			if (ms[0] != null) { Run(target, ms[0], null); return true; }
			return false;
		}

		internal static object CallForResult(Object target, string name, object arg)
		{
			MethodInfo[] ms = Lookup(target.GetType(), name);
			MethodInfo m = (arg != null && ms[1] != null) || ms[0] == null ? ms[1] : ms[0];
			if (m == null) { return null; }
			object[] args = m.GetParameters().Length == 1 ? new object[] { Argument(m, arg) } : null;
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		// SendMessage: every script on an active object that has the method.
		internal static void Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) { return; }
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_destroyed) { continue; }
				MethodInfo[] ms = Lookup(c.GetType(), name);
				if (ms[1] != null && (value != null || ms[0] == null))
				{
					Run(c, ms[1], new object[] { Argument(ms[1], value) });
				}
				else if (ms[0] != null)
				{
					Run(c, ms[0], null);
				}
			}
		}

		private static object Argument(MethodInfo m, object value)
		{
			Type type = m.GetParameters()[0].ParameterType;
			if (value == null && type.IsValueType) { return Activator.CreateInstance(type); }
			return value;
		}

		private static void Run(Object target, MethodInfo m, object[] args)
		{
			object result;
			try
			{
				result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			if (routine != null && (object)mb != null)
			{
				Engine.StartCoroutine(mb, routine);
			}
		}
	}
}
