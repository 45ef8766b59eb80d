// Stand-in for Unity's PlayerPrefs: a file in the data folder, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// There is no GetFloat, SetFloat or DeleteAll here, though Unity's PlayerPrefs has all three.
	/// </summary>
	public class PlayerPrefs
	{
		internal const string FileName = "playerprefs.json";

		// Each value is kept with its kind: "i:12", "s:text".
		private static Dictionary<string, string> s_values;
		private static string s_path;

		private static Dictionary<string, string> Values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, FileName);
				if (s_values == null || s_path != path)
				{
					s_path = path;
					s_values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
						: new Dictionary<string, string>();
				}
				return s_values;
			}
		}

		private static string Get(string key, char kind)
		{
			string value;
			if (Values.TryGetValue(key, out value) && value.Length >= 2 && value[0] == kind) { return value.Substring(2); }
			return null;
		}

		private static void Set(string key, char kind, string value)
		{
			Values[key] = kind + ":" + value;
			Save();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, 'i');
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }

		public static string GetString(string key) { return GetString(key, string.Empty); }

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, 's') ?? defaultValue;
		}

		public static void SetString(string key, string value) { Set(key, 's', value); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key)) { Save(); }
		}

		public static void Save()
		{
			File.WriteAllText(s_path ?? Path.Combine(Application.persistentDataPath, FileName), JsonSerializer.Serialize(Values));
		}

		// A new process reads the file again.
		internal static void Reload()
		{
			s_values = null;
			s_path = null;
		}
	}
}
