// Stand-in for Unity's Transform: the hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_parent;
		[NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
		[NonSerialized] internal Vector3 m_localPosition;
		[NonSerialized] internal Quaternion m_localRotation = Quaternion.identity;
		[NonSerialized] internal Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		//---------------------------------------------------------------------
		// Local and world values
		//---------------------------------------------------------------------
		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 position
		{
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return (object)m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		//---------------------------------------------------------------------
		// Conversions
		//---------------------------------------------------------------------
		public Vector3 TransformPoint(Vector3 position)
		{
			for (Transform t = this; (object)t != null; t = t.m_parent)
			{
				position = t.m_localRotation * Vector3.Scale(position, t.m_localScale) + t.m_localPosition;
			}
			return position;
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			if ((object)m_parent != null) { position = m_parent.InverseTransformPoint(position); }
			return Vector3.Scale(Quaternion.Inverse(m_localRotation) * (position - m_localPosition), InverseScale(m_localScale));
		}

		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		private static Vector3 InverseScale(Vector3 s)
		{
			return new Vector3(s.x != 0f ? 1f / s.x : 0f, s.y != 0f ? 1f / s.y : 0f, s.z != 0f ? 1f / s.z : 0f);
		}

		//---------------------------------------------------------------------
		// Hierarchy
		//---------------------------------------------------------------------
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent != null && parent.m_destroyed) { parent = null; }
			if ((object)parent == (object)m_parent) { return; }
			if ((object)parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("SetParent: " + name + " can't be a child of its own child " + parent.name);
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			Attach(parent);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				localScale = (object)parent == null ? worldScale : Vector3.Scale(worldScale, InverseScale(parent.lossyScale));
			}
			Engine.RefreshHierarchy(m_gameObject);
		}

		// Moves this transform under parent (or to the roots) without touching its local values.
		internal void Attach(Transform parent)
		{
			if ((object)m_parent != null) { m_parent.m_children.Remove(this); }
			else { Engine.RemoveRoot(m_gameObject); }
			m_parent = parent;
			if ((object)parent != null) { parent.m_children.Add(this); }
			else { Engine.AddRoot(m_gameObject); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_parent != null) { t = t.m_parent; }
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index) { return m_children[index]; }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform child in t.m_children)
				{
					if (child.name == part) { found = child; break; }
				}
				if ((object)found == null) { return null; }
				t = found;
			}
			return t;
		}

		internal bool IsChildOf(Transform parent)
		{
			for (Transform t = this; (object)t != null; t = t.m_parent)
			{
				if ((object)t == (object)parent) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Iterates a snapshot of the children, so a child moved to another parent during a foreach
		/// is still visited and none is skipped; Unity's enumerator reads the live list by index,
		/// where removing a child shifts the rest and the next one is skipped.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}
	}
}
