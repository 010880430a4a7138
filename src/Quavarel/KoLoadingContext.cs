/*
 * Reads typed values back out of a string-keyed dictionary of strings and carries load metadata:
 * result, saved version and timestamp. Each Load method returns its fallback when the key is
 * absent. Otherwise it converts the stored text: numbers by parsing, dates and spans from tick
 * counts, assets through a static FromString on the target type, and objects through JSON.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Quavarel.Managers;
using Newtonsoft.Json;

namespace Quavarel
{
	/// <summary>
	/// Creates an object to be used when you are loading data.
	/// </summary>
	public class KoLoadingContext
	{
		public LoadResult loadResult;
		public Version savedWithVersion = new Version();
		public DateTime timestamp = new DateTime();

		//The data we will be serializing
		public Dictionary<string, string> _data;

		public KoLoadingContext()
		{
			_data = new Dictionary<string, string>();
		}

		public KoLoadingContext(Dictionary<string, string> data)
		{
			// The caller's dictionary is used directly, so later changes to it are seen by every
			// Load call.
			_data = data;
		}

		public int LoadInt(string key, int fallback = 0)
		{
			string value;
			if(_data.TryGetValue(key, out value))
			{
				// Text that is present but not a valid integer makes int.Parse throw instead of
				// returning the fallback.
				return int.Parse(value);
			}
			return fallback;
		}

		public float LoadFloat(string key, float fallback = 0f)
		{
			string value;
			if(_data.TryGetValue(key, out value))
			{
				return float.Parse(value);
			}
			return fallback;
		}

		public string LoadString(string key, string fallback = null)
		{
			string value;
			if(_data.TryGetValue(key, out value))
			{
				return value;
			}
			return fallback;
		}

		public double LoadDouble(string key, double fallback = 0)
		{
			string value;
			if(_data.TryGetValue(key, out value))
			{
				return double.Parse(value);
			}
			return fallback;
		}

		public DateTime LoadDateTime(string key, DateTime fallback = default(DateTime))
		{
			string value;
			if(_data.TryGetValue(key, out value))
			{
				return new DateTime(long.Parse(value));
			}
			return fallback;
		}

		public TimeSpan LoadTimeSpan(string key, TimeSpan fallback = default(TimeSpan))
		{
			string value;
			if(_data.TryGetValue(key, out value))
			{
				// The stored text is a count of 100-nanosecond ticks, so "10000000" becomes a
				// one-second span.
				return new TimeSpan(long.Parse(value));
			}
			return fallback;
		}

		public T LoadAsset<T>(string key, T fallback = default(T))
		{
			MethodInfo info;
			// FromString must be public and static and take one string, since it is invoked with
			// no target. If T lacks it, an error is logged and the fallback is returned even when
			// the key exists.
			if((info = typeof(T).GetMethod("FromString")) != null)
			{
				string value;
				if(_data.TryGetValue(key, out value))
				{
					return (T)info.Invoke(null, new object[] { value });	
				}				
			}
			else
			{
				Debug.LogError("The type \"" + typeof(T).Name + "\" does not have a function 'FromString'");
			}
			return fallback;
		}

		public T LoadObject<T>(string key, T fallback = default(T))
		{
			string value;
			if(_data.TryGetValue(key, out value))
			{
				return JsonConvert.DeserializeObject<T>(value);
			}
			return fallback;
		}

		public bool DoesKeyExist(string key)
		{
			return _data.ContainsKey (key);
		}
	}
}
