/*
 * Holds the outcome of a download batch and owns its WWW requests; Dispose, which the finalizer
 * also calls, disposes each request and drops both dictionaries.
 */
namespace Quavarel.Net
{
	using System.Collections.Generic;
	
	using UnityEngine;

	public class DownloadResult : System.IDisposable
	{
		public int totalFilesRequested;
		public int totalFilesDownloaded;
		public float downloadTime;
		
		public Dictionary<string, WWW> successfulFiles;
		public Dictionary<string, WWW> failedFiles;

		~DownloadResult()
		{
			this.Dispose();
		}

		/// <summary>
		/// A second call does nothing, since both dictionaries are null by then; the WWW results
		/// cannot be used afterwards.
		/// </summary>
		public void Dispose()
		{
			if (this.successfulFiles != null)
			{
				foreach (var obj in this.successfulFiles.Values)
				{
					if (obj != null)
					{
						obj.Dispose();
					}
				}

				this.successfulFiles.Clear();
				this.successfulFiles = null;
			}

			if (this.failedFiles != null)
			{
				foreach (var obj in this.failedFiles.Values)
				{
					if (obj != null)
					{
						obj.Dispose();
					}
				}

				this.failedFiles.Clear();
				this.failedFiles = null;
			}
		}
	}
}
