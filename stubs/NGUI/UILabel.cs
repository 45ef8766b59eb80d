// Stand-in for NGUI's UILabel: keeps its text and style and lays the text out with a fixed
// advance of half the font size per character and one font size per line, so that the size it
// would print (and a label that grows or shrinks to fit) follow the text. Draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ResizeHeight,
	}

	public enum Effect
	{
		None,
	}

	[SerializeField] string m_text = "";
	[SerializeField] int m_fontSize = 16;
	[SerializeField] Overflow m_overflow = Overflow.ShrinkContent;

	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;

	Vector2 m_printedSize;

	public string text
	{
		get { return m_text; }
		set { m_text = value ?? string.Empty; Layout(); }
	}

	public int fontSize
	{
		get { return m_fontSize; }
		set { m_fontSize = value; Layout(); }
	}

	public Overflow overflowMethod
	{
		get { return m_overflow; }
		set { m_overflow = value; Layout(); }
	}

	public Vector2 printedSize
	{
		get { Layout(); return m_printedSize; }
	}

	protected override void OnResize()
	{
		Layout();
	}

	//---------------------------------------------------------------------------

	void Layout()
	{
		int size = Mathf.Max(1, m_fontSize);
		Vector2 printed = Measure(size, width);

		if (m_overflow == Overflow.ResizeHeight)
		{
			SetHeightSilently(Mathf.Max(size, Mathf.CeilToInt(printed.y)));
		}
		else
		{
			while (size > 1 && (printed.y > height || printed.x > width))
			{
				size--;
				printed = Measure(size, width);
			}
		}
		m_printedSize = printed;
	}

	Vector2 Measure(int size, float maxWidth)
	{
		if (m_text.Length == 0)
			return Vector2.zero;

		float advance = size * 0.5f;
		int maxChars = Mathf.Max(1, Mathf.FloorToInt(maxWidth / advance));
		int lines = 0;
		int longest = 0;
		foreach (string paragraph in m_text.Split('\n'))
		{
			foreach (int length in Wrap(paragraph, maxChars))
			{
				lines++;
				longest = Math.Max(longest, length);
			}
		}
		return new Vector2(longest * advance, lines * size);
	}

	/// <summary>Line lengths of a paragraph wrapped at word boundaries, long words broken.</summary>
	static IEnumerable<int> Wrap(string paragraph, int maxChars)
	{
		int line = 0;
		foreach (string word in paragraph.Split(' '))
		{
			int length = word.Length;
			if (line > 0 && line + 1 + length <= maxChars)
			{
				line += 1 + length;
				continue;
			}
			if (line > 0)
				yield return line;
			while (length > maxChars)
			{
				yield return maxChars;
				length -= maxChars;
			}
			line = length;
		}
		yield return line;
	}
}
