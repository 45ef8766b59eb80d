// Stand-in for Unity's Component and Behaviour: a part of a GameObject, forwarding to it; enabled state.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_gameObject;
		[NonSerialized] internal bool m_awakened;
		[NonSerialized] internal bool m_live;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return (object)m_gameObject == null ? null : m_gameObject.m_transform; } }

		internal override string GetName() { return (object)m_gameObject == null ? base.GetName() : m_gameObject.name; }

		internal override void SetName(string value)
		{
			if ((object)m_gameObject == null) { base.SetName(value); }
			else { m_gameObject.name = value; }
		}

		// Lifecycle points the engine calls; MonoBehaviour turns them into the script's messages.
		internal virtual bool EngineEnabled { get { return true; } }
		internal virtual void EngineAwake() { }
		internal virtual void EngineEnable() { }
		internal virtual void EngineDisable() { }
		internal virtual void EngineDestroy() { }
		internal virtual void EngineRegister(bool add) { }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
	}

	//-------------------------------------------------------------------------
	public class Behaviour : Component
	{
		[NonSerialized] internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) { return; }
				m_enabled = value;
				Engine.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && (object)m_gameObject != null && m_gameObject.activeInHierarchy; } }

		internal override bool EngineEnabled { get { return m_enabled; } }
	}
}
