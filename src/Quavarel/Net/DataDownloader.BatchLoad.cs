/*
 * Download side of the downloader base: coroutines that fetch one URL or many with WWW, polling
 * once per fixed update until a request is done, has failed, or Timeout seconds have passed. Both
 * fill a DownloadResult with successful and failed requests keyed by URL. They set isDownloading
 * and downloadProgress while running and hand the result to the callback once at the end. The
 * encryptor and decryptor fields are used by the caching part of this class.
 */
namespace Quavarel.Net
{
	using System.Collections;
	using System.Collections.Generic;
	
	using UnityEngine;
	using Quavarel.Managers;

	public abstract partial class DataDownloader<DerivedType> : KoSingletonManager<DerivedType>, IDataDownloader where DerivedType : KoBaseMonoBehaviour, ILoadable
	{
		public const string LOG_CATEGORY = "Network";

		[SerializeField]
		protected int maximumDownloadThreads = 5;

		[SerializeField]
		protected float timeout = 30.0f;

		protected Dictionary<string, string> stringCache = new Dictionary<string, string>();

		protected bool isDownloading = false;
		protected float downloadProgress = 0.0f;
		protected string downloadProgressStr = null;

		/// <summary>
		/// The encryptor to use when caching files.
		/// </summary>
		public Cryptography.IEncryptor encryptor;

		/// <summary>
		/// The decryptor to use when opening cached files.
		/// </summary>
		public Cryptography.IDecryptor decryptor;

		public abstract bool IsConnectionAvailable();
		public abstract string GetFileURL(string key);
		public abstract string GetFileText(string key);
		public abstract Sprite GetFileSprite(string key);

		public float Timeout
		{
			get { return this.timeout; }
			set	{ this.timeout = value;	}
		}

		public int MaximumDownloadThreads
		{
			get { return this.maximumDownloadThreads;	}
			set { this.maximumDownloadThreads = value;	}
		}

		public virtual bool IsDownloading
		{
			get { return this.isDownloading; }
			protected set { this.isDownloading = value; }
		}

		public virtual float DownloadProgress
		{
			get { return this.downloadProgress; }
			protected set { this.downloadProgress = value; }
		}

		public virtual string DownloadProgressString
		{
			get { return this.downloadProgressStr; }
			protected set { this.downloadProgressStr = value; }
		}

		public virtual IEnumerator DownloadFile(string url, DataDownloaderCallback callback)
		{
			float elapsedTime = 0.0f;

			this.isDownloading = true;
			this.downloadProgress = 0.0f;

			DownloadResult result = new DownloadResult()
			{
				totalFilesRequested = 1,
				successfulFiles = new Dictionary<string, WWW>(),
				failedFiles = new Dictionary<string, WWW>(),
			};

			WWW request = new WWW(url);
			// Wait for the request to complete
			while (elapsedTime < this.Timeout && request.isDone == false && string.IsNullOrEmpty(request.error))
			{
				yield return new WaitForFixedUpdate();
				elapsedTime += Time.deltaTime;
			}

			// Anything not finished cleanly, including a request cut off by the timeout, is
			// recorded as failed and logged.
			if (request.isDone && string.IsNullOrEmpty(request.error))
			{
				result.totalFilesDownloaded++;
				result.successfulFiles[request.url] = request;
			}
			else
			{
				result.failedFiles[request.url] = request;
				KoLogger.LogError(LOG_CATEGORY, string.Format("[DataDownloader] Could not download url \"{0}\"\nError \"{1}\"", request.url, request.error));
			}

			// Seconds spent polling, summed from Time.deltaTime after each fixed-update wait.
			result.downloadTime = elapsedTime;

			this.isDownloading = false;
			// Progress reads 1 even after a failure.
			this.downloadProgress = 1;

			if (callback != null)
			{
				callback(result);
			}
		}

		public virtual IEnumerator BatchDownload(string[] urls, DataDownloaderCallback callback)
		{
			int runningThreads = 0;
			float elapsedTime = 0.0f;

			// One slot per allowed concurrent request, where a null slot is free; with zero slots
			// and at least one URL, nothing starts and the loop runs until Timeout.
			WWW[] requests = new WWW[this.MaximumDownloadThreads];
			Queue<string> urlQueue = new Queue<string>(urls);

			DownloadResult result = new DownloadResult()
			{
				totalFilesRequested = urls.Length,
				successfulFiles = new Dictionary<string, WWW>(),
				failedFiles = new Dictionary<string, WWW>(),
			};

			this.isDownloading = true;
			this.downloadProgress = 0.0f;

			// Ends when every queued URL has been started and harvested, or on timeout; an empty
			// url array skips the loop and leaves downloadTime at 0.
			while (elapsedTime < this.Timeout && (runningThreads != 0 || urlQueue.Count != 0))
			{
				for (int i = 0; i < requests.Length; ++i)
				{
					// Start a new WWW is we're slated for start a new request
					if (requests[i] == null && urlQueue.Count > 0)
					{
						// A slot filled in this pass is checked only on the next pass, because of
						// the else-if.
						requests[i] = new WWW(urlQueue.Dequeue());
						++runningThreads;
					}
					else if (requests[i] != null)
					{
						WWW request = requests[i];
						if (request.isDone && string.IsNullOrEmpty(request.error))
						{
							result.totalFilesDownloaded++;
							// Keyed by URL, so a repeated URL keeps only its last request while
							// totalFilesDownloaded still counts each success.
							result.successfulFiles[request.url] = request;
							--runningThreads;
							requests[i] = null;
						}
						else if (request.isDone)
						{
							result.failedFiles[request.url] = request;
							--runningThreads;
							requests[i] = null;
						}
					}
				}

				yield return new WaitForFixedUpdate();
				elapsedTime += Time.deltaTime;

				// Finished over requested: 3 done of 12 gives 0.25. Requests still in slots or in
				// the queue at timeout end up in neither dictionary.
				this.downloadProgress = (float)(result.successfulFiles.Count + result.failedFiles.Count) / (float)result.totalFilesRequested;
			}

			result.downloadTime = elapsedTime;

			this.downloadProgress = 1;
			this.isDownloading = false;

			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
