// Blank stand-ins for the scene's links that the editor would have made: every null serialized reference of a
// game script gets a fresh object of the field's type, named after the field (a child object carrying that
// component, a child object, a prefab template, or an asset). Links to the scene's one screen, piece or manager
// of a type go to that one. Arrays and lists stay as they are; a GUIElementList gets an element prefab when
// its element script is known (ElementTypes).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class Placeholders
	{
		private const int MaxDepth = 3;
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Game objects that are data (set by the scene's data code or left empty), never made blank.
		private static readonly Type[] s_dataTypes = { typeof(Item), typeof(Reward), typeof(Challenge), typeof(Player), typeof(Threat) };

		private static List<Component> s_unique;

		/// <summary>
		/// The element script of each GUIElementList ("GUIScreen_Title.accountsList") or PrefabReference, for its prefab.
		/// </summary>
		public static readonly Dictionary<string, Type> ElementTypes = new Dictionary<string, Type>();

		/// <summary>
		/// The panel a widget sits in, where its script shows and hides it ("GUIScreen_GameDead.cancelButton" to
		/// "buyPopupTransition"): a field of the same script, or its list of transitions.
		/// </summary>
		public static readonly Dictionary<string, string> Panels = new Dictionary<string, string>();

		/// <summary>
		/// Fills the null links of every game script under the roots.
		/// </summary>
		public static void Fill(params GameObject[] roots)
		{
			List<Component> components = new List<Component>();
			foreach (GameObject root in roots)
			{
				components.AddRange(root.GetComponentsInChildren<Component>(true));
			}
			s_unique = components.FindAll(c => IsLinked(c.GetType()));
			foreach (Component component in components)
			{
				FillObject(component, component.gameObject, 0);
			}
		}

		private static void FillObject(object owner, GameObject host, int depth)
		{
			Type type = owner.GetType();
			if (type.Assembly != typeof(GUIScreen).Assembly || depth > MaxDepth)
			{
				return;
			}
			for (Type t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(Fields))
				{
					if (IsSerialized(field))
					{
						FillField(owner, field, host, depth);
					}
				}
			}
		}

		private static void FillField(object owner, FieldInfo field, GameObject host, int depth)
		{
			Type type = field.FieldType;
			object value = field.GetValue(owner);
			if (!typeof(UnityEngine.Object).IsAssignableFrom(type))
			{
				// A nested [Serializable] class: its links are the owner's.
				if (value != null && type.IsClass && !type.IsArray && !type.IsGenericType && type != typeof(string))
				{
					FillObject(value, host, depth + 1);
				}
				return;
			}
			if (value is UnityEngine.Object && (UnityEngine.Object)value)
			{
				return;
			}

			UnityEngine.Object placeholder = Make(owner, field, host, depth);
			if (placeholder)
			{
				field.SetValue(owner, placeholder);
			}
		}

		private static UnityEngine.Object Make(object owner, FieldInfo field, GameObject host, int depth)
		{
			Type type = field.FieldType;
			if (IsLinked(type))
			{
				Component found = s_unique.Find(c => type.IsInstanceOfType(c));
				return found && s_unique.FindAll(c => type.IsInstanceOfType(c)).Count == 1 ? found : null;
			}
			if (type.IsAbstract || Array.Exists(s_dataTypes, d => d.IsAssignableFrom(type)))
			{
				return null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				asset.name = field.Name;
				return asset;
			}
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				return null;
			}

			GameObject go;
			if (field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				go = EngineLoop.CreatePrefab(field.Name);
			}
			else
			{
				go = new GameObject(field.Name);
				go.transform.SetParent(ParentFor(owner, field, host, depth), false);
			}
			if (type == typeof(GameObject))
			{
				return go;
			}
			if (type == typeof(Transform))
			{
				return go.transform;
			}

			Component component = go.AddComponent(type);
			if (component is GUITransition)
			{
				// A transition a script links to is one it shows itself.
				((GUITransition)component).autoShow = false;
			}
			Type elementType;
			if ((component is GUIElementList || component is PrefabReference) && ElementTypes.TryGetValue(owner.GetType().Name + "." + field.Name, out elementType))
			{
				// The list's element (or the referenced prefab): a prefab with the element script and its widgets.
				GameObject element = EngineLoop.CreatePrefab(field.Name + "Element");
				FillObject(element.AddComponent(elementType), element, depth + 1);
				if (component is PrefabReference)
				{
					((PrefabReference)component).prefab = element;
				}
				else
				{
					((GUIElementList)component).elementPrefab = element;
				}
			}
			FillObject(component, go, depth + 1);
			return component;
		}

		// A widget sits in its panel (Panels), under a transition of the same name ("nextButton",
		// "nextButtonTransition"), or, a button, in a container of its name ("buyButton", "buyContainer").
		private static Transform ParentFor(object owner, FieldInfo field, GameObject host, int depth)
		{
			string panel;
			Panels.TryGetValue(owner.GetType().Name + "." + field.Name, out panel);
			string container = field.Name.EndsWith("Button") ? field.Name.Substring(0, field.Name.Length - 6) + "Container" : null;
			foreach (string name in new string[] { panel, field.Name + "Transition", container })
			{
				FieldInfo parent = name != null ? owner.GetType().GetField(name) : null;
				if (parent != null && (parent.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(parent.FieldType) || parent.FieldType == typeof(GUITransition[])))
				{
					FillField(owner, parent, host, depth);
					object linked = parent.GetValue(owner);
					// A list of transitions the scene made: the first holds the widgets.
					GUITransition[] transitions = linked as GUITransition[];
					linked = transitions != null && transitions.Length > 0 ? transitions[0] : linked;
					Transform transform = linked is GameObject ? ((GameObject)linked).transform : linked is Component ? ((Component)linked).transform : null;
					if (transform)
					{
						return transform;
					}
				}
			}
			return host.transform;
		}

		private static bool IsLinked(Type type)
		{
			return typeof(GUIScreen).IsAssignableFrom(type) || typeof(GUIPiece).IsAssignableFrom(type) || type == typeof(UICamera)
				|| type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) != null
				|| type.GetField("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) != null;
		}

		private static bool IsSerialized(FieldInfo field)
		{
			return (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsLiteral
				&& !field.IsDefined(typeof(NonSerializedAttribute), false);
		}
	}
}
