// Stand-in for Unity's SceneManager: a scene is made by the builder the start registers for its name
// (UnityEngine.Headless.Engine.RegisterScene). Loads happen at the start of the next frame, as Unity loads them
// after the current one; a single-mode load first destroys every object not marked DontDestroyOnLoad. While the
// builder runs, Awake/OnEnable wait (as while Unity deserializes a scene); then the serialized fields get their
// defaults and blank children, then Awake/OnEnable run for the scene's active objects, and Start before their
// first Update.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly string m_Name;

		internal Scene(string name) { m_Name = name; }

		public string name { get { return m_Name ?? ""; } }
		public bool isLoaded { get { return m_Name != null; } }
		public bool IsValid() { return m_Name != null; }
	}

	public static class SceneManager
	{
		sealed class Pending
		{
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation operation;
		}

		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		static readonly List<Pending> s_Pending = new List<Pending>();
		static Scene s_Active;

		internal static void Register(string name, Action builder) { s_Builders[name] = builder; }

		public static Scene GetActiveScene() { return s_Active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!CanLoad(sceneName)) return;
			s_Pending.Add(new Pending { name = sceneName, mode = mode });
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!CanLoad(sceneName)) return null;
			AsyncOperation op = new AsyncOperation();
			s_Pending.Add(new Pending { name = sceneName, mode = mode, operation = op });
			return op;
		}

		static bool CanLoad(string sceneName)
		{
			if (sceneName != null && s_Builders.ContainsKey(sceneName)) return true;
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			return false;
		}

		internal static void ProcessPending()
		{
			while (s_Pending.Count > 0)
			{
				Pending p = s_Pending[0];
				if (p.operation != null)
				{
					// an async load reaches 0.9 over two frames, then waits for allowSceneActivation
					if (p.operation.m_Progress < 0.9f)
					{
						p.operation.m_Progress = Math.Min(0.9f, p.operation.m_Progress + 0.45f);
						return;
					}
					if (!p.operation.allowSceneActivation) return;
				}
				s_Pending.RemoveAt(0);
				Load(p.name, p.mode);
				if (p.operation != null) p.operation.Complete();
			}
		}

		static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				Runtime.DestroyAll(true);
				s_Active = new Scene(name);
				Time.LevelLoaded();
			}
			else if (!s_Active.isLoaded) s_Active = new Scene(name);
			Debug.Log("Loading scene " + name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
			List<Component> built = new List<Component>();
			Runtime.Suspended++;
			Runtime.BuiltComponents = built;
			try
			{
				s_Builders[name]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				Runtime.BuiltComponents = null;
			}
			try
			{
				foreach (Component c in built.ToArray()) Serialization.FillNulls(c, 0);
			}
			finally
			{
				Runtime.Suspended--;
			}
			foreach (GameObject go in Runtime.LiveObjects())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null) Runtime.Refresh(go);
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			s_Active = new Scene();
		}
	}
}
