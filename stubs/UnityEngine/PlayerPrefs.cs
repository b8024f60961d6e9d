// Stand-in for the Unity engine's PlayerPrefs: kept in the file PlayerPrefs.txt in
// persistentDataPath, one "key<TAB>type<TAB>value" a line, so it lasts from one run to the next.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
				{
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] parts = line.Split('\t');
						if (parts.Length < 3) continue;
						string text = string.Join("\t", parts.Skip(2));
						values[parts[0]] = parts[1] == "int" ? int.Parse(text, CultureInfo.InvariantCulture)
							: parts[1] == "float" ? (object)float.Parse(text, CultureInfo.InvariantCulture) : text;
					}
				}
				return values;
			}
		}

		/// <summary>
		/// Each Set rewrites the whole file straight away, whereas Unity keeps changes in memory
		/// until PlayerPrefs.Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value)
		{
			Values[key] = value;
			File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t"
				+ (p.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : p.Value.ToString())));
		}

		static T Get<T>(string key, T defaultValue)
		{
			return Values.TryGetValue(key, out object value) && value is T typed ? typed : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
	}
}
