// UnityEngine.Resources and TextAsset: plain stand-in. Text assets are read from Resources/ beside the program; prefabs are objects outside the scene (components named by an optional <path>.prefab file); other assets are fresh blank objects named after the path.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
		public byte[] bytes { get; internal set; }
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// A prefab asked for by component type is an object outside the scene holding that component; Instantiate brings copies in.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string assetName = Path.GetFileName(path);
			if (systemTypeInstance == typeof(TextAsset)) return LoadText(path);
			if (systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				GameObject prefab = new GameObject(assetName, false);
				// Resources/<path>.prefab, when present, names the prefab's components, one type name a line (UnityEngine types with their namespace).
				string description = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
				if (File.Exists(description))
				{
					foreach (string line in File.ReadAllLines(description))
					{
						if (line.Trim().Length > 0) prefab.AddComponent(Type.GetType(line.Trim(), true));
					}
				}
				if (systemTypeInstance == typeof(GameObject)) return prefab;
				foreach (Component c in prefab.components)
				{
					if (systemTypeInstance.IsInstanceOfType(c)) return c;
				}
				return prefab.AddComponent(systemTypeInstance);
			}
			Object asset = systemTypeInstance.GetConstructor(Type.EmptyTypes) != null ? (Object)Activator.CreateInstance(systemTypeInstance) : (Object)RuntimeHelpers.GetUninitializedObject(systemTypeInstance);
			asset.name = assetName;
			return asset;
		}

		static TextAsset LoadText(string path)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string directory = Path.GetDirectoryName(full);
			if (!Directory.Exists(directory)) return null;
			string[] files = Directory.GetFiles(directory, Path.GetFileName(full) + ".*");
			if (files.Length == 0) return null;
			Array.Sort(files, StringComparer.Ordinal);
			return new TextAsset(File.ReadAllText(files[0])) { bytes = File.ReadAllBytes(files[0]), name = Path.GetFileName(path) };
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}
}
