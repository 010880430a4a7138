using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;

namespace Catastrophe
{
	public static class StringTools
	{
		/// <summary>Reads an enum value by name (any case); the fallback (else the default) and a warning when it is not one.</summary>
		public static T ParseEnum<T>(this string value, T? fallback = null) where T : struct
		{
			T result;
			if (!string.IsNullOrEmpty(value) && Enum.TryParse<T>(value, true, out result) && Enum.IsDefined(typeof(T), result))
			{
				return result;
			}
			Debug.LogWarningFormat("[StringTools] ParseEnum: \"{0}\" is not a {1}", value, typeof(T).Name);
			return fallback ?? default(T);
		}

		/// <summary>Reads an enum value from one cell of a spreadsheet row.</summary>
		public static T ParseEnum<T>(Dictionary<string, string> sheetData, string key) where T : struct
		{
			string value;
			sheetData.TryGetValue(key, out value);
			return ParseEnum<T>(value);
		}

		/// <summary>The hash of the string (HashedString's).</summary>
		public static uint StringToUInt(this string value)
		{
			return HashedString.StringToUInt(value);
		}
	}
}
