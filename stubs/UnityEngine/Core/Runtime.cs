// Stand-in for Unity's native object registry and player loop: live objects, component creation, the
// Awake/OnEnable/Start/OnDisable/OnDestroy lifecycle, frames (Start, FixedUpdate steps, coroutines, Invoke, Update,
// LateUpdate, end of frame, destroy), deferred destruction and quitting. Driven by UnityEngine.Headless.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	internal static class Runtime
	{
		internal static int CreatingTemplates;        // > 0 while Resources builds a prefab template
		internal static int Suspended;                // > 0 while a scene builder or Instantiate runs: no Awake/OnEnable yet
		internal static GameObject ConstructingFor;   // the object a component being constructed belongs to
		internal static List<Component> BuiltComponents; // components made while a scene builder runs

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static bool s_ObjectsDirty;

		internal static bool InFrame;
		internal static bool InEndOfFrame;
		internal static bool QuitRequested;
		internal static bool HasQuit;
		static bool s_FocusSent;

		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		// ---------------------------------------------------------------- objects

		internal static void Register(GameObject go)
		{
			if (go.m_IsTemplate) return;
			s_Objects.Add(go);
		}

		/// <summary>The live objects in the scene (not prefab templates), in creation order.</summary>
		internal static List<GameObject> LiveObjects()
		{
			Compact();
			return new List<GameObject>(s_Objects);
		}

		static void Compact()
		{
			if (!s_ObjectsDirty) return;
			s_Objects.RemoveAll(g => g.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_ObjectsDirty = false;
		}

		internal static int RootIndex(GameObject go)
		{
			int i = 0;
			foreach (GameObject g in LiveObjects())
			{
				if (g.m_Transform.m_Parent != null) continue;
				if (g == go) return i;
				i++;
			}
			return 0;
		}

		internal static bool MatchesPath(GameObject go, string path)
		{
			if (path.IndexOf('/') < 0) return go.m_Name == path;
			bool fromRoot = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			Transform t = go.m_Transform;
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.m_GameObject.m_Name != parts[i]) return false;
				t = t.m_Parent;
			}
			return !fromRoot || t == null;
		}

		internal static string PathOf(GameObject go)
		{
			string path = go.m_Name;
			for (Transform t = go.m_Transform.m_Parent; t != null; t = t.m_Parent) path = t.m_GameObject.m_Name + "/" + path;
			return path;
		}

		/// <summary>The object and its descendants, depth first, parents before children.</summary>
		internal static List<GameObject> Hierarchy(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddHierarchy(root, list);
			return list;
		}

		static void AddHierarchy(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) AddHierarchy(child.m_GameObject, list);
		}

		internal static IEnumerable<Component> ComponentsInChildren(GameObject root, Type type, bool includeInactive)
		{
			foreach (GameObject go in Hierarchy(root))
			{
				if (!includeInactive && !go.ActiveChain) continue;
				foreach (Component c in go.m_Components.ToArray())
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		/// <summary>The objects and components of this type on active objects in the scene, in creation order.</summary>
		internal static List<Object> FindObjects(Type type, bool firstOnly = false)
		{
			Compact();
			List<Object> found = new List<Object>();
			bool gameObjects = type.IsAssignableFrom(typeof(GameObject));
			for (int i = 0; i < s_Objects.Count; i++)
			{
				GameObject go = s_Objects[i];
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (gameObjects) { found.Add(go); if (firstOnly) return found; }
				List<Component> components = go.m_Components;
				for (int j = 0; j < components.Count; j++)
				{
					Component c = components[j];
					if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
					found.Add(c);
					if (firstOnly) return found;
				}
			}
			return found;
		}

		// ---------------------------------------------------------------- components

		internal static Component CreateComponent(Type type, GameObject go)
		{
			GameObject previous = ConstructingFor;
			ConstructingFor = go;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			finally
			{
				ConstructingFor = previous;
			}
			c.m_GameObject = go;
			if (c is Transform && go.m_Components.Count > 0 && go.m_Components[0] is Transform) go.m_Components[0] = c;
			else if (c is Transform) go.m_Components.Insert(0, c);
			else go.m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go.m_IsTemplate) s_Behaviours.Add(mb);
			if (BuiltComponents != null && !go.m_IsTemplate) BuiltComponents.Add(c);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !IsAddable(type))
			{
				Debug.LogError("AddComponent: " + (type == null ? "null" : type.FullName) + " is not a concrete Component type");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) ReplaceTransform(go);
				return go.m_Transform;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
			Component c = CreateComponent(type, go);
			RefreshComponent(c);
			return c;
		}

		internal static bool IsAddable(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
				&& type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
		}

		static void ReplaceTransform(GameObject go)
		{
			Transform old = go.m_Transform;
			RectTransform rt = (RectTransform)CreateComponent(typeof(RectTransform), go);
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = rt;
				rt.m_Children.Add(child);
			}
			old.m_Children.Clear();
			old.m_Destroyed = true;
			go.m_Transform = rt;
		}

		internal static void Reparent(Transform t, Transform newParent, Action fixWorld)
		{
			GameObject go = t.m_GameObject;
			bool wasActive = go.activeInHierarchy;
			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			t.m_Parent = newParent;
			if (newParent != null) newParent.m_Children.Add(t);
			else
			{
				// a new root: listed last among the roots, as Unity does
				if (!go.m_IsTemplate && s_Objects.Remove(go)) s_Objects.Add(go);
			}
			if (fixWorld != null) fixWorld();
			if (go.activeInHierarchy != wasActive) Refresh(go);
		}

		// ---------------------------------------------------------------- lifecycle

		/// <summary>Brings the lifecycle of the object and its descendants in line with their active/enabled state.</summary>
		internal static void Refresh(GameObject go)
		{
			if (Suspended > 0 || go.m_IsTemplate || go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray()) RefreshComponent(c);
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) Refresh(child.m_GameObject);
		}

		internal static void RefreshComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_Destroyed) return;
			GameObject go = mb.m_GameObject;
			if (Suspended > 0 || go == null || go.m_IsTemplate || go.m_Destroyed) return;
			if (go.activeInHierarchy)
			{
				if (!mb.m_Awoken)
				{
					mb.m_Awoken = true;
					Messages.Send(mb, "Awake");
					if (mb.m_Destroyed || go.m_Destroyed) return;
				}
				bool want = mb.m_Enabled && go.activeInHierarchy;
				if (want && !mb.m_OnEnableSent)
				{
					mb.m_OnEnableSent = true;
					if (!mb.m_Started && !mb.m_StartQueued)
					{
						mb.m_StartQueued = true;
						s_StartQueue.Add(mb);
					}
					Messages.Send(mb, "OnEnable");
				}
				else if (!want && mb.m_OnEnableSent)
				{
					mb.m_OnEnableSent = false;
					Messages.Send(mb, "OnDisable");
				}
			}
			else
			{
				if (mb.m_OnEnableSent)
				{
					mb.m_OnEnableSent = false;
					Messages.Send(mb, "OnDisable");
				}
				StopCoroutines(mb, co => true);
			}
		}

		// ---------------------------------------------------------------- destroy

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component c = obj as Component;
			if (c != null) { DestroyComponent(c); return; }
			if (obj is ScriptableObject && !obj.m_Destroyed)
			{
				Messages.Send(obj, "OnDisable");
				Messages.Send(obj, "OnDestroy");
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject root)
		{
			if (root.m_Destroyed || root.m_Destroying) return;
			List<GameObject> all = Hierarchy(root);
			foreach (GameObject go in all) go.m_Destroying = true;
			bool live = !root.m_IsTemplate;
			if (live)
			{
				foreach (GameObject go in all)
					foreach (Component c in go.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_OnEnableSent)
						{
							mb.m_OnEnableSent = false;
							Messages.Send(mb, "OnDisable");
						}
					}
				foreach (GameObject go in all)
					foreach (Component c in go.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_Awoken && !mb.m_Destroyed) Messages.Send(mb, "OnDestroy");
					}
			}
			Transform t = root.m_Transform;
			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			t.m_Parent = null;
			foreach (GameObject go in all)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components)
				{
					c.m_Destroyed = true;
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) Forget(mb);
				}
			}
			s_ObjectsDirty = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			MonoBehaviour mb = c as MonoBehaviour;
			GameObject go = c.m_GameObject;
			if (mb != null && go != null && !go.m_IsTemplate)
			{
				if (mb.m_OnEnableSent)
				{
					mb.m_OnEnableSent = false;
					Messages.Send(mb, "OnDisable");
				}
				if (mb.m_Awoken) Messages.Send(mb, "OnDestroy");
			}
			c.m_Destroyed = true;
			if (go != null) go.m_Components.Remove(c);
			if (mb != null) Forget(mb);
			s_ObjectsDirty = true;
		}

		static void Forget(MonoBehaviour mb)
		{
			StopCoroutines(mb, co => true);
			CancelInvokes(mb, null);
			mb.m_StartQueued = false;
		}

		/// <summary>Destroys every live object now (OnDisable, OnDestroy), optionally keeping DontDestroyOnLoad ones.</summary>
		internal static void DestroyAll(bool keepDontDestroyOnLoad)
		{
			foreach (GameObject go in LiveObjects())
			{
				if (go.m_Destroyed || go.m_Transform.m_Parent != null) continue;
				if (keepDontDestroyOnLoad && go.m_DontDestroyOnLoad) continue;
				DestroyGameObject(go);
			}
			Compact();
		}

		/// <summary>Destroys everything, also what OnDestroy callbacks create meanwhile (a singleton's Get, say);
		/// whatever is still left after a few rounds is dropped without messages.</summary>
		static void DestroyEverything()
		{
			for (int round = 0; round < 5 && LiveObjects().Count > 0; round++) DestroyAll(false);
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
			}
			s_ObjectsDirty = true;
			Compact();
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			GameObject go = owner.m_GameObject;
			if (owner.m_Destroyed || go == null || go.m_IsTemplate || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (go != null ? go.m_Name : "") + "' is inactive!", owner);
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_Coroutines)
				if (!c.m_Done && c.m_Owner == (object)owner && match(c)) c.m_Done = true;
		}

		static void Step(Coroutine c)
		{
			if (c.m_Done) return;
			bool moved;
			try
			{
				moved = c.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				c.m_Done = true;
				Debug.LogException(e, c.m_Owner);
				return;
			}
			if (!moved || c.m_Done)
			{
				c.m_Done = true;
				return;
			}
			Wait(c, c.m_Routine.Current);
		}

		static void Wait(Coroutine c, object y)
		{
			c.m_Yield = y;
			c.m_YieldFrame = Time.frameCount;
			c.m_WaitingOn = null;
			c.m_EndOfFrame = false;
			c.m_YieldedInEndOfFrame = InEndOfFrame;
			WaitForSeconds wfs = y as WaitForSeconds;
			if (wfs != null) { c.m_ResumeTime = Time.time + wfs.m_Seconds; return; }
			if (y is WaitForEndOfFrame) { c.m_EndOfFrame = true; return; }
			if (y is CustomYieldInstruction || y is AsyncOperation) return;
			Coroutine other = y as Coroutine;
			if (other != null) { c.m_WaitingOn = other; return; }
			IEnumerator nested = y as IEnumerator;
			if (nested != null)
			{
				Coroutine child = StartCoroutine(c.m_Owner, nested, null);
				c.m_WaitingOn = child;
			}
		}

		static bool Ready(Coroutine c)
		{
			if (c.m_EndOfFrame) return InEndOfFrame && (c.m_YieldFrame < Time.frameCount || !c.m_YieldedInEndOfFrame);
			if (c.m_YieldFrame >= Time.frameCount) return false;
			object y = c.m_Yield;
			if (c.m_WaitingOn != null) return c.m_WaitingOn.m_Done;
			if (y is WaitForSeconds) return Time.time >= c.m_ResumeTime;
			CustomYieldInstruction custom = y as CustomYieldInstruction;
			if (custom != null)
			{
				try { return !custom.keepWaiting; }
				catch (Exception e) { Debug.LogException(e, c.m_Owner); c.m_Done = true; return false; }
			}
			AsyncOperation op = y as AsyncOperation;
			if (op != null) return op.isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_EndOfFrame != endOfFrame) continue;
				MonoBehaviour owner = c.m_Owner;
				if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
				{
					c.m_Done = true;
					continue;
				}
				if (!Ready(c)) continue;
				Step(c);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		// ---------------------------------------------------------------- Invoke

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			if (repeat == 0f)
			{
				Debug.LogError("Invoke repeat rate has to be larger than 0.00001F)", owner);
				return;
			}
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Exists(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e) || Time.time < e.time) continue;
				if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
				if (e.repeat > 0f) e.time += e.repeat;
				else s_Invokes.Remove(e);
				System.Reflection.MethodInfo m = Messages.Find(e.owner.GetType(), e.method, 0, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.", e.owner);
					s_Invokes.Remove(e);
					continue;
				}
				Messages.Call(e.owner, m, new object[0]);
			}
		}

		// ---------------------------------------------------------------- the frame

		static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_StartQueue.Count > 0; guard++)
			{
				MonoBehaviour[] batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnableSent) continue;
					mb.m_Started = true;
					Messages.Send(mb, "Start");
				}
			}
		}

		static void RunMessage(string message)
		{
			Compact();
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_Started || !mb.m_OnEnableSent) continue;
				Messages.Send(mb, message);
			}
		}

		internal static void SendToAll(string message, params object[] args)
		{
			Compact();
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Messages.Send(mb, message, args);
		}

		static void RunDestroys()
		{
			for (int guard = 0; guard < 10; guard++)
			{
				List<Object> due = new List<Object>();
				s_DestroyQueue.RemoveAll(kv =>
				{
					if (kv.Value > Time.time) return false;
					due.Add(kv.Key);
					return true;
				});
				if (due.Count == 0) break;
				foreach (Object o in due) DestroyNow(o);
			}
			Compact();
		}

		/// <summary>Runs one frame and sleeps so that frames come about 1/targetFrameRate seconds apart.</summary>
		internal static void RunFrame()
		{
			if (HasQuit) return;
			double frameStart = Time.Clock;
			InFrame = true;
			try
			{
				Time.BeginFrame();
				Input.BeginFrame();
				UnityEngine.SceneManagement.SceneManager.ProcessPending();
				RunStarts();
				Time.RunFixedSteps(() => RunMessage("FixedUpdate"));
				// Coroutines waiting on null, WaitForSeconds or another coroutine resume here,
				// before Update; in Unity they resume after Update and before LateUpdate.
				RunCoroutines(false);
				RunInvokes();
				RunStarts();
				RunMessage("Update");
				RunMessage("LateUpdate");
				if (!s_FocusSent)
				{
					s_FocusSent = true;
					// Focus is reported once, as true, on the first frame, and never again; a
					// Unity player also reports later focus changes.
					SendToAll("OnApplicationFocus", true);
				}
				InEndOfFrame = true;
				RunCoroutines(true);
				InEndOfFrame = false;
				// Objects queued by Destroy go only after the end-of-frame coroutines have run;
				// Unity destroys them before rendering, so before WaitForEndOfFrame resumes.
				RunDestroys();
				Input.EndFrame();
			}
			finally
			{
				InFrame = false;
				InEndOfFrame = false;
			}
			if (QuitRequested) Quit();
			if (HasQuit) return;
			// A rate of zero or below is taken as 30 frames a second; Unity's default in that case
			// depends on the platform.
			double rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
			double sleep = frameStart + 1.0 / rate - Time.Clock;
			if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
		}

		internal static void Quit()
		{
			if (HasQuit) return;
			QuitRequested = false;
			SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
			DestroyEverything();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			HasQuit = true;
		}

		internal static void Reset()
		{
			Suspended = 0;
			CreatingTemplates = 0;
			BuiltComponents = null;
			InFrame = false;
			InEndOfFrame = false;
			s_DestroyQueue.Clear();
			DestroyEverything();
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_StartQueue.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_ObjectsDirty = false;
			QuitRequested = false;
			HasQuit = false;
			s_FocusSent = false;
		}
	}
}
