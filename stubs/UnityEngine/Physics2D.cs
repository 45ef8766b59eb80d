// Stand-in for Unity's 2D physics: ray casts against the 2D colliders in the scene (triggers too); bodies
// move by their velocity under gravity. There is no contact solver and no collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D
	{
		/// <summary>
		/// Only Impulse is defined. Unity's ForceMode2D also has Force, with the value 0.
		/// </summary>
		Impulse = 1
	}

	public struct RaycastHit2D
	{
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public Collider2D collider { get; internal set; }
		public Rigidbody2D rigidbody { get { return (object)collider != null ? collider.attachedRigidbody : null; } }
	}

	//-------------------------------------------------------------------------
	public class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> s_all = new List<Collider2D>();

		private bool m_isTrigger;

		public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		internal override void EngineRegister(bool add)
		{
			if (add) { s_all.Add(this); }
			else { Engine.RemoveRef(s_all, this); }
		}

		// The outline in world space, as a line through the points.
		internal virtual List<Vector2> Outline() { return new List<Vector2>(); }

		// The nearest crossing of the ray (a unit direction) with this collider within the distance.
		internal virtual bool Raycast(Vector2 origin, Vector2 dir, float distance, out float t, out Vector2 normal)
		{
			t = float.PositiveInfinity;
			normal = Vector2.zero;
			List<Vector2> outline = Outline();
			for (int i = 0; i + 1 < outline.Count; i++)
			{
				float s;
				if (RaySegment(origin, dir, outline[i], outline[i + 1], out s) && s <= distance && s < t)
				{
					t = s;
					Vector2 edge = outline[i + 1] - outline[i];
					normal = new Vector2(-edge.y, edge.x).normalized;
					if (Vector2.Dot(normal, dir) > 0f) { normal = -normal; }
				}
			}
			return t <= distance && t < float.PositiveInfinity;
		}

		private static bool RaySegment(Vector2 origin, Vector2 dir, Vector2 a, Vector2 b, out float t)
		{
			t = 0f;
			Vector2 e = b - a;
			float denom = dir.x * e.y - dir.y * e.x;
			if (Mathf.Abs(denom) < 1e-12f) { return false; }
			Vector2 w = a - origin;
			t = (w.x * e.y - w.y * e.x) / denom;
			float s = (w.x * dir.y - w.y * dir.x) / denom;
			return t >= 0f && s >= 0f && s <= 1f;
		}
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		private Vector2[] m_points = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		public Vector2[] points { get { return (Vector2[])m_points.Clone(); } set { m_points = (Vector2[])value.Clone(); } }

		internal override List<Vector2> Outline()
		{
			List<Vector2> outline = new List<Vector2>();
			foreach (Vector2 p in m_points) { outline.Add(transform.TransformPoint(p)); }
			return outline;
		}
	}

	//-------------------------------------------------------------------------
	public sealed class Rigidbody2D : Component
	{
		internal static readonly List<Rigidbody2D> s_all = new List<Rigidbody2D>();

		private Vector2 m_velocity;
		private float m_mass = 1f;
		private bool m_simulated = true;

		internal override void EngineRegister(bool add)
		{
			if (add) { s_all.Add(this); }
			else { Engine.RemoveRef(s_all, this); }
		}

		public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; } }
		/// <summary>
		/// Mass can only be read here. Unity's Rigidbody2D.mass can also be set.
		/// </summary>
		public float mass { get { return m_mass; } }
		public bool simulated { get { return m_simulated; } set { m_simulated = value; } }

		// Only impulses are given.
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			// The mode is ignored and every call acts as an impulse: force (2, 0) on mass 1 adds 2
			// to velocity.x at once. With ForceMode2D.Force, Unity instead applies the force over
			// the physics step.
			m_velocity += force / m_mass;
		}

		internal void Simulate(float dt)
		{
			if (!m_simulated || !gameObject.activeInHierarchy) { return; }
			// Full gravity is added to every simulated body. Unity's Rigidbody2D scales gravity by
			// gravityScale and also applies drag and body type, none of which exist here.
			m_velocity += Physics2D.gravity * dt;
			Vector3 p = transform.position;
			transform.position = new Vector3(p.x + m_velocity.x * dt, p.y + m_velocity.y * dt, p.z);
		}
	}

	//-------------------------------------------------------------------------
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>
		/// Gravity is fixed here and has no setter. Unity's Physics2D.gravity has the same default
		/// of (0, -9.81) but can be changed.
		/// </summary>
		public static Vector2 gravity { get { return new Vector2(0f, -9.81f); } }

		internal static void Reset()
		{
			Collider2D.s_all.Clear();
			Rigidbody2D.s_all.Clear();
		}

		internal static void Simulate(float dt)
		{
			foreach (Rigidbody2D body in Rigidbody2D.s_all.ToArray())
			{
				if (!body.m_destroyed) { body.Simulate(dt); }
			}
		}

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance)
		{
			return RaycastNonAlloc(origin, direction, results, distance, DefaultRaycastLayers, Mathf.NegativeInfinity, Mathf.Infinity);
		}

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
		{
			return RaycastNonAlloc(origin, direction, results, distance, layerMask, Mathf.NegativeInfinity, Mathf.Infinity);
		}

		// Hits sorted by distance, one per collider; colliders whose z is outside [minDepth, maxDepth] are skipped.
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, float minDepth, float maxDepth)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			Vector2 dir = direction.normalized;
			if (dir == Vector2.zero) { return 0; }
			foreach (Collider2D c in Collider2D.s_all)
			{
				if (c.m_destroyed || !c.enabled || !c.gameObject.activeInHierarchy) { continue; }
				if (((1 << c.gameObject.layer) & layerMask) == 0) { continue; }
				float z = c.transform.position.z;
				if (z < minDepth || z > maxDepth) { continue; }
				float t;
				Vector2 normal;
				if (c.Raycast(origin, dir, distance, out t, out normal))
				{
					RaycastHit2D hit = new RaycastHit2D();
					hit.point = origin + dir * t;
					hit.normal = normal;
					hit.distance = t;
					hit.collider = c;
					hits.Add(hit);
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			int count = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < count; i++) { results[i] = hits[i]; }
			return count;
		}
	}
}
