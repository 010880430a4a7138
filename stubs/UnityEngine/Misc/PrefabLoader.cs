// Stand-in for Unity's prefab assets: reads a prefab from Resources/<path>.prefab, a plain JSON file of the
// stand-in's own format (Unity's YAML is not read):
//
//   {
//     "name": "PopupShop",               optional; default: the file name
//     "active": true,                    optional; default true
//     "tag": "Untagged", "layer": 0,     optional
//     "components": [                    the object's components, in order
//       "Catastrophe.PopupShop",         a type name, full or simple (looked up in all loaded assemblies), or
//       { "type": "UnityEngine.UI.Text", "enabled": true,
//         "fields": { "text": "Shop", "color": { "r": 1, "g": 1, "b": 1, "a": 1 },
//                     "closeButton": "Frame/Close:Button" } },
//       { "type": "RectTransform", "fields": { "sizeDelta": { "x": 200, "y": 80 } } }
//     ],
//     "children": [ { same shape }, ... ]
//   }
//
// "fields" sets fields (any access level) or settable properties by name. Plain values are JSON as Unity's
// JsonUtility writes them (numbers, strings, arrays, objects of fields). A GameObject or component value is a
// path of child names from the prefab's root ("" the root itself, "Frame/Close"), optionally ":Type" for a
// component of that type on it (else the field's type); "res:Some/Path" loads another prefab from Resources. Any
// other Object value (Sprite, Material, TextAsset, ...) is a Resources path, or a JSON object of the fields of an
// asset made in place (an Animator's "runtimeAnimatorController": { "m_DefaultState": ..., "m_Clips": [...] }). Arrays and lists of references are
// JSON arrays of such strings. A Button's onClick (any UnityEvent) is wired with persistent calls:
//   "onClick": { "m_Calls": [ { "m_Target": ":PopupShop", "m_MethodName": "OnClickClose", "m_Argument": null } ] }
// (m_Argument, if set, is converted to the method's one parameter; m_ObjectArgument, a reference as above, is passed as
// it is; else the event's own argument is passed). A "Transform"/"RectTransform" entry sets the object's own transform (RectTransform
// replaces a plain one). Fields the file leaves empty get Unity's deserializer defaults and blank children
// (see Serialization.FillNulls). The prefab is a template: not in the scene, never awake, until instantiated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class PrefabLoader
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static GameObject Load(string file, string defaultName)
		{
			if (file == null) return null;
			JObject root;
			try
			{
				root = JObject.Parse(File.ReadAllText(file));
			}
			catch (Exception e)
			{
				Debug.LogError("Prefab " + file + " could not be read: " + e.Message);
				return null;
			}
			Runtime.CreatingTemplates++;
			try
			{
				List<KeyValuePair<Component, JObject>> pending = new List<KeyValuePair<Component, JObject>>();
				GameObject go = Build(root, null, defaultName, pending, file);
				List<Component> listed = new List<Component>();
				foreach (GameObject g in Runtime.Hierarchy(go)) listed.AddRange(g.m_Components);
				foreach (KeyValuePair<Component, JObject> kv in pending) ApplyFields(kv.Key, kv.Value, go, file);
				foreach (Component c in listed) Serialization.FillNulls(c, 0, KeptEmpty(c, pending));
				return go;
			}
			finally
			{
				Runtime.CreatingTemplates--;
			}
		}

		static GameObject Build(JObject node, Transform parent, string defaultName, List<KeyValuePair<Component, JObject>> pending, string file)
		{
			GameObject go = new GameObject((string)node["name"] ?? defaultName);
			if (node["active"] != null && node["active"].Type == JTokenType.Boolean) go.m_ActiveSelf = (bool)node["active"];
			if (node["tag"] != null) go.tag = (string)node["tag"];
			if (node["layer"] != null) go.layer = (int)node["layer"];
			if (parent != null) Runtime.Reparent(go.transform, parent, null);
			JArray components = node["components"] as JArray;
			if (components != null)
			{
				foreach (JToken entry in components)
				{
					string typeName = entry.Type == JTokenType.String ? (string)entry : (string)entry["type"];
					Type t = TypeNames.Find(typeName);
					if (t == null || !typeof(Component).IsAssignableFrom(t))
					{
						Debug.LogError("Prefab " + file + ": no component type '" + typeName + "'");
						continue;
					}
					Component c = typeof(Transform).IsAssignableFrom(t) ? go.AddComponent(t) : Runtime.AddComponent(go, t);
					if (c == null) continue;
					JObject obj = entry as JObject;
					if (obj == null) continue;
					Behaviour b = c as Behaviour;
					if (b != null && obj["enabled"] != null) b.m_Enabled = (bool)obj["enabled"];
					JObject fields = obj["fields"] as JObject;
					if (fields != null) pending.Add(new KeyValuePair<Component, JObject>(c, fields));
				}
			}
			JArray children = node["children"] as JArray;
			if (children != null)
				foreach (JToken child in children)
					if (child is JObject) Build((JObject)child, go.transform, "GameObject", pending, file);
			return go;
		}

		/// <summary>The fields that the file sets to null on this component ("highlight": null): they stay empty, as a
		/// reference set to "None" in Unity, rather than getting a blank child.</summary>
		static HashSet<string> KeptEmpty(Component c, List<KeyValuePair<Component, JObject>> pending)
		{
			HashSet<string> names = new HashSet<string>();
			foreach (KeyValuePair<Component, JObject> kv in pending)
				if (kv.Key == (object)c)
					foreach (JProperty p in kv.Value.Properties())
						if (p.Value.Type == JTokenType.Null) names.Add(p.Name);
			return names;
		}

		static void ApplyFields(Component c, JObject fields, GameObject root, string file)
		{
			foreach (JProperty p in fields.Properties())
			{
				try
				{
					if (!SetMember(c, p, root)) Debug.LogError("Prefab " + file + ": " + c.GetType().Name + " has no field '" + p.Name + "'");
				}
				catch (Exception e)
				{
					Debug.LogError("Prefab " + file + ": " + c.GetType().Name + "." + p.Name + ": " + e.Message);
				}
			}
		}

		/// <summary>Sets the field (or settable property) named by the JSON property on the target.</summary>
		static bool SetMember(object target, JProperty p, GameObject root)
		{
			FieldInfo f = FindField(target.GetType(), p.Name);
			if (f != null)
			{
				f.SetValue(target, Convert(p.Value, f.FieldType, root));
				return true;
			}
			// Unity's prefab data never sets properties, but here a writable property's setter
			// runs, with whatever code it holds.
			PropertyInfo prop = target.GetType().GetProperty(p.Name, Flags);
			if (prop != null && prop.CanWrite)
			{
				prop.SetValue(target, Convert(p.Value, prop.PropertyType, root), null);
				return true;
			}
			return false;
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Flags | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			return null;
		}

		static object Convert(JToken token, Type type, GameObject root)
		{
			if (token == null || token.Type == JTokenType.Null) return null;
			if (typeof(Object).IsAssignableFrom(type)) return Reference(token, type, root);
			Type element = Serialization.ElementType(type);
			if (element != null && typeof(Object).IsAssignableFrom(element))
			{
				List<object> items = new List<object>();
				foreach (JToken t in (JArray)token) items.Add(Reference(t, element, root));
				if (type.IsArray)
				{
					Array array = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
					return array;
				}
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in items) list.Add(item);
				return list;
			}
			JObject obj = token as JObject;
			if (obj != null && Serialization.IsPlainSerializable(type))
			{
				// field by field, so that references inside nested [Serializable] classes resolve too
				object value = Serialization.New(type);
				foreach (JProperty p in obj.Properties())
					if (!SetMember(value, p, root)) Debug.LogError("Prefab: " + type.Name + " has no field '" + p.Name + "'");
				return value;
			}
			if (element != null && token is JArray && Serialization.IsPlainSerializable(element))
			{
				JArray items = (JArray)token;
				Array array = Array.CreateInstance(element, items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], element, root), i);
				if (type.IsArray) return array;
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in array) list.Add(item);
				return list;
			}
			return token.ToObject(type, JsonSerializer.Create(JsonUtility.Settings));
		}

		/// <summary>A reference (a string, as below), or an asset made in place: a JSON object of the fields of a new
		/// asset of the field's type (an animator's controller with its clips and states, say).</summary>
		static Object Reference(JToken token, Type type, GameObject root)
		{
			JObject fields = token as JObject;
			if (fields == null) return Reference((string)token, type, root);
			Object asset = Resources.Blank(type, type.Name);
			foreach (JProperty p in fields.Properties())
				if (!SetMember(asset, p, root)) Debug.LogError("Prefab: " + type.Name + " has no field '" + p.Name + "'");
			return asset;
		}

		static Object Reference(string s, Type type, GameObject root)
		{
			if (s == null) return null;
			if (s.StartsWith("res:")) return Resources.Load(s.Substring(4), type);
			bool inHierarchy = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object);
			if (!inHierarchy) return Resources.Load(s, type);
			string path = s;
			Type componentType = type == typeof(Object) ? null : type;
			int colon = s.LastIndexOf(':');
			if (colon >= 0)
			{
				path = s.Substring(0, colon);
				componentType = TypeNames.Find(s.Substring(colon + 1)) ?? componentType;
			}
			// A reference follows child names, so renaming a child in the file breaks it, whereas
			// Unity's prefab references survive a rename.
			Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
			if (t == null) return type == typeof(Object) ? Resources.Load(s, type) : null;
			if (type == typeof(GameObject) || componentType == null) return t.gameObject;
			return t.gameObject.GetComponent(componentType);
		}
	}
}
