using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel
{	
	/// <summary>
	/// This is a helper class that allows you to register save keys and
	/// associated them with save groups. When doing a save, data
	/// from a given save key is put into a save group that is
	/// associted with the save key.
	/// </summary>
	public class KoSaveGroupFactory
	{
		/// <summary>
		/// Group for save keys that were never registered. IsGroupKeyRegistered always accepts it,
		/// though it is not in registeredGroupKeys.
		/// </summary>
		public string miscSaveKey = "other";
		
		protected Dictionary<string, string> saveKeyToGroupKey = new Dictionary<string, string>();
		protected HashSet<string> registeredGroupKeys = new HashSet<string>();
		
		public KoSaveGroupFactory() { }

		public void RegisterSaveKey(string saveKey, string groupKey)
		{
			// Registering a save key again moves it to the new group, and the old group key stays
			// registered.
			saveKeyToGroupKey[saveKey] = groupKey;
			if(!registeredGroupKeys.Contains(groupKey))
			{
				registeredGroupKeys.Add(groupKey);
			}
		}

		public bool IsGroupKeyRegistered(string groupKey)
		{
			return groupKey == miscSaveKey || registeredGroupKeys.Contains(groupKey);
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the set. miscSaveKey appears only if it was
		/// registered explicitly.
		/// </summary>
		public List<string> GetRegisteredKeys()
		{
			return new List<string>(registeredGroupKeys);
		}

		/// <summary>
		/// Splits a flat map into groups keyed by group key. A group is created only when at least
		/// one key maps to it, and null data yields an empty map.
		/// </summary>
		public Dictionary<string, KoSaveGroup> ConstructSaveGroups(Dictionary<string, string> data)
		{
			Dictionary<string, KoSaveGroup> saveGroups = new Dictionary<string, KoSaveGroup>();
			if(data != null)
			{
				var enumerator = data.GetEnumerator();
				while(enumerator.MoveNext())
				{
					var kv = enumerator.Current;
					string currKey = kv.Key;
					string currValue = kv.Value;
					string groupKey = null;
					KoSaveGroup currGroup = null;
					if(!saveKeyToGroupKey.TryGetValue(currKey, out groupKey))
					{
						groupKey = miscSaveKey;
					}

					if(!saveGroups.TryGetValue(groupKey, out currGroup))
					{
						currGroup = new KoSaveGroup();
						saveGroups[groupKey] = currGroup;

						currGroup.saveGroupKey = groupKey;
					}

					currGroup.data[currKey] = currValue;
				}
			}
			return saveGroups;
		}
	}
}
