// Stand-in for Unity's Object: identity, names, Destroy at the end of the frame, Instantiate, Find.
// A destroyed object equals null and converts to false, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Object also has GetInstanceID, DestroyImmediate, FindObjectsOfType and Instantiate
	/// overloads that take a parent Transform. None of these exist in this stub.
	/// </summary>
	public class Object
	{
		private static int s_nextInstanceId;

		[NonSerialized] internal int m_instanceId;
		[NonSerialized] internal bool m_destroyed;
		[NonSerialized] internal bool m_destroyPending;
		[NonSerialized] private string m_name = string.Empty;

		public Object()
		{
			m_instanceId = ++s_nextInstanceId;
		}

		internal void AssignNewInstanceId()
		{
			m_instanceId = ++s_nextInstanceId;
			m_destroyed = false;
			m_destroyPending = false;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override int GetHashCode() { return m_instanceId; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) { return false; }
			return Compare(this, o);
		}

		private static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }

		private static bool Compare(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull && bNull) { return true; }
			if (aNull || bNull) { return false; }
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b) { return Compare(a, b); }
		public static bool operator !=(Object a, Object b) { return !Compare(a, b); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		//---------------------------------------------------------------------
		// Destroy
		//---------------------------------------------------------------------
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) { return; }
			Engine.QueueDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component) { go = ((Component)target).gameObject; }
			if (IsNull(go)) { return; }
			go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}

		//---------------------------------------------------------------------
		// Instantiate
		//---------------------------------------------------------------------
		public static Object Instantiate(Object original)
		{
			return Serialization.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Serialization.Instantiate(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		//---------------------------------------------------------------------
		// Find (active scene objects; ScriptableObjects that are alive)
		//---------------------------------------------------------------------
		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = new List<Object>();
			Engine.FindObjects(type, found);
			return found.Count > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
