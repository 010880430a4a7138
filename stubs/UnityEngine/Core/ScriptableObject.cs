// Stand-in for Unity's ScriptableObject: a data object that lives outside the scene; CreateInstance sends Awake and OnEnable.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
			ScriptableObject so = (ScriptableObject)Serialization.New(type);
			Messages.Send(so, "Awake");
			Messages.Send(so, "OnEnable");
			return so;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			return CreateInstance(TypeNames.Find(className));
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
