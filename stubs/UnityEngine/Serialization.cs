// Part of the Unity stand-in: serialized fields as Unity sees them. AddComponent gives them Unity's defaults;
// Instantiate copies them into a deep copy of the object, its children and components, with references
// inside the copy pointing into the copy.
// Game scripts: public (or [SerializeField]) fields of serializable types, not [NonSerialized], not readonly.
// Stand-ins in this library copy all their instance fields except [NonSerialized] ones and delegates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private const int MaxDepth = 10;

		private static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, FieldInfo[]> s_copied = new Dictionary<Type, FieldInfo[]>();

		private static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

		private static bool IsEngineBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Behaviour) || t == typeof(Component)
				|| t == typeof(Transform) || t == typeof(Object) || t == typeof(object) || t == typeof(ValueType);
		}

		private static bool IsNonSerialized(FieldInfo f) { return f.IsDefined(typeof(NonSerializedAttribute), false); }

		private static bool IsSerializedField(FieldInfo f)
		{
			if (IsNonSerialized(f) || f.IsInitOnly || f.IsLiteral) { return false; }
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) { return false; }
			return IsSerializableType(f.FieldType, true);
		}

		private static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) { return true; }
			if (typeof(Object).IsAssignableFrom(t)) { return true; }
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) { return false; }
			if (t.IsArray)
			{
				return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			}
			if (t.Assembly == typeof(object).Assembly || t.IsGenericType || t.IsAbstract) { return false; }
			if (t.IsValueType) { return IsStandIn(t) || t.IsDefined(typeof(SerializableAttribute), false); }
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		private static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (s_serialized.TryGetValue(type, out fields)) { return fields; }
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (IsSerializedField(f)) { list.Add(f); }
				}
			}
			fields = list.ToArray();
			s_serialized[type] = fields;
			return fields;
		}

		private static FieldInfo[] CopiedFields(Type type)
		{
			FieldInfo[] fields;
			if (s_copied.TryGetValue(type, out fields)) { return fields; }
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (IsStandIn(t))
					{
						if (!IsNonSerialized(f) && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)) { list.Add(f); }
					}
					else if (IsSerializedField(f))
					{
						list.Add(f);
					}
				}
			}
			fields = list.ToArray();
			s_copied[type] = fields;
			return fields;
		}

		//---------------------------------------------------------------------
		// Defaults
		//---------------------------------------------------------------------
		internal static void ApplyDefaults(object target) { ApplyDefaults(target, 0); }

		private static void ApplyDefaults(object target, int depth)
		{
			if (depth > MaxDepth) { return; }
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				Type t = f.FieldType;
				if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) { continue; }
				object value = f.GetValue(target);
				if (value == null)
				{
					if (t == typeof(string)) { value = string.Empty; }
					else if (t.IsArray) { value = Array.CreateInstance(t.GetElementType(), 0); }
					else { value = Create(t); }
					f.SetValue(target, value);
				}
				if (!t.IsArray && !(value is IList) && !(value is string))
				{
					ApplyDefaults(value, depth + 1);
				}
			}
		}

		private static object Create(Type t)
		{
			if (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null || t.GetConstructor(Declared, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(t, true);
			}
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		//---------------------------------------------------------------------
		// Instantiate
		//---------------------------------------------------------------------
		// A copy at the root, where the original is in the world or at the given pose.
		internal static Object Instantiate(Object original, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component) { source = ((Component)original).m_gameObject; }
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			if ((object)source == null)
			{
				return CloneAsset(original, map);
			}

			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject copy = CloneTree(source, map, pairs);
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				CopyFields(pair.Key, pair.Value, map, 0);
				Behaviour from = pair.Key as Behaviour;
				if ((object)from != null) { ((Behaviour)pair.Value).m_enabled = from.m_enabled; }
				ApplyDefaults(pair.Value);
			}
			copy.name = source.name + "(Clone)";

			Transform ct = copy.m_transform;
			Engine.AddRoot(copy);
			ct.m_localPosition = hasPose ? position : source.m_transform.position;
			ct.m_localRotation = hasPose ? rotation : source.m_transform.rotation;
			foreach (KeyValuePair<Component, Component> pair in pairs) { Engine.Register(pair.Value); }
			Engine.RefreshHierarchy(copy);

			Object result;
			return map.TryGetValue(original, out result) ? result : copy;
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.m_activeSelf = source.m_activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			Transform st = source.m_transform;
			Transform ct = copy.m_transform;
			map[st] = ct;
			ct.m_localPosition = st.m_localPosition;
			ct.m_localRotation = st.m_localRotation;
			ct.m_localScale = st.m_localScale;
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed) { continue; }
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.m_gameObject = copy;
				copy.m_components.Add(cc);
				map[c] = cc;
				pairs.Add(new KeyValuePair<Component, Component>(c, cc));
			}
			foreach (Transform child in st.m_children)
			{
				if (child.m_gameObject.m_destroyed) { continue; }
				GameObject childCopy = CloneTree(child.m_gameObject, map, pairs);
				childCopy.m_transform.m_parent = ct;
				ct.m_children.Add(childCopy.m_transform);
			}
			return copy;
		}

		private static Object CloneAsset(Object original, Dictionary<Object, Object> map)
		{
			Object copy = (Object)Create(original.GetType());
			copy.AssignNewInstanceId();
			map[original] = copy;
			CopyFields(original, copy, map, 0);
			copy.name = original.name + "(Clone)";
			ScriptableObject so = copy as ScriptableObject;
			if ((object)so != null)
			{
				ApplyDefaults(so);
				so.EngineCreated();
			}
			return copy;
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in CopiedFields(to.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) { return null; }
			Object o = value as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || depth > MaxDepth) { return value; }
			Array array = value as Array;
			if (array != null)
			{
				if (t.GetArrayRank() != 1) { return value; }
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) { copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i); }
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList copy = (IList)Activator.CreateInstance(t, list.Count);
				foreach (object item in list) { copy.Add(CopyValue(item, map, depth + 1)); }
				return copy;
			}
			if (t.Assembly == typeof(object).Assembly) { return value; }
			if (IsStandIn(t) && t.IsValueType) { return value; }
			if (IsStandIn(t) || t.IsDefined(typeof(SerializableAttribute), false))
			{
				// A value type is copied as a new box whose fields are replaced in place.
				object copy = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : Create(t);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return value;
		}

		private sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
		}
	}
}
