using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// Typed reads of JSON data (numbers arrive as double). A missing key, or a value of another type,
/// gives the default; tables and lists come back empty rather than null, so they can be iterated.
/// </summary>
public static class HashtableUtils
{
	public const string DateFormat = "s";

	public static string GetString(this Hashtable data, string key, string defaultValue)
	{
		object value = GetValue(data, key);
		if (value == null)
			return defaultValue;
		if (value is string)
			return (string)value;

		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public static int GetInt(this Hashtable data, string key, int defaultValue)
	{
		object value = GetValue(data, key);
		if (value is string)
		{
			int result;
			return int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}
		if (value is IConvertible)
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);

		return defaultValue;
	}

	public static bool GetBool(this Hashtable data, string key, bool defaultValue)
	{
		object value = GetValue(data, key);
		if (value is bool)
			return (bool)value;
		if (value is string)
		{
			bool result;
			return bool.TryParse((string)value, out result) ? result : (string)value == "1";
		}
		if (value is IConvertible)
			return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;

		return defaultValue;
	}

	public static ArrayList GetArrayList(this Hashtable data, string key)
	{
		ArrayList value = GetValue(data, key) as ArrayList;
		return (value != null) ? value : new ArrayList();
	}

	public static Hashtable GetHashtable(this Hashtable data, string key)
	{
		Hashtable value = GetValue(data, key) as Hashtable;
		return (value != null) ? value : new Hashtable();
	}

	/// <summary>
	/// Reads a date written by SetDate, or another date text; DateTime.MinValue when there is none.
	/// The kind is not converted: a date written without a zone reads back as it was written.
	/// </summary>
	public static DateTime GetDate(this Hashtable data, string key)
	{
		string text = GetString(data, key, string.Empty);
		DateTime date;
		if (DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			return date;
		if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			return date;

		return DateTime.MinValue;
	}

	public static void SetDate(this Hashtable data, string key, DateTime date)
	{
		data[key] = date.ToString(DateFormat, CultureInfo.InvariantCulture);
	}

	private static object GetValue(Hashtable data, string key)
	{
		return (data != null) ? data[key] : null;
	}
}
