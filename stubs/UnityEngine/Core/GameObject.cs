// Stand-in for Unity's GameObject: name, active state, tag, layer, its components (AddComponent/GetComponent*),
// Find by name or path among active objects, FindGameObjectsWithTag, SendMessage/BroadcastMessage by reflection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsTemplate;          // a prefab loaded by Resources: not in the scene, never awake
		internal bool m_DontDestroyOnLoad;
		internal bool m_Destroying;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			m_Name = name ?? "";
			m_IsTemplate = Runtime.CreatingTemplates > 0;
			bool rect = false;
			if (components != null)
				foreach (Type t in components)
					if (t == typeof(RectTransform)) rect = true;
			m_Transform = (Transform)Runtime.CreateComponent(rect ? typeof(RectTransform) : typeof(Transform), this);
			Runtime.Register(this);
			if (components != null)
				foreach (Type t in components)
					if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any value is kept here; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any non-empty tag is stored; Unity throws for a tag that is not defined in the tag
			// manager.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf { get { return m_ActiveSelf; } }

		/// <summary>Active itself and all its parents; a prefab template is never active in the (scene) hierarchy.</summary>
		public bool activeInHierarchy { get { return !m_IsTemplate && !m_Destroyed && ActiveChain; } }

		/// <summary>Active itself and all its parents (for a prefab template too, as Unity's prefab assets answer
		/// GetComponent(s)InChildren/InParent).</summary>
		internal bool ActiveChain
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// A destroyed object silently ignores this; in Unity, using a destroyed object throws
			// MissingReferenceException.
			if (m_ActiveSelf == value || m_Destroyed) return;
			m_ActiveSelf = value;
			Runtime.Refresh(this);
		}

		// ---- components ----

		public Component AddComponent(Type componentType) { return Runtime.AddComponent(this, componentType); }

		public T AddComponent<T>() where T : Component { return (T)Runtime.AddComponent(this, typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (Component c in Runtime.ComponentsInChildren(this, type, includeInactive)) return c;
			return null;
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach (Component c in Runtime.ComponentsInChildren(this, typeof(T), includeInactive)) list.Add((T)(object)c);
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return new List<Component>(Runtime.ComponentsInChildren(this, type, includeInactive)).ToArray();
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.ActiveChain) continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		// ---- messages ----

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = Messages.SendMessage(this, methodName, value);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool found = false;
			foreach (GameObject go in Runtime.Hierarchy(this))
				if (Messages.SendMessage(go, methodName, parameter)) found = true;
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		// ---- find ----

		/// <summary>The first active object with this name; a name with '/' is a path (its ending, or from a root when it starts with '/').</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			foreach (GameObject go in Runtime.LiveObjects())
				if (go.activeInHierarchy && Runtime.MatchesPath(go, name)) return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined, or null, simply gives an empty array here, whereas Unity
		/// throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Runtime.LiveObjects())
				if (go.activeInHierarchy && go.m_Tag == tag) list.Add(go);
			return list.ToArray();
		}
	}
}
