// Stand-in for Unity's PlayerPrefs: int, float and string values by key, kept in PlayerPrefs.json in
// Application.persistentDataPath; written by Save() and when the application quits.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store s_Store;

		/// <summary>
		/// Unity keeps these values elsewhere, such as the registry on Windows and shared
		/// preferences on Android, not in a JSON file.
		/// </summary>
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Data
		{
			get
			{
				if (s_Store != null) return s_Store;
				s_Store = new Store();
				try
				{
					if (File.Exists(FilePath)) s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store();
				}
				catch (Exception e)
				{
					Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
				}
				return s_Store;
			}
		}

		static void Remove(string key)
		{
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; }

		public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static float GetFloat(string key, float defaultValue) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }

		public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); }

		public static void DeleteAll()
		{
			Data.ints.Clear();
			Data.floats.Clear();
			Data.strings.Clear();
		}

		public static void Save()
		{
			if (s_Store == null) return;
			try
			{
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
			}
		}

		/// <summary>Forgets the values in memory (they are read again from the file when next asked).</summary>
		internal static void Reset() { s_Store = null; }
	}
}
