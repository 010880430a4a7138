using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Quavarel.Managers;

namespace Quavarel
{
	/// <summary>
	/// A array wrapper that contains a list of save files along
	/// with which one was the most recently used. This can
	/// be serialized and deserialized to get current save files on disk.
	/// </summary>
	public class KoSaveSet
	{
		/// <summary>
		/// The file name that has the most recently save/load operation. 
		/// </summary>
		public string activeSavePathName;
		
		/// <summary>
		/// The file name that was opened when the game was started.
		/// </summary>
		public string initialSavePathName;
		public List<KoSaveProfile> profiles;
		
		[JsonIgnore]
		public int Count { get { return profiles != null ? profiles.Count : 0; } }
		[JsonIgnore]
		public KoSaveProfile ActiveSaveProfile
		{
			// The first profile whose name matches wins. If none matches, the result is null.
			get
			{
				KoSaveProfile profile = null;
				for(int i = 0; i < profiles.Count; ++i)
				{
					KoSaveProfile currProfile = profiles[i];
					if(currProfile.name == activeSavePathName)
					{
						profile = currProfile;
						break;
					}
				}
				return profile;
			}
			set
			{
				// KoSaveProfile does not override Equals, so only an instance already in profiles
				// is accepted. Any other profile is logged and the name is left unchanged, and
				// null clears it.
				if(value != null && profiles.Contains(value))
				{
					activeSavePathName = value.name;
				}
				else if(value != null)
				{
					KoLogger.LogError("Serialization", "ActiveSaveProfile+set: Provided profile is not in the set");
				}
				else
				{
					activeSavePathName = null;
				}
			}
		}
		[JsonIgnore]
		public KoSaveProfile InitialSaveProfile
		{
			get
			{
				KoSaveProfile profile = null;
				for(int i = 0; i < profiles.Count; ++i)
				{
					KoSaveProfile currProfile = profiles[i];
					if(currProfile.name == initialSavePathName)
					{
						profile = currProfile;
						break;
					}
				}
				return profile;
			}
			set
			{
				// Same rule as ActiveSaveProfile: only an instance from profiles is accepted, and
				// null clears the name.
				if(value != null && profiles.Contains(value))
				{
					initialSavePathName = value.name;
				}
				else if(value != null)
				{
					KoLogger.LogError("Serialization", "ActiveSaveProfile+set: Provided profile is not in the set");
				}
				else
				{
					initialSavePathName = null;
				}
			}
		}

		public KoSaveSet()
		{
			profiles = new List<KoSaveProfile>();
		}

		/// <summary>
		/// Returns the first profile with this name, or null. Names are not required to be unique.
		/// </summary>
		public KoSaveProfile this[string name]
		{
			get
			{
				KoSaveProfile profile = null;
				for(int i = 0; i < profiles.Count; ++i)
				{
					KoSaveProfile currProfile = profiles[i];
					if(currProfile.name == name)
					{
						profile = currProfile;
						break;
					}
				}
				return profile;
			}
		}

		public KoSaveProfile this[int index]
		{
			get
			{
				// Out-of-range indexes raise IndexOutOfRangeException instead of the
				// ArgumentOutOfRangeException that List throws.
				if(index < profiles.Count && index >= 0)
				{
					return profiles[index];
				}
				else
				{
					throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Deletes all profiles and files.
		/// </summary>
		public void DeleteAllProfiles()
		{
			// The active and initial names are kept. With the list empty, ActiveSaveProfile and
			// InitialSaveProfile then return null.
			if(profiles != null)
			{
				for(int i = 0; i < profiles.Count; ++i)
				{
					KoSaveProfile profile = profiles[i];
					if(profile != null)
					{
						// Files already gone are skipped. A File.Delete failure propagates before
						// the list is cleared.
						if(File.Exists(profile.path))
						{
							File.Delete(profile.path);
						}
					}
				}
				profiles.Clear();
			}
		}
	}
}
