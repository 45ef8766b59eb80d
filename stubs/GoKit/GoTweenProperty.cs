// Part of the GoKit stand-in: one tweened member of a target, reached by reflection (field or
// property), interpolating float, int, Vector2, Vector3, Color or Quaternion values.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// On the tween's first advance, Prepare finds the member up the type's base chain (property before
/// field, cached per type, misses too), reads its value and fixes start and end, a relative value
/// offsetting the current one; Apply then sets start + (end − start) × t, ints rounded, quaternions
/// normalised along the shorter arc.
/// </summary>
internal class GoTweenProperty
{
	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	static Dictionary<Type, Dictionary<string, MemberInfo>> s_members = new Dictionary<Type, Dictionary<string, MemberInfo>>();

	string m_member;
	object m_value;
	bool m_isRelative;

	MemberInfo m_info;
	object m_start;
	object m_end;

	public GoTweenProperty(string member, object value, bool isRelative)
	{
		m_member = member;
		m_value = value;
		m_isRelative = isRelative;
	}

	/// <summary>Reads the current value as the start; a from-tween starts at the given value instead.</summary>
	public void Prepare(object target, bool isFrom)
	{
		m_info = Find(target.GetType(), m_member);
		if (m_info == null)
			throw new MissingMemberException(target.GetType().Name, m_member);

		object current = Get(target);
		object given = m_isRelative ? Offset(current, m_value) : m_value;
		m_start = isFrom ? given : current;
		m_end = isFrom ? current : given;
	}

	public void Apply(object target, float t)
	{
		Set(target, Interpolate(m_start, m_end, t));
	}

	//---------------------------------------------------------------------------

	object Offset(object a, object b)
	{
		if (a is float) return (float)a + Convert.ToSingle(b);
		if (a is int) return (int)a + Convert.ToInt32(b);
		if (a is Vector3) { Vector3 x = (Vector3)a, y = (Vector3)b; return new Vector3(x.x + y.x, x.y + y.y, x.z + y.z); }
		if (a is Vector2) { Vector2 x = (Vector2)a, y = (Vector2)b; return new Vector2(x.x + y.x, x.y + y.y); }
		if (a is Color) { Color x = (Color)a, y = (Color)b; return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
		if (a is Quaternion) return (Quaternion)a * (Quaternion)b;
		throw new NotSupportedException("GoKit cannot tween " + a.GetType().Name);
	}

	object Interpolate(object a, object b, float t)
	{
		if (a is float) return (float)a + (Convert.ToSingle(b) - (float)a) * t;
		if (a is int) return (int)Math.Round((int)a + (Convert.ToInt32(b) - (int)a) * t);
		if (a is Vector3) { Vector3 x = (Vector3)a, y = (Vector3)b; return new Vector3(x.x + (y.x - x.x) * t, x.y + (y.y - x.y) * t, x.z + (y.z - x.z) * t); }
		if (a is Vector2) { Vector2 x = (Vector2)a, y = (Vector2)b; return new Vector2(x.x + (y.x - x.x) * t, x.y + (y.y - x.y) * t); }
		if (a is Color) { Color x = (Color)a, y = (Color)b; return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
		if (a is Quaternion) return Nlerp((Quaternion)a, (Quaternion)b, t);
		throw new NotSupportedException("GoKit cannot tween " + a.GetType().Name);
	}

	// Normalised interpolation along the shorter arc; unclamped so that overshooting eases overshoot.
	static Quaternion Nlerp(Quaternion a, Quaternion b, float t)
	{
		float sign = (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) < 0f ? -1f : 1f;
		float x = a.x + (sign * b.x - a.x) * t;
		float y = a.y + (sign * b.y - a.y) * t;
		float z = a.z + (sign * b.z - a.z) * t;
		float w = a.w + (sign * b.w - a.w) * t;
		float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
		if (length < 1e-6f) return b;
		return new Quaternion(x / length, y / length, z / length, w / length);
	}

	object Get(object target)
	{
		var p = m_info as PropertyInfo;
		return p != null ? p.GetValue(target, null) : ((FieldInfo)m_info).GetValue(target);
	}

	void Set(object target, object value)
	{
		var p = m_info as PropertyInfo;
		if (p != null) p.SetValue(target, value, null);
		else ((FieldInfo)m_info).SetValue(target, value);
	}

	static MemberInfo Find(Type type, string name)
	{
		Dictionary<string, MemberInfo> members;
		if (!s_members.TryGetValue(type, out members))
		{
			members = new Dictionary<string, MemberInfo>();
			s_members[type] = members;
		}

		MemberInfo info;
		if (!members.TryGetValue(name, out info))
		{
			for (Type t = type; t != null && info == null; t = t.BaseType)
			{
				info = t.GetProperty(name, Flags | BindingFlags.DeclaredOnly);
				if (info == null) info = t.GetField(name, Flags | BindingFlags.DeclaredOnly);
			}
			members[name] = info;
		}
		return info;
	}
}
