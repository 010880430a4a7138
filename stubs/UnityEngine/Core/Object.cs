// Stand-in for Unity's Object: base of everything the engine owns; name, instance id, ==/!= and bool treating
// destroyed objects as null, Instantiate (a deep copy), Destroy (at the end of the frame), DontDestroyOnLoad, FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID;

		internal string m_Name = "";
		internal bool m_Destroyed;
		int m_InstanceID = ++s_NextInstanceID;

		public string name
		{
			get
			{
				Component c = this as Component;
				if (c != null) return c.m_GameObject != null ? c.m_GameObject.m_Name : "";
				return m_Name;
			}
			set
			{
				Component c = this as Component;
				if (c != null) { if (c.m_GameObject != null) c.m_GameObject.m_Name = value ?? ""; }
				else m_Name = value ?? "";
			}
		}

		public int GetInstanceID() { return m_InstanceID; }

		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = ++s_NextInstanceID;
			copy.m_Destroyed = false;
			return copy;
		}

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if ((object)o == null && other != null) return false;
			return CompareBaseObjects(this, o);
		}

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lNull = IsNull(lhs);
			bool rNull = IsNull(rhs);
			if (lNull && rNull) return true;
			if (lNull || rNull) return false;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// ---- Instantiate ----

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, false, position, rotation); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, false, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, position, rotation); }

		// ---- Destroy ----

		/// <summary>Destroys the object at the end of the frame (after t seconds when t &gt; 0).</summary>
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Runtime.QueueDestroy(obj, t);
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			// allowDestroyingAssets is ignored, so prefab templates are destroyed too; Unity
			// refuses to destroy assets unless it is true.
			Runtime.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null) go = c.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = Runtime.FindObjects(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			return Runtime.FindObjects(type).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Runtime.FindObjects(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
	}

}
