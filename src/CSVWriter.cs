using System;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Writes a comma separated file a row at a time, after a header row of the column names when
/// any are given. Values holding a comma, quote or line break are quoted.
/// </summary>
public class CSVWriter : IDisposable
{
	private StreamWriter m_writer;
	private bool m_isRowEmpty = true;

	public CSVWriter(string path, params string[] columnHeaders)
	{
		m_writer = new StreamWriter(path, false, new UTF8Encoding(false));

		if (columnHeaders.Length > 0)
		{
			foreach (string columnHeader in columnHeaders)
			{
				WriteString(columnHeader);
			}
			EndRow();
		}
	}

	public void WriteString(string value)
	{
		if (!m_isRowEmpty)
		{
			m_writer.Write(',');
		}
		m_isRowEmpty = false;

		if (value == null)
			return;

		if (value.IndexOfAny(new char[] { ',', '"', '\n', '\r' }) >= 0)
		{
			m_writer.Write('"');
			m_writer.Write(value.Replace("\"", "\"\""));
			m_writer.Write('"');
		}
		else
		{
			m_writer.Write(value);
		}
	}

	public void WriteInt(int value)
	{
		WriteString(value.ToString(CultureInfo.InvariantCulture));
	}

	public void EndRow()
	{
		m_writer.Write('\n');
		m_isRowEmpty = true;
	}

	public void Dispose()
	{
		if (m_writer != null)
		{
			m_writer.Dispose();
			m_writer = null;
		}
	}
}
