using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Reads a comma separated file (as CSVWriter writes it) a row at a time, and the row's columns
/// in order. Without hasHeaderRow the first row is read as data like the others. A column past the
/// end of its row reads empty, and a column that is not a number reads as 0.
/// </summary>
public class CSVReader : IDisposable
{
	private StreamReader m_reader;
	private List<string> m_row = new List<string>();
	private int m_columnIndex;
	private StringBuilder m_value = new StringBuilder();

	public CSVReader(string path, bool hasHeaderRow)
	{
		m_reader = new StreamReader(path, Encoding.UTF8);

		if (hasHeaderRow)
		{
			NextRow();
		}
	}

	/// <summary>
	/// Moves to the next row; false at the end of the file.
	/// </summary>
	public bool NextRow()
	{
		m_row.Clear();
		m_columnIndex = 0;

		if (m_reader.Peek() < 0)
			return false;

		m_value.Length = 0;
		bool isQuoted = false;
		while (true)
		{
			int c = m_reader.Read();
			if (c < 0)
				break;

			if (isQuoted)
			{
				if (c == '"')
				{
					if (m_reader.Peek() == '"')
					{
						m_value.Append((char)m_reader.Read());
					}
					else
					{
						isQuoted = false;
					}
				}
				else
				{
					m_value.Append((char)c);
				}
			}
			else if (c == '"')
			{
				isQuoted = true;
			}
			else if (c == ',')
			{
				m_row.Add(m_value.ToString());
				m_value.Length = 0;
			}
			else if (c == '\n')
			{
				break;
			}
			else if (c != '\r')
			{
				m_value.Append((char)c);
			}
		}
		m_row.Add(m_value.ToString());

		return true;
	}

	public string ReadString()
	{
		return (m_columnIndex < m_row.Count) ? m_row[m_columnIndex ++] : string.Empty;
	}

	public int ReadInt()
	{
		int value;
		return int.TryParse(ReadString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
	}

	public void Dispose()
	{
		if (m_reader != null)
		{
			m_reader.Dispose();
			m_reader = null;
		}
	}
}
