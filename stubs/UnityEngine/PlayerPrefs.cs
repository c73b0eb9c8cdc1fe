// Stands in for Unity's UnityEngine.PlayerPrefs (kept in a JSON file under Engine.DataPath).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Values are read from the JSON file on first use, and Reset forgets them so the next use
	/// reads the file again. Every set or delete rewrites the whole file at once, unlike Unity,
	/// which writes on Save or quit.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JToken> s_Values;
		static string FilePath => Path.Combine(Engine.DataPath, "PlayerPrefs.json");
		static Dictionary<string, JToken> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JToken>() : new Dictionary<string, JToken>();
				return s_Values;
			}
		}
		internal static void Reset() { s_Values = null; }
		static void Set(string key, JToken v) { Values[key] = v; Save(); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out JToken v) && (v.Type == JTokenType.Integer || v.Type == JTokenType.Float) ? (int)v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out JToken v) && (v.Type == JTokenType.Integer || v.Type == JTokenType.Float) ? (float)v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? (string)v : defaultValue;
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Engine.DataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}
	}
}
