// Stand-in for Unity's UnityEvent family: runtime listeners (AddListener, not copied by Instantiate) and
// persistent calls (serialized: set by a scene builder or a prefab file, copied by Instantiate with their target
// remapped, as Unity wires a Button's onClick in the editor). Invoke runs the persistent calls, then the listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call wired in the scene or prefab: a method (by name) of a target object, with no argument, the
	/// event's argument, the fixed argument m_Argument (converted to the method's parameter type), or the fixed
	/// object m_ObjectArgument.</summary>
	[Serializable]
	public sealed class PersistentCall
	{
		[SerializeField] internal Object m_Target;
		[SerializeField] internal string m_MethodName;
		[SerializeField] internal string m_Argument;
		[SerializeField] internal Object m_ObjectArgument;

		public PersistentCall() { }

		public PersistentCall(Object target, string methodName, string argument)
		{
			m_Target = target;
			m_MethodName = methodName;
			m_Argument = argument;
		}

		internal void Invoke(object[] eventArgs)
		{
			if (m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
			MethodInfo method = null;
			for (Type t = m_Target.GetType(); t != null && method == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == m_MethodName && m.GetParameters().Length <= 1) { method = m; break; }
			if (method == null)
			{
				Debug.LogError("UnityEvent: " + m_Target.GetType().Name + " has no method " + m_MethodName, m_Target);
				return;
			}
			ParameterInfo[] ps = method.GetParameters();
			object[] args = new object[0];
			if (ps.Length == 1)
			{
				if (m_ObjectArgument != null) args = new object[] { m_ObjectArgument };
				else if (m_Argument != null) args = new[] { System.Convert.ChangeType(m_Argument, ps[0].ParameterType, CultureInfo.InvariantCulture) };
				else if (eventArgs.Length == 1) args = eventArgs;
				else args = new object[] { null };
			}
			try
			{
				method.Invoke(m_Target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] internal List<PersistentCall> m_Calls = new List<PersistentCall>();

		/// <summary>Stand-in only (Unity wires these in the editor): adds a persistent call.</summary>
		public void AddPersistentCall(Object target, string methodName, string argument = null)
		{
			m_Calls.Add(new PersistentCall(target, methodName, argument));
		}

		protected void InvokePersistent(params object[] eventArgs)
		{
			foreach (PersistentCall call in m_Calls.ToArray())
				if (call != null) call.Invoke(eventArgs);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }
		public void RemoveAllListeners() { m_Listeners.Clear(); }

		public void Invoke()
		{
			InvokePersistent();
			foreach (UnityAction a in m_Listeners.ToArray()) a();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }
		public void RemoveAllListeners() { m_Listeners.Clear(); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0);
			foreach (UnityAction<T0> a in m_Listeners.ToArray()) a(arg0);
		}
	}
}
