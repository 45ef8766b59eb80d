// Stand-in for Prime31's MiniJSON and MiniJsonExtensions: real JSON. Decoding (through
// System.Text.Json) gives objects as Hashtable, arrays as ArrayList, numbers as double, and null
// for text that is not JSON. Encoding takes dictionaries, lists, strings, numbers, booleans and
// null, and fails on anything else.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

public static class MiniJSON
{
	public static object jsonDecode(string json)
	{
		if (string.IsNullOrEmpty(json))
			return null;
		try
		{
			using (var document = JsonDocument.Parse(json))
				return Convert(document.RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string jsonEncode(object json)
	{
		var builder = new StringBuilder();
		return jsonEncode(json, builder) ? builder.ToString() : null;
	}

	/// <summary>Appends the JSON text to the builder; false when a value can't be written.</summary>
	public static bool jsonEncode(object json, StringBuilder builder)
	{
		return Write(json, builder);
	}

	//---------------------------------------------------------------------------

	static object Convert(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				var table = new Hashtable();
				foreach (var property in element.EnumerateObject())
					table[property.Name] = Convert(property.Value);
				return table;
			case JsonValueKind.Array:
				var list = new ArrayList();
				foreach (var item in element.EnumerateArray())
					list.Add(Convert(item));
				return list;
			case JsonValueKind.String: return element.GetString();
			case JsonValueKind.Number: return element.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	static bool Write(object value, StringBuilder builder)
	{
		if (value == null) { builder.Append("null"); return true; }
		if (value is string) { WriteString((string)value, builder); return true; }
		if (value is char) { WriteString(value.ToString(), builder); return true; }
		if (value is bool) { builder.Append((bool)value ? "true" : "false"); return true; }
		if (value is float) { builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return true; }
		if (value is double) { builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture)); return true; }
		if (value is Enum) { builder.Append(System.Convert.ToInt64(value, CultureInfo.InvariantCulture)); return true; }
		if (value is IConvertible && IsNumber((IConvertible)value)) { builder.Append(((IConvertible)value).ToString(CultureInfo.InvariantCulture)); return true; }

		var dictionary = value as IDictionary;
		if (dictionary != null)
		{
			builder.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in dictionary)
			{
				if (!first) builder.Append(',');
				first = false;
				WriteString(entry.Key.ToString(), builder);
				builder.Append(':');
				if (!Write(entry.Value, builder)) return false;
			}
			builder.Append('}');
			return true;
		}

		var list = value as IEnumerable;
		if (list != null)
		{
			builder.Append('[');
			bool first = true;
			foreach (object item in list)
			{
				if (!first) builder.Append(',');
				first = false;
				if (!Write(item, builder)) return false;
			}
			builder.Append(']');
			return true;
		}
		return false;
	}

	static bool IsNumber(IConvertible value)
	{
		switch (value.GetTypeCode())
		{
			case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
			case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
			case TypeCode.Decimal:
				return true;
			default:
				return false;
		}
	}

	static void WriteString(string text, StringBuilder builder)
	{
		builder.Append('"');
		foreach (char c in text)
		{
			switch (c)
			{
				case '"': builder.Append("\\\""); break;
				case '\\': builder.Append("\\\\"); break;
				case '\b': builder.Append("\\b"); break;
				case '\f': builder.Append("\\f"); break;
				case '\n': builder.Append("\\n"); break;
				case '\r': builder.Append("\\r"); break;
				case '\t': builder.Append("\\t"); break;
				default:
					if (c < ' ') builder.Append("\\u").Append(((int)c).ToString("x4"));
					else builder.Append(c);
					break;
			}
		}
		builder.Append('"');
	}
}

public static class MiniJsonExtensions
{
	public static string toJson(this Hashtable obj) { return MiniJSON.jsonEncode(obj); }

	public static Hashtable hashtableFromJson(this string json) { return MiniJSON.jsonDecode(json) as Hashtable; }
}
