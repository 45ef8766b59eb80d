/*
 * Wraps one model instance. Awake caches the Animator and the look-at node once. The animation
 * setters, SetAnimating, SendEvent and SetDecorationsEnabled then act on those, on this object's
 * components, or on the decoration targets. Look-at rotation is driven by
 * MainCamera.ModelLookAtUpdated, subscribed in OnEnable and removed in OnDisable, and is applied
 * only while SetLookAtEnabled is on. It is off until SetLookAtEnabled(true) is called.
 */
using System;
using UnityEngine;

/// <summary>
/// The shown instance of a model: finds its nodes by name, passes animation parameters to its
/// Animator, delivers model events to its components (OnModelEvent), switches decorations, and turns
/// its look-at node toward the main camera's look-at point while enabled.
/// </summary>
public class ModelMesh : MonoBehaviour
{
	[Serializable]
	public class ModelEvent
	{
		public string name;
	}

	[Serializable]
	public class Decoration
	{
		public GameObject target;
		public ModelDecorationCategoryMask category = ModelDecorationCategoryMask.Effects;
	}

	public Decoration[] decorations;
	public string lookAtNodeName = "head";

	private Animator m_animator;
	private Transform m_lookAtNode;
	private bool m_isLookAtEnabled;

	//--- Methods ---
	public Transform FindNode(string nodeName, bool recursive)
	{
		if (recursive)
		{
			// Includes inactive objects and this object itself, and returns the first match in
			// depth-first order; the non-recursive path checks only direct children.
			foreach (Transform node in GetComponentsInChildren<Transform>(true))
			{
				if (node.name == nodeName)
				{
					return node;
				}
			}
			return null;
		}

		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.name == nodeName)
			{
				return child;
			}
		}
		return null;
	}

	public void SetBool(string parameter, bool value)
	{
		// All parameter setters do nothing when this object has no Animator.
		if (m_animator)
		{
			m_animator.SetBool(parameter, value);
		}
	}

	public void SetFloat(string parameter, float value)
	{
		if (m_animator)
		{
			m_animator.SetFloat(parameter, value);
		}
	}

	public void SetInteger(string parameter, int value)
	{
		if (m_animator)
		{
			m_animator.SetInteger(parameter, value);
		}
	}

	public void SendEvent(ModelEvent modelEvent)
	{
		// SendMessage reaches only the components on this GameObject, not its children, and having
		// no receiver is not an error.
		SendMessage("OnModelEvent", modelEvent, SendMessageOptions.DontRequireReceiver);
	}

	public void SetAnimating(bool isAnimating)
	{
		if (m_animator)
		{
			// A disabled Animator stops evaluating, so the model holds its current pose.
			m_animator.enabled = isAnimating;
		}
	}

	public void SetLookAtEnabled(bool value)
	{
		m_isLookAtEnabled = value;
	}

	public void SetDecorationsEnabled(bool value, ModelDecorationCategoryMask mask)
	{
		foreach (Decoration decoration in decorations)
		{
			// A decoration matches if any bit of its category is in the mask; decorations without
			// a target are skipped.
			if ((decoration.category & mask) != 0 && decoration.target)
			{
				decoration.target.SetActive(value);
			}
		}
	}

	private void OnModelLookAtUpdated(Vector3 pos, bool snap)
	{
		if (m_isLookAtEnabled && m_lookAtNode)
		{
			// Sets a world rotation that points the node from its own position toward pos.
			m_lookAtNode.rotation = Quaternion.LookRotation(pos - m_lookAtNode.position);
		}
	}

	//--- MonoBehaviour ---
	private void Awake()
	{
		m_animator = GetComponent<Animator>();
		// The node is found once by name, so changing lookAtNodeName later has no effect, and if
		// no node has that name the look-at never turns anything.
		m_lookAtNode = FindNode(lookAtNodeName, true);
	}

	private void OnEnable()
	{
		MainCamera.ModelLookAtUpdated += OnModelLookAtUpdated;
	}

	private void OnDisable()
	{
		MainCamera.ModelLookAtUpdated -= OnModelLookAtUpdated;
	}
}
