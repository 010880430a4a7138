// Stand-in helper for Unity's lookup of script classes by name (prefab files, CreateInstance(string)): a type by full
// or simple name among all loaded assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class TypeNames
	{
		static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

		internal static Type Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type found;
			if (s_Cache.TryGetValue(name, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				found = a.GetType(name, false);
				if (found != null) break;
			}
			if (found == null)
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = a.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type t in types)
						if (t != null && !t.IsNested && t.Name == name && typeof(Object).IsAssignableFrom(t)) { found = t; break; }
					if (found != null) break;
				}
			}
			s_Cache[name] = found;
			return found;
		}
	}
}
