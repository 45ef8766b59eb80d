// Stand-in for Unity's renderers, materials, shaders and gizmos: values are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool m_enabled = true;
		private Material m_sharedMaterial;
		[NonSerialized] private bool m_materialIsInstance;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		// Nothing is drawn, so there is no mesh: the bounds are the object's position.
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// As in Unity, the first use of material gives this renderer its own copy of the shared material.
		public Material material
		{
			// Material has no setter here and there is no sharedMaterial property. Unity's
			// Renderer has both.
			get
			{
				if (!m_materialIsInstance)
				{
					m_sharedMaterial = (object)m_sharedMaterial != null ? new Material(m_sharedMaterial) : new Material((Shader)null);
					m_materialIsInstance = true;
				}
				return m_sharedMaterial;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		private Color m_color = Color.white;

		public Color color { get { return m_color; } set { m_color = value; } }
	}

	//-------------------------------------------------------------------------
	public sealed class Shader : Object
	{
	}

	public class Material : Object
	{
		private const string MainTex = "_MainTex";

		private Dictionary<string, object> m_properties = new Dictionary<string, object>();

		/// <summary>
		/// The shader argument is ignored and not kept. Unity's Material stores it and exposes it
		/// through its shader property.
		/// </summary>
		public Material(Shader shader)
		{
		}

		public Material(Material source)
		{
			m_properties = new Dictionary<string, object>(source.m_properties);
			name = source.name;
		}

		public Texture mainTexture { get { return GetTexture(MainTex); } set { SetTexture(MainTex, value); } }
		public Vector2 mainTextureOffset { get { return Get(MainTex + ".offset", Vector2.zero); } set { m_properties[MainTex + ".offset"] = value; } }
		public Vector2 mainTextureScale { get { return Get(MainTex + ".scale", Vector2.one); } set { m_properties[MainTex + ".scale"] = value; } }

		private T Get<T>(string key, T defaultValue)
		{
			object value;
			return m_properties.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}

		public void SetTexture(string propertyName, Texture texture) { m_properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetFloat(string propertyName, float value) { m_properties[propertyName] = value; }
	}

	//-------------------------------------------------------------------------
	public static class Gizmos
	{
		public static Color color { get; set; }
		/// <summary>
		/// Until it is set, matrix is all zeros here rather than identity, which is Unity's default
		/// for Gizmos.matrix.
		/// </summary>
		public static Matrix4x4 matrix { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
