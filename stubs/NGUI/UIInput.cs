// Stand-in for NGUI's UIInput: an editable text. Typed text (Insert) passes each character
// through onValidate; a changed value fires onChange, Submit fires onSubmit. Selection is
// UICamera's selected object.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>Returns the character to add, or '\0' to drop it.</summary>
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string m_value = "";

	public string value
	{
		get { return m_value; }
		set
		{
			value = value ?? string.Empty;
			if (value == m_value)
				return;
			m_value = value;
			EventDelegate.Execute(onChange);
		}
	}

	public string text
	{
		get { return value; }
	}

	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value)
				UICamera.selectedObject = gameObject;
			else if (isSelected)
				UICamera.selectedObject = null;
		}
	}

	/// <summary>Types the text at the end of the value.</summary>
	public void Insert(string text)
	{
		var result = new StringBuilder(m_value);
		foreach (char typed in text)
		{
			char c = onValidate != null ? onValidate(result.ToString(), result.Length, typed) : typed;
			if (c != '\0')
				result.Append(c);
		}
		value = result.ToString();
	}

	public void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}
}
