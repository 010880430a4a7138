using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Quavarel
{
	/// <summary>
	/// Creates an object to be used when you are saving data.
	/// </summary>
	public class KoSavingContext
	{
		//Whether or not the save encountered an error while saving.
		public bool didEncounterError;
		public Version savedWithVersion = new Version();

		//The data we will be serializing
		public Dictionary<string, string> _data;

		/// <summary>
		/// Writes go straight into the caller's dictionary, and a repeated key overwrites the
		/// earlier value.
		/// </summary>
		public KoSavingContext(Dictionary<string, string> data)
		{
			_data = data;
		}

		public void SaveInt(string key, int value)
		{
			_data[key] = value.ToString();
		}

		public void SaveFloat(string key, float value)
		{
			// Formats with the current culture, and LoadFloat parses with the current culture, so
			// both must run under the same culture.
			_data[key] = value.ToString();
		}

		public void SaveString(string key, string value)
		{
			_data[key] = value;
		}

		public void SaveDouble(string key, double value)
		{
			_data[key] = value.ToString();
		}

		public void SaveDateTime(string key, DateTime value)
		{
			// Only ticks are stored, so LoadDateTime restores the instant with
			// DateTimeKind.Unspecified.
			_data[key] = value.Ticks.ToString();
		}

		public void SaveTimeSpan(string key, TimeSpan value)
		{
			_data[key] = value.Ticks.ToString();
		}

		public void SaveAsset(string key, ISavableAsset asset)
		{
			// A null asset writes nothing, so any earlier value under the key remains.
			if(asset != null)
			{
				// LoadAsset passes this text to the asset type's static FromString.
				_data[key] = asset.ToString();
			}
		}

		public void SaveObject(string key, object value)
		{
			_data[key] = JsonConvert.SerializeObject(value);
		}
		public bool DoesKeyExist(string key)
		{
			return _data.ContainsKey (key);
		}
	}
}
