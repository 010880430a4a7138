using System;
using Newtonsoft.Json;

namespace Quavarel
{
	/// <summary>
	/// Stores info about a single save file.
	/// This info is displayed in the save/load menu.
	/// </summary>
	public class KoSaveProfile
	{
		/// <summary>
		/// KoSaveSet matches this against activeSavePathName and initialSavePathName.
		/// </summary>
		public string name;
		public string path;
		public DateTime lastSavedTime;
		public Version version;

		public KoSaveProfile() { }
	}
}
