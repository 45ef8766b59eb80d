// Stand-in for Unity's GameObject: components, active state, tags and layers, messages, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_components = new List<Component>();
		[NonSerialized] internal Transform m_transform;
		[NonSerialized] internal bool m_activeSelf = true;
		[NonSerialized] internal bool m_dontDestroyOnLoad;
		[NonSerialized] internal string m_scene;
		[NonSerialized] private int m_layer;
		[NonSerialized] private string m_tag = "Untagged";

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// Building a copy or the host's holder: no scene registration until asked.
		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (register)
			{
				Engine.AddRoot(this);
			}
		}

		public Transform transform { get { return m_transform; } }

		public int layer
		{
			get { return m_layer; }
			// Any int is stored as the layer in this stub, unlike Unity, which accepts only layers
			// 0 to 31 and logs an error for a value outside that range.
			set { m_layer = value; }
		}

		public string tag
		{
			get { return m_tag; }
			// Any non-empty string becomes the tag here, and null or empty gives Untagged, unlike
			// Unity, which throws when the tag is not one defined in the project.
			set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf) { return false; }
				Transform parent = m_transform.m_parent;
				return (object)parent == null || parent.m_gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) { return; }
			m_activeSelf = value;
			Engine.RefreshHierarchy(this);
		}

		//---------------------------------------------------------------------
		// Components
		//---------------------------------------------------------------------
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform) || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: can't add a " + componentType.Name + " to " + name);
				return null;
			}
			// Only each attribute's first type is read and added here, whereas Unity's
			// RequireComponent can name up to three types and adds every one that is missing.
			foreach (object attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type required = ((RequireComponent)attribute).m_Type0;
				if (GetComponent(required) == null)
				{
					AddComponent(required);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			Serialization.ApplyDefaults(c);
			Engine.Register(c);
			Engine.RefreshComponent(c);
			return c;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return (object)c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponent(Type type)
		{
			for (int i = 0; i < m_components.Count; i++)
			{
				if (type.IsInstanceOfType(m_components[i])) { return m_components[i]; }
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return (object)c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) { return null; }
			Component c = GetComponent(type);
			if ((object)c != null) { return c; }
			foreach (Transform child in m_transform.m_children)
			{
				c = child.m_gameObject.GetComponentInChildren(type, includeInactive);
				if ((object)c != null) { return c; }
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			CollectInChildren(this, includeInactive, result);
			return result.ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
		{
			if (!includeInactive && !go.activeInHierarchy) { return; }
			foreach (Component c in go.m_components)
			{
				if (c is T) { results.Add((T)(object)c); }
			}
			foreach (Transform child in go.m_transform.m_children)
			{
				CollectInChildren(child.m_gameObject, includeInactive, results);
			}
		}

		public T GetComponentInParent<T>()
		{
			Component c = GetComponentInParent(typeof(T));
			return (object)c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; (object)t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy) { continue; }
				Component c = t.m_gameObject.GetComponent(type);
				if ((object)c != null) { return c; }
			}
			return null;
		}

		//---------------------------------------------------------------------
		// Messages
		//---------------------------------------------------------------------
		// Only DontRequireReceiver is ever asked for.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Send(this, methodName, value);
		}

		//---------------------------------------------------------------------
		// Find
		//---------------------------------------------------------------------
		public static GameObject Find(string name)
		{
			return Engine.FindByPath(name);
		}

	}
}
