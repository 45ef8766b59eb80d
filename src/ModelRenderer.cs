using UnityEngine;

/// <summary>
/// Shows a Model: makes an instance of its mesh as a child, remade when model changes, and passes
/// animation, events, decorations and look-at on to it. Without a model it uses a mesh already
/// under it.
/// </summary>
public class ModelRenderer : MonoBehaviour
{
	public Model model;

	private Model m_currentModel;
	private ModelMesh m_mesh;
	private bool m_isAnimating = true;
	private bool m_isLookAtEnabled;

	//--- Properties ---
	public ModelMesh Mesh
	{
		get
		{
			UpdateMesh();
			return m_mesh;
		}
	}

	/// <summary>
	/// World bounds of the shown renderers; a zero-size box at the pivot when there are none.
	/// </summary>
	public Bounds Bounds
	{
		get
		{
			Bounds bounds = new Bounds(transform.position, Vector3.zero);
			foreach (Renderer meshRenderer in GetComponentsInChildren<Renderer>())
			{
				bounds.Encapsulate(meshRenderer.bounds);
			}
			return bounds;
		}
	}

	//--- Methods ---
	public Transform FindNode(string nodeName)
	{
		return Mesh ? Mesh.FindNode(nodeName, true) : null;
	}

	public void SetBool(string parameter, bool value)
	{
		if (Mesh)
		{
			Mesh.SetBool(parameter, value);
		}
	}

	public void SetFloat(string parameter, float value)
	{
		if (Mesh)
		{
			Mesh.SetFloat(parameter, value);
		}
	}

	public void SetInteger(string parameter, int value)
	{
		if (Mesh)
		{
			Mesh.SetInteger(parameter, value);
		}
	}

	public void SendEvents(params ModelMesh.ModelEvent[] modelEvents)
	{
		if (!Mesh)
		{
			return;
		}
		foreach (ModelMesh.ModelEvent modelEvent in modelEvents)
		{
			Mesh.SendEvent(modelEvent);
		}
	}

	/// <summary>
	/// Speaks one of the model's lines for the event, unless its chance says no.
	/// </summary>
	public void SendVOEvent2D(VOEvent voEvent, bool ignoreChance)
	{
		if (!model || model.voSounds == null)
		{
			return;
		}
		foreach (Model.VOSounds voSounds in model.voSounds)
		{
			if (voSounds.voEvent == voEvent)
			{
				if (ignoreChance || Random.value < voSounds.chance)
				{
					SoundManager.Instance.PlayRandomSound(voSounds.sounds, SoundGroup.VO);
				}
				return;
			}
		}
	}

	public void StopAnimating()
	{
		m_isAnimating = false;
		if (Mesh)
		{
			Mesh.SetAnimating(false);
		}
	}

	public void ResumeAnimating()
	{
		m_isAnimating = true;
		if (Mesh)
		{
			Mesh.SetAnimating(true);
		}
	}

	public void SetLookAtEnabled(bool value)
	{
		m_isLookAtEnabled = value;
		if (Mesh)
		{
			Mesh.SetLookAtEnabled(value);
		}
	}

	public void SetDecorationsEnabled(bool value, ModelDecorationCategoryMask mask)
	{
		if (Mesh)
		{
			Mesh.SetDecorationsEnabled(value, mask);
		}
	}

	private void UpdateMesh()
	{
		if (model == m_currentModel && (m_mesh || !model))
		{
			if (!model && !m_mesh)
			{
				m_mesh = GetComponentInChildren<ModelMesh>();
			}
			return;
		}

		if (m_mesh && m_currentModel)
		{
			Destroy(m_mesh.gameObject);
		}
		m_mesh = null;
		m_currentModel = model;

		if (model && model.meshPrefab)
		{
			m_mesh = TransformUtils.Instantiate(model.meshPrefab, transform, true, true);
			m_mesh.SetAnimating(m_isAnimating);
			m_mesh.SetLookAtEnabled(m_isLookAtEnabled);
		}
	}

	//--- MonoBehaviour ---
	private void Update()
	{
		UpdateMesh();
	}
}
