// Stand-in for Unity's Resources: loads from the Resources/ folder beside the program. Text files (.json, .txt,
// .bytes, .csv) come back as TextAssets, <path>.prefab files as prefabs (see PrefabLoader for the format), art
// (sprites, textures, materials, audio, fonts, ...) as blank objects of the requested type; a missing prefab or
// text file gives null, as in Unity. Loaded assets are cached per path, as Unity returns the same object.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".csv" };
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path) || systemTypeInstance == null) return null;
			string key = systemTypeInstance.FullName + "|" + path.ToLowerInvariant();
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
			Object result = LoadUncached(path, systemTypeInstance);
			if (result != null) s_Cache[key] = result;
			return result;
		}

		static Object LoadUncached(string path, Type type)
		{
			bool wantsPrefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			if (wantsPrefab)
			{
				string file = FindFile(path, ".prefab");
				if (file != null)
				{
					GameObject prefab = (GameObject)Load(path, typeof(PrefabMarker));
					if (type == typeof(Object) || type == typeof(GameObject)) return prefab;
					return prefab != null ? prefab.GetComponent(type) : null;
				}
			}
			if (type == typeof(PrefabMarker)) return PrefabLoader.Load(FindFile(path, ".prefab"), LastSegment(path));
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				foreach (string ext in TextExtensions)
				{
					string file = FindFile(path, ext);
					if (file != null) return new TextAsset(LastSegment(path), File.ReadAllBytes(file));
				}
				return null;
			}
			// ScriptableObject assets always come back null here, though Unity returns them from
			// Resources.
			if (wantsPrefab || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
			return Blank(type, LastSegment(path));
		}

		/// <summary>Marks the cache entry of a prefab template (one per path, whatever type is asked).</summary>
		sealed class PrefabMarker : Object { }

		internal static Object Blank(Type type, string name)
		{
			Object o;
			if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(2, 2);
			else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		static string LastSegment(string path)
		{
			int i = path.LastIndexOf('/');
			return i >= 0 ? path.Substring(i + 1) : path;
		}

		/// <summary>The file for a Resources path and extension; path parts match without regard to case, as on the
		/// phone's case-insensitive asset lookup.</summary>
		static string FindFile(string path, string extension)
		{
			string exact = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar) + extension);
			if (File.Exists(exact)) return exact;
			string dir = Root;
			string[] parts = (path + extension).Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Directory.Exists(dir)) return null;
				string match = null;
				IEnumerable<string> entries = i == parts.Length - 1 ? Directory.GetFiles(dir) : Directory.GetDirectories(dir);
				foreach (string e in entries)
					if (string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase)) { match = e; break; }
				if (match == null) return null;
				dir = match;
			}
			return dir;
		}

		/// <summary>
		/// Only text assets and prefabs are found here, so sprites, textures and other art give an
		/// empty array, where Unity returns the assets.
		/// </summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			string dir = Path.Combine(Root, (path ?? "").Replace('/', Path.DirectorySeparatorChar));
			if (!Directory.Exists(dir)) return list.ToArray();
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				string rel = file.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
				string ext = Path.GetExtension(rel);
				string resPath = rel.Substring(0, rel.Length - ext.Length);
				bool text = Array.IndexOf(TextExtensions, ext.ToLowerInvariant()) >= 0;
				bool prefab = ext.ToLowerInvariant() == ".prefab";
				if ((text && typeof(T).IsAssignableFrom(typeof(TextAsset))) || (prefab && (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T)))))
				{
					T item = Load(resPath, typeof(T)) as T;
					if (item != null) list.Add(item);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Frees nothing and returns an operation that has already finished, whereas Unity releases
		/// assets nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }

		public static void UnloadAsset(Object assetToUnload) { }

		internal static void Reset()
		{
			foreach (Object o in s_Cache.Values)
			{
				GameObject go = o as GameObject;
				if (go != null && go.m_IsTemplate) Runtime.DestroyNow(go);
			}
			s_Cache.Clear();
		}
	}
}
