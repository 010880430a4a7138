/*
 * Holds a snapshot's id and display name as JSON-serialized properties that only the class or
 * subclasses can set after construction.
 */
using System;
using Newtonsoft.Json;

namespace Quavarel.Debugging
{
	public class SnapshotInfo
	{
		/// <summary>
		/// Needed for activator/deactivator.
		/// </summary>
		[Obsolete("For activator use only", true)]
		public SnapshotInfo() { }

		public SnapshotInfo(string id, string humanReadableName)
		{
			this.id = id;
			this.humanReadableName = humanReadableName;
		}

		[JsonProperty]
		public string id { get; protected set; }

		[JsonProperty]
		public string humanReadableName { get; protected set; }
	}
}
