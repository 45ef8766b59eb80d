// Stand-in for Unity's Camera: settings kept; projections between world, viewport and screen computed from the
// camera's transform and settings; Render draws nothing (a target texture stays blank).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		private static readonly List<Camera> s_all = new List<Camera>();

		private float m_fieldOfView = 60f;
		private bool m_orthographic;
		private float m_orthographicSize = 5f;
		private Rect m_rect = new Rect(0f, 0f, 1f, 1f);
		private Color m_backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		private RenderTexture m_targetTexture;

		internal override void EngineRegister(bool add)
		{
			if (add) { s_all.Add(this); }
			else { Engine.RemoveRef(s_all, this); }
		}

		internal static void ResetAll() { s_all.Clear(); }

		public static Camera main
		{
			get
			{
				foreach (Camera c in s_all)
				{
					if (c.m_live && c.gameObject.tag == "MainCamera") { return c; }
				}
				return null;
			}
		}

		public float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
		public bool orthographic { get { return m_orthographic; } set { m_orthographic = value; } }
		public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
		public RenderTexture targetTexture { get { return m_targetTexture; } set { m_targetTexture = value; } }

		public Rect pixelRect
		{
			get
			{
				float w = (object)m_targetTexture != null ? m_targetTexture.width : Screen.width;
				float h = (object)m_targetTexture != null ? m_targetTexture.height : Screen.height;
				return new Rect(m_rect.x * w, m_rect.y * h, m_rect.width * w, m_rect.height * h);
			}
			set
			{
				float w = (object)m_targetTexture != null ? m_targetTexture.width : Screen.width;
				float h = (object)m_targetTexture != null ? m_targetTexture.height : Screen.height;
				m_rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		/// <summary>
		/// Recomputed from pixelRect on each read, and 1 when the height is zero. It is read-only
		/// here, whereas Unity's Camera.aspect can also be set.
		/// </summary>
		public float aspect
		{
			get
			{
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
		}

		public void Render()
		{
			if ((object)m_targetTexture != null) { m_targetTexture.m_clearColor = m_backgroundColor; }
		}

		//---------------------------------------------------------------------
		// Projections (the camera looks along its transform's forward; its scale is ignored)
		//---------------------------------------------------------------------

		// Half the visible width and height at a distance in front of the camera.
		private Vector2 HalfExtents(float distance)
		{
			float halfHeight = m_orthographic ? m_orthographicSize : distance * Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(local.z);
			return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

	}
}
