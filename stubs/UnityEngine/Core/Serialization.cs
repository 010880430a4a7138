// Stand-in for Unity's serializer rules: which fields are serialized (public or [SerializeField], not
// [NonSerialized], of a serializable type), the deep copy Instantiate makes of them, and the defaults Unity's
// deserializer gives a scene or prefab component (null strings become "", null arrays/lists empty, null
// [Serializable] class fields new instances, and - the stand-in's own rule - null GameObject/component
// references blank child objects, a few levels deep).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class Serialization
	{
		/// <summary>
		/// Copy and FillPlain nest plain serializable objects at most this many levels here. Beyond
		/// that, Copy gives null for a class and the value itself for a struct, and FillPlain
		/// leaves the value as it is. Unity's serializer allows ten levels of nesting.
		/// </summary>
		const int MaxDepth = 7;
		internal const int MaxBlankLevel = 3;
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

		/// <summary>The serialized instance fields of a type, its bases' first.</summary>
		internal static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (s_Fields.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			if (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType))
				list.AddRange(Fields(type.BaseType));
			foreach (FieldInfo f in type.GetFields(Flags))
				if (IsSerializedField(f)) list.Add(f);
			s_Fields[type] = list;
			return list;
		}

		internal static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (IsSimple(t) || typeof(Object).IsAssignableFrom(t)) return true;
			Type element = ElementType(t);
			if (element != null) return ElementType(element) == null && (IsSimple(element) || typeof(Object).IsAssignableFrom(element) || IsPlainSerializable(element));
			return IsPlainSerializable(t);
		}

		static bool IsSimple(Type t)
		{
			return (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr)) || t.IsEnum || t == typeof(string);
		}

		/// <summary>A [Serializable] class or struct of the game or the engine (not a BCL type, delegate, generic or abstract).</summary>
		internal static bool IsPlainSerializable(Type t)
		{
			if (t.IsAbstract || t.IsInterface || t.IsGenericType || t.IsPointer || t.IsArray || !t.IsSerializable) return false;
			if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t) || IsSimple(t)) return false;
			string ns = t.Namespace ?? "";
			return ns != "System" && !ns.StartsWith("System.") && !ns.StartsWith("Microsoft.");
		}

		/// <summary>The element type of a one-dimensional array or List&lt;T&gt;, else null.</summary>
		internal static Type ElementType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}

		internal static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return FormatterServices.GetUninitializedObject(t);
			}
		}

		// ---------------------------------------------------------------- copy (Instantiate)

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
				f.SetValue(dst, Copy(f.GetValue(src), map, depth));
		}

		internal static object Copy(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) return null;
			Object o = value as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (IsSimple(t)) return value;
			if (t.IsArray)
			{
				Array src = (Array)value;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(Copy(src.GetValue(i), map, depth), i);
				return dst;
			}
			if (ElementType(t) != null)
			{
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) dst.Add(Copy(item, map, depth));
				return dst;
			}
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return value;
			if (depth >= MaxDepth) return t.IsValueType ? value : null;
			object copy = New(t);
			CopyFields(value, copy, map, depth + 1);
			return copy;
		}

		// ---------------------------------------------------------------- deserializer defaults (scene, prefab)

		/// <summary>Gives the component's serialized fields the values Unity's deserializer would, and a blank child
		/// object for each GameObject/component reference left null (level: how many blank levels are above it).</summary>
		internal static void FillNulls(Component c, int level, HashSet<string> keptEmpty = null)
		{
			if (c == null || c.m_Destroyed) return;
			Assembly engine = typeof(Object).Assembly;
			foreach (FieldInfo f in Fields(c.GetType()))
			{
				// the engine's own components: only the UI ones' sub-object references (ScrollRect.content, InputField.textComponent)
				if (f.DeclaringType.Assembly == engine && f.DeclaringType.Namespace != "UnityEngine.UI") continue;
				object v = f.GetValue(c);
				Type ft = f.FieldType;
				if (typeof(Object).IsAssignableFrom(ft))
				{
					if (v == null && level < MaxBlankLevel && (keptEmpty == null || !keptEmpty.Contains(f.Name)))
					{
						Object blank = MakeBlank(c, f.Name, ft, level);
						if (blank != null) f.SetValue(c, blank);
					}
				}
				else f.SetValue(c, FillPlain(v, ft, 0));
			}
		}

		static object FillPlain(object v, Type ft, int depth)
		{
			if (ft == typeof(string)) return v ?? "";
			Type element = ElementType(ft);
			if (element != null)
			{
				if (v == null) return ft.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(ft);
				if (IsPlainSerializable(element) && depth < MaxDepth)
				{
					IList list = (IList)v;
					for (int i = 0; i < list.Count; i++) list[i] = FillPlain(list[i], element, depth + 1);
				}
				return v;
			}
			if (!IsPlainSerializable(ft) || depth >= MaxDepth) return v;
			if (v == null) v = New(ft);
			foreach (FieldInfo f in Fields(v.GetType()))
			{
				if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				f.SetValue(v, FillPlain(f.GetValue(v), f.FieldType, depth + 1));
			}
			return v;
		}

		static Object MakeBlank(Component owner, string name, Type ft, int level)
		{
			bool isGameObject = ft == typeof(GameObject);
			bool isTransform = typeof(Transform).IsAssignableFrom(ft);
			bool isComponent = typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !isTransform && Runtime.IsAddable(ft);
			if (!isGameObject && !isTransform && !isComponent) return null;
			GameObject child = new GameObject(name);
			if (owner.transform is RectTransform || ft == typeof(RectTransform)) child.AddComponent(typeof(RectTransform));
			child.transform.SetParent(owner.transform, false);
			if (isGameObject) return child;
			if (isTransform) return child.transform;
			Component comp = child.AddComponent(ft);
			if (comp != null) FillNulls(comp, level + 1);
			return comp;
		}
	}

	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null) source = sourceComponent.gameObject;
			if (source == null) return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject copy;
			Runtime.Suspended++;
			try
			{
				copy = CloneObject(source, map, pairs);
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					Serialization.CopyFields(pair.Key, pair.Value, map, 0);
					Behaviour b = pair.Key as Behaviour;
					if (b != null) ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
				}
				copy.m_Name = source.m_Name + "(Clone)";
				Transform t = copy.m_Transform;
				Transform st = source.m_Transform;
				if (parent != null) t.SetParent(parent, false);
				if (position.HasValue)
				{
					t.position = position.Value;
					t.rotation = rotation ?? Quaternion.identity;
				}
				else if (parent == null || worldPositionStays)
				{
					t.position = st.position;
					t.rotation = st.rotation;
				}
			}
			finally
			{
				Runtime.Suspended--;
			}
			Runtime.Refresh(copy);
			return sourceComponent != null ? map[sourceComponent] : copy;
		}

		static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.m_Name);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			if (src.m_Transform is RectTransform) Runtime.AddComponent(dst, typeof(RectTransform));
			map[src] = dst;
			map[src.m_Transform] = dst.m_Transform;
			pairs.Add(new KeyValuePair<Component, Component>(src.m_Transform, dst.m_Transform));
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc = Runtime.CreateComponent(c.GetType(), dst);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				GameObject cc = CloneObject(child.m_GameObject, map, pairs);
				Runtime.Reparent(cc.m_Transform, dst.m_Transform, null);
			}
			return dst;
		}

		static Object CloneAsset(Object original)
		{
			ScriptableObject so = original as ScriptableObject;
			if (so != null)
			{
				ScriptableObject copy = (ScriptableObject)Serialization.New(original.GetType());
				Serialization.CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				Messages.Send(copy, "Awake");
				Messages.Send(copy, "OnEnable");
				return copy;
			}
			Object asset = original.ShallowCopy();
			asset.name = original.name + "(Clone)";
			return asset;
		}
	}
}
