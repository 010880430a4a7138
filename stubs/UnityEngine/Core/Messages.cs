// Stand-in for Unity's message dispatch: finds Awake, Start, Update, OnEnable, ... and SendMessage targets by
// name through reflection (any access level, the most-derived declaration), and logs what a callback throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<ValueTuple<Type, string, int, int>, MethodInfo> s_Cache = new Dictionary<ValueTuple<Type, string, int, int>, MethodInfo>();

		/// <summary>The most-derived instance method of this name taking at most maxParams parameters, or exactly
		/// exactParams when exactParams &gt;= 0.</summary>
		internal static MethodInfo Find(Type type, string name, int exactParams, int maxParams)
		{
			ValueTuple<Type, string, int, int> key = ValueTuple.Create(type, name, exactParams, maxParams);
			MethodInfo found;
			if (s_Cache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (exactParams >= 0 ? n != exactParams : n > maxParams) continue;
					found = m;
					break;
				}
				if (found != null) break;
			}
			s_Cache[key] = found;
			return found;
		}

		internal static bool Has(object target, string name) { return Find(target.GetType(), name, 0, 0) != null; }

		/// <summary>Sends a lifecycle message (exact parameter count); true if the target has it.</summary>
		internal static bool Send(object target, string name, params object[] args)
		{
			MethodInfo m = Find(target.GetType(), name, args.Length, args.Length);
			if (m == null) return false;
			Call(target, m, args);
			return true;
		}

		/// <summary>SendMessage: every MonoBehaviour of the (active) object with a method of this name (no parameter, or one that takes value).</summary>
		internal static bool SendMessage(GameObject go, string name, object value)
		{
			bool found = false;
			if (go.m_IsTemplate || !go.activeInHierarchy) return false;   // not sent to inactive objects, as Unity
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				MethodInfo m = Find(mb.GetType(), name, -1, 1);
				if (m == null) continue;
				found = true;
				object[] args = m.GetParameters().Length == 1 ? new object[] { value } : new object[0];
				Call(mb, m, args);
			}
			return found;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			object result = null;
			try
			{
				result = m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target as Object);
				return null;
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e, target as Object);
				return null;
			}
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			if (routine != null && mb != null) Runtime.StartCoroutine(mb, routine, null);
			return result;
		}

		/// <summary>The IEnumerator that calling this method (for StartCoroutine(string)) returns, or null.</summary>
		internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = Find(mb.GetType(), name, -1, 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : new object[0];
			try
			{
				return (IEnumerator)m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, mb);
				return null;
			}
		}
	}
}
