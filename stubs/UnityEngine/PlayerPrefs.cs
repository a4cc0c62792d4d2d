// UnityEngine.PlayerPrefs: plain stand-in kept in a JSON file (UNITY_PLAYERPREFS_PATH, else the user's local app data), written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStandIn", "playerprefs.json") : path;
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				string path = FilePath;
				// Loads the file again whenever the environment variable names a different path;
				// Unity reads its store once.
				if (path != loadedFrom)
				{
					loadedFrom = path;
					values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static string GetString(string key, string defaultValue = "")
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			string path = FilePath;
			Dictionary<string, string> current = Values;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllText(path, JsonSerializer.Serialize(current));
		}
	}
}
