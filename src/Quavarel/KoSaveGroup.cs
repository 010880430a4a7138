using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel
{
	/// <summary>
	/// When you save data using KoSaveSystem, it does not save each key:value pair individually.
	/// Instead it creates a save group (a KoSaveGroup to be exact). These groups allow you
	/// to save data into manageable chunks when you're saving an enormous amount of data.
	/// </summary>
	public class KoSaveGroup
	{
		public string saveGroupKey;
		public Dictionary<string, string> data = new Dictionary<string, string>();
		public KoSaveGroup() { }
		/// <summary>
		/// Groups are equal when they have the same key and the same key/value pairs, in any order.
		/// Two groups sharing one data dictionary compare equal before saveGroupKey is checked.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(object.ReferenceEquals(obj, this))
			{
				return true;
			}
			KoSaveGroup other = obj as KoSaveGroup;
			if(object.ReferenceEquals(obj, null) || object.ReferenceEquals(this, null) || object.ReferenceEquals(other, null))
			{
				return false;
			}
			if(object.ReferenceEquals(data, other.data))
			{
				return true;
			}
			// Counts match, so finding every key of this group in the other with an equal value
			// proves both hold the same pairs.
			if(data == null || other.data == null || data.Count != other.data.Count)
			{
				return false;
			}
			if(saveGroupKey != other.saveGroupKey)
			{
				return false;
			}
			bool isIdentical = true;
			var enumerator = data.GetEnumerator();
			while(isIdentical && enumerator.MoveNext())
			{
				string thisKey = enumerator.Current.Key;
				string thisValue = enumerator.Current.Value;
				string otherValue = null;
				if(other.data.TryGetValue(thisKey, out otherValue))
				{
					isIdentical = otherValue == thisValue;
				}
				else
				{
					isIdentical = false;
				}
			}
			return isIdentical;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public override string ToString()
		{
			return string.Format("[KoSaveGroup]");
		}
	}
}
