/*
 * Downloads remote content at startup as a loadable manager. BeginLoad races every configured
 * bucket for the primary catalogue, walks nested catalogues breadth-first from the winning bucket,
 * and then sorts each listed file into required, automatic or on-demand groups. Required files are
 * fetched by a throttled batch coroutine that BeginLoad waits on. Automatic files are fetched
 * afterwards without blocking it, and on-demand files wait for StartOptionalDownload. Each file's
 * status lives in a shared SLAssetContext per id, which the batch loop updates every frame while
 * downloaded bytes go to KoSideloadingCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;

using Quavarel;
using Quavarel.Debugging;
using Quavarel.Managers;
using Newtonsoft.Json;

namespace Quavarel.Sideloading
{
	public class KoSideloader : KoLoadableManager<KoSideloader>, ILoadable
	{
		/// <summary>
		/// Pairs an in-flight catalogue request with the bucket it was sent to, so the winning
		/// bucket can be recorded when its request finishes.
		/// </summary>
		private class BucketDownloadRequest
		{
			public WWW www;
			public string bucket;
		}

		private delegate void PickBestBucketCallback(
			string bucket,
			SLCatalogue primaryCatalogue);

		private delegate void DownloadAllCataloguesCallback(
			List<SLCatalogue> catalogues);

		private delegate void BatchDownloadUpdate(
			int successfulDownloads,
			int failedDownloads,
			int totalDownloads);


		public const string LOG_CATEGORY = "Sideloading";
		/// <summary>
		/// Event name dispatched through KoEvents after every finished request, for catalogues and
		/// files alike, whether it succeeded or failed.
		/// </summary>
		public const string FILE_DOWNLOADED = "fileDownloaded";

		/// <summary>
		/// Flipped by the "Toggle SL GUI" debug button that BeginLoad registers.
		/// </summary>
		public bool enableDebugGUI;

		public SLCatalogue PrimaryCatalogue { get; private set; }
		public KoProgress RequiredFilesProgress { get; private set; }
		public bool IsDownloadingFiles { get; private set; }

		/// <summary>
		/// Bucket whose primary catalogue parsed first. Every later URL is formatted with it,
		/// including optional downloads started after loading has finished.
		/// </summary>
		private string fastestBucket;

		/// <summary>
		/// One context per asset id, created on first lookup and then changed in place by the
		/// download code, so anyone holding a context sees its state and progress change.
		/// </summary>
		private Dictionary<HashedString, SLAssetContext> assetContextLookup = new Dictionary<HashedString, SLAssetContext>();
		/// <summary>
		/// Shared list of pending optional downloads. DownloadAllFiles fills it with automatic
		/// files, StartOptionalDownload appends to it, and BatchDownloadFiles removes items from
		/// it, including items added while the batch runs.
		/// </summary>
		private List<SLAssetContext> optionalFilesToDownload = new List<SLAssetContext>();

		public KoSideloader() { }

		public int loaderPriority = -10;
		public override int LoadPrority
		{
			get
			{
				return this.loaderPriority;
			}
		}

		/// <summary>
		/// Sets the slot count in BatchDownloadFiles, so at most this many file requests run at
		/// once.
		/// </summary>
		[Range(1, 32)]
		public int maximumConcurrentDownloads = 8;

		/// <summary>
		/// This template is substituted for {base} before the other placeholders are replaced, so
		/// the {bucket}, {game} and {mode} it contains are filled in by FormatURL as well.
		/// </summary>
		public string baseURL = "{bucket}/{game}/{mode}";
		/// <summary>
		/// With the default templates and bucket B, this becomes B/&lt;app
		/// identifier&gt;/prod/&lt;game version&gt;/primaryCatalogue.json?t=&lt;random uint&gt;,
		/// and the random part differs for each request.
		/// </summary>
		public string primaryCataloguePath = "{base}/{version}/primaryCatalogue.json?t={random}";

		/// <summary>
		/// Candidate hosts raced against each other in PickBestBucket; a null entry is formatted as
		/// an empty string.
		/// </summary>
		public List<string> buckets = new List<string>
		{
			"https://us-east.content.example",
			"https://us-west.content.example",
			"https://europe.content.example",
			"https://asia.content.example",
			"https://southamerica.content.example"
		};

		/// <summary>
		/// Asset types that DownloadAllFiles will queue; files of any other type are skipped and
		/// get no context.
		/// </summary>
		public List<string> supportedTypes = new List<string>
		{
			SLAssetType.types.Text,
			SLAssetType.types.Texture,
			SLAssetType.types.AssetBundle
		};

		/// <summary>
		/// Runs three phases in order, awaiting each one, because each needs the previous result:
		/// first the bucket and primary catalogue, then the full catalogue list. The lambdas write
		/// into fields and a local before the next StartCoroutine reads them.
		/// </summary>
		public IEnumerator BeginLoad()
		{
			List<SLCatalogue> allCatalogues = null;

			KoDebugger.AddGeneralButton("Toggle SL GUI", () =>
			{
				this.enableDebugGUI = !this.enableDebugGUI;
			});

			yield return StartCoroutine(this.PickBestBucket((fastestBucket, fastestCatalogue) =>
			{
				this.fastestBucket = fastestBucket;
				this.PrimaryCatalogue = fastestCatalogue;
			}));

			yield return StartCoroutine(this.DownloadAllCatalogues(this.fastestBucket, this.PrimaryCatalogue, (result) =>
			{
				allCatalogues = result;
			}));

			// Returns once the required files are done, while automatic downloads keep running
			// afterwards.
			yield return StartCoroutine(DownloadAllFiles(this.fastestBucket, allCatalogues));

			KoLogger.Debug(LOG_CATEGORY, "[KoSideloader] Done loading all required files");
		}

		public void ResetData()
		{
		}

		/// <summary>
		/// Reports a completed, successful load unconditionally, even if no bucket answered or
		/// downloads failed.
		/// </summary>
		public LoadResponse GetLoadResponse()
		{
			return new LoadResponse()
			{
				loadComplete = true,
				success = true
			};
		}

		/// <summary>
		/// Never returns null. An unknown id gets a new context in the UnknownFile state, which is
		/// stored so later lookups return the same instance.
		/// </summary>
		public SLAssetContext GetAssetContext(string assetID)
		{
			SLAssetContext result = null;
			if (!this.assetContextLookup.TryGetValue(assetID, out result))
			{
				this.assetContextLookup[assetID] = result = new SLAssetContext(assetID)
				{
					state = SLAssetState.UnknownFile
				};
			}
			return result;
		}

		/// <summary>
		/// Only contexts in NeedsDownload are queued. Moving the state to PendingDownload makes a
		/// second call for the same context do nothing.
		/// </summary>
		public void StartOptionalDownload(SLAssetContext context)
		{
			if (context != null && context.state == SLAssetState.NeedsDownload)
			{
				context.state = SLAssetState.PendingDownload;
				context.progress = 0f;
				this.optionalFilesToDownload.Add(context);
				// A running batch is either the optional one, which drains this same list, or the
				// required one, after which DownloadAllFiles starts a batch over this list, so the
				// item is picked up either way.
				if (!IsDownloadingFiles)
				{
					KoLogger.Debug(LOG_CATEGORY, "[KoSideloader] Optional file coroutine is not running, starting a new one");

					StartCoroutine(this.BatchDownloadFiles(this.fastestBucket, this.optionalFilesToDownload));
				}
			}
		}

		/// <summary>
		/// Sends a request to every bucket at once and polls them each frame. The first response
		/// that parses to a non-null catalogue wins, but the loop still waits for every request to
		/// finish before calling back. If none succeeds, the callback receives null for both
		/// values.
		/// </summary>
		private IEnumerator PickBestBucket(PickBestBucketCallback callback)
		{
			List<BucketDownloadRequest> wwwRequests = new List<BucketDownloadRequest>();
			string fastestBucket = null;
			SLCatalogue fastestCatalogue = null;

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			for (int i = 0; i < this.buckets.Count; i++)
			{
				string url = this.FormatURL(this.primaryCataloguePath, this.buckets[i] ?? string.Empty);

				WWW www = new WWW(url);

				wwwRequests.Add(new BucketDownloadRequest()
				{
					www = www,
					bucket = this.buckets[i]
				});
			}

			while (wwwRequests.Count > 0)
			{
				for (int i = 0; i < wwwRequests.Count; i++)
				{
					BucketDownloadRequest request = wwwRequests[i];
					WWW www = request.www;

					if (www.isDone)
					{
						KoEvents.DispatchEvent(FILE_DOWNLOADED);

						if (string.IsNullOrEmpty(www.error))
						{
							try
							{
								string rawJSON = www.text;
								SLCatalogue loaded = JsonConvert.DeserializeObject<SLCatalogue>(rawJSON);

								// Later successful responses are only logged, so arrival order
								// alone decides the bucket.
								if (loaded != null && fastestCatalogue == null)
								{
									fastestBucket = request.bucket;
									fastestCatalogue = loaded;
									KoLogger.Log(LOG_CATEGORY,
												String.Format("[KoSideloader] Downloaded fastest catalogue at url: {0}\nIn {1} seconds\nNew fastest bucket: {2}",
														www.url,
														stopwatch.Elapsed.TotalSeconds,
														request.bucket));
								}
								else
								{
									KoLogger.Log(LOG_CATEGORY,
												String.Format("[KoSideloader] Downloaded slower or empty catalogue at url: {0}",
														www.url));
								}
							}
							catch (Exception exception)
							{
								KoLogger.LogException(exception);
							}
						}
						else
						{
							KoLogger.LogError(LOG_CATEGORY,
											String.Format("[KoSideloader] Unable to download catalogue at url: {0}\nReason: {1}",
												www.url,
												www.error));
						}

						// Decrementing i keeps the next request from being skipped when removal
						// shifts the list left.
						wwwRequests.RemoveAt(i--);
					}
				}

				yield return null;
			}

			if (callback != null)
			{
				callback(fastestBucket, fastestCatalogue);
			}
		}

		/// <summary>
		/// Works breadth-first, listing the primary catalogue first. Each entry of type Catalogue
		/// is fetched one at a time from the same bucket and queued so its own entries get scanned.
		/// Sub-catalogues that fail to download or parse are logged and skipped. With a null
		/// primary catalogue or an empty bucket, the callback receives an empty list.
		/// </summary>
		private IEnumerator DownloadAllCatalogues(string bucket, SLCatalogue primaryCatalogue, DownloadAllCataloguesCallback callback)
		{
			List<SLCatalogue> result = new List<SLCatalogue>();

			if (!string.IsNullOrEmpty(bucket) && primaryCatalogue != null)
			{
				Queue<SLCatalogue> cataloguesToParse = new Queue<SLCatalogue>();

				cataloguesToParse.Enqueue(primaryCatalogue);

				while (cataloguesToParse.Count > 0)
				{
					SLCatalogue catalogue = cataloguesToParse.Dequeue();
					result.Add(catalogue);

					for (int i = 0; i < catalogue.files.Count; i++)
					{
						SLAssetMetaData fileMeta = catalogue.files[i];

						if (fileMeta.assetType == SLAssetType.types.Catalogue)
						{
							string url = this.FormatURL(fileMeta.url, bucket);

							WWW www = new WWW(url);
							yield return www;

							KoEvents.DispatchEvent(FILE_DOWNLOADED);

							if (string.IsNullOrEmpty(www.error))
							{
								try
								{
									string rawJSON = www.text;
									SLCatalogue loaded = JsonConvert.DeserializeObject<SLCatalogue>(rawJSON);

									if (loaded != null)
									{
										cataloguesToParse.Enqueue(loaded);

										KoLogger.Log(LOG_CATEGORY,
													 String.Format("[KoSideloader] Downloaded secondary catalogue at url: {0}",
														 www.url));
									}
								}
								catch (Exception exception)
								{
									KoLogger.LogException(exception);
								}
							}
							else
							{
								KoLogger.LogError(LOG_CATEGORY,
													String.Format("[KoSideloader] Unable to download catalogue at url: {0}\nReason: {1}",
														www.url,
														www.error));
							}
						}

						// Waits one frame per file entry, whether or not that entry was a
						// catalogue.
						yield return null;
					}
				}
			}
			else
			{
				KoLogger.LogWarning(LOG_CATEGORY, "[KoSideloader] unable to download catalogues, primary catalogue is null");
			}

			if (callback != null)
			{
				callback(result);
			}
		}

		/// <summary>
		/// Classifies every file from every catalogue, then downloads the required ones and waits
		/// for them, then starts the automatic ones without waiting.
		/// </summary>
		private IEnumerator DownloadAllFiles(string bucket, IList<SLCatalogue> catalogues)
		{
			List<SLAssetContext> requiredFilesToDownload = new List<SLAssetContext>();

			for (int i = 0; i < catalogues.Count; i++)
			{
				SLCatalogue catalogue = catalogues[i];

				for (int s = 0; s < catalogue.files.Count; s++)
				{
					SLAssetMetaData meta = catalogue.files[s];
					if (meta.IsSupportedPlatform())
					{
						// Cache metadata is consulted only when the cache singleton exists;
						// otherwise every qualifying file is treated as new.
						SLAssetMetaData? cacheMeta = KoSingletonManager<KoSideloadingCache>.Exists
							? KoSingletonManager<KoSideloadingCache>.Get.GetAssetMetaData(meta.id, true)
							: null;

						if ((meta.assetType != SLAssetType.types.Catalogue) // We don't have to download a file is it's a catalogue, we'll grab the file when we glance through the catalogues
							&& this.supportedTypes.Contains(meta.assetType) // We don't, or can't support downloading the file
							&& !(cacheMeta != null && meta.hash == cacheMeta.Value.hash)) // We already have the same file marked in the cache DB
						{
							// Required takes precedence, so a file flagged both Required and
							// AutomaticallyDownload goes only to the required list.
							if ((meta.flags & SLAssetFlags.Required) != 0)
							{
								SLAssetContext assetContext = this.GetAssetContext(meta.id);
								assetContext.metaData = meta;
								assetContext.state = SLAssetState.PendingDownload;
								assetContext.progress = 0f;

								requiredFilesToDownload.Add(assetContext);
							}
							else if ((meta.flags & SLAssetFlags.AutomaticallyDownload) != 0)
							{
								SLAssetContext assetContext = this.GetAssetContext(meta.id);
								assetContext.metaData = meta;
								assetContext.state = SLAssetState.PendingDownload;
								assetContext.progress = 0f;

								optionalFilesToDownload.Add(assetContext);
							}
							else
							{
								// A file with neither flag gets a context in NeedsDownload and is
								// fetched only when StartOptionalDownload is called for it.
								SLAssetContext assetContext = this.GetAssetContext(meta.id);
								assetContext.metaData = meta;
								assetContext.state = SLAssetState.NeedsDownload;
								assetContext.progress = 0f;
							}
						}
					}
				}

				yield return null;
			}

			// Set before the batch starts so the total is available before any file finishes; with
			// no required files, totalSteps is 0.
			this.RequiredFilesProgress = new KoProgress()
			{
				totalSteps = requiredFilesToDownload.Count
			};

			yield return StartCoroutine(this.BatchDownloadFiles(bucket, requiredFilesToDownload,
				(successful, failed, total) =>
				{
					// Each finished file, whether it succeeded or failed, replaces the progress
					// object. For example, 3 successes and 1 failure out of 10 gives step 4 of 10.
					this.RequiredFilesProgress = new KoProgress()
					{
						totalSteps = total,
						currentStepIndex = successful + failed
					};
				}));

			// Not awaited, so BeginLoad completes while the automatic downloads continue.
			StartCoroutine(this.BatchDownloadFiles(bucket, this.optionalFilesToDownload));
		}

		/// <summary>
		/// Each frame, every slot is checked once. An empty slot takes the next file, a finished
		/// slot stores its bytes in the cache and updates the context, and a running slot copies
		/// its progress into the context. The loop ends when no slot is busy and the list is empty,
		/// and the list passed in is consumed in place.
		/// </summary>
		private IEnumerator BatchDownloadFiles(string bucket, List<SLAssetContext> filesToDownload, BatchDownloadUpdate updateCallback = null)
		{
			// Stays true for the whole run and is cleared at the end; StartOptionalDownload reads
			// it to decide whether to start a batch.
			this.IsDownloadingFiles = true;

			int runningThreads = 0;
			int successfulDownloads = 0;
			int failedDownloads = 0;
			// Captured at the start, so files appended to the list later are downloaded but not
			// counted in the total.
			int totalFiles = filesToDownload.Count;
			SLAssetMetaData[] metas = new SLAssetMetaData[this.maximumConcurrentDownloads];
			WWW[] requests = new WWW[this.maximumConcurrentDownloads];

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			while (runningThreads != 0 || filesToDownload.Count > 0)
			{
				for (int i = 0; i < requests.Length; i++)
				{
					WWW request = requests[i];

					if (request == null && filesToDownload.Count > 0)
					{
						// Sorting before each pick lets the comparison defined on SLAssetContext
						// set the order, even for items appended mid-run. The last element after
						// sorting is the one taken.
						filesToDownload.Sort();

						SLAssetContext asset = filesToDownload[filesToDownload.Count - 1];
						SLAssetMetaData meta = asset.metaData;
						filesToDownload.RemoveAt(filesToDownload.Count - 1);

						string url = this.FormatURL(meta.url, bucket);

						requests[i] = request = new WWW(url);
						metas[i] = meta;
						runningThreads++;

						asset.state = SLAssetState.Downloading;
						asset.progress = 0f;
					}
					else if (request != null && request.isDone)
					{
						SLAssetMetaData meta = metas[i];

						requests[i] = null;
						runningThreads--;

						KoEvents.DispatchEvent(FILE_DOWNLOADED);

						if (string.IsNullOrEmpty(request.error))
						{
							successfulDownloads++;

							KoSingletonManager<KoSideloadingCache>.Get.StoreAsset(meta, request.bytes);

							KoLogger.Log(LOG_CATEGORY,
										String.Format("[KoSideloader] Successfully downloaded file `{0}` in `{1}` seconds",
											meta.id,
											stopwatch.Elapsed.TotalSeconds.ToString("0.00")));

							SLAssetContext asset = this.GetAssetContext(meta.id);
							asset.state = SLAssetState.Downloaded;
							asset.progress = 1f;
						}
						else
						{
							failedDownloads++;

							KoLogger.LogError(LOG_CATEGORY,
												String.Format("[KoSideloader] Failed to download file `{0}`\nReason: {1}",
													request.url,
													request.error));

							SLAssetContext asset = this.GetAssetContext(meta.id);
							asset.state = SLAssetState.Error;
							// Failed files also get progress 1, so only the state tells success
							// apart from failure.
							asset.progress = 1f;
						}

						if (updateCallback != null)
						{
							updateCallback(successfulDownloads, failedDownloads, totalFiles);
						}
					}
					else if (request != null)
					{
						SLAssetMetaData meta = metas[i];
						SLAssetContext asset = this.GetAssetContext(meta.id);
						asset.progress = request.progress;
					}
				}

				yield return null;
			}

			KoLogger.Log(LOG_CATEGORY,
							String.Format("[KoSideloader] Downloaded {0} of {1} files in {2} seconds",
								successfulDownloads,
								totalFiles,
								stopwatch.Elapsed.TotalSeconds.ToString("0.00")));
			this.IsDownloadingFiles = false;
		}

		/// <summary>
		/// Replaces placeholders in a fixed order, with {base} first so that placeholders inside
		/// baseURL are handled by the later steps. A null or empty mode becomes "prod", and each
		/// call draws a new random number for {random}.
		/// </summary>
		private string FormatURL(string url, string bucket, string mode = null)
		{
			if (string.IsNullOrEmpty(mode))
			{
				mode = "prod";
			}

			string result = url.Replace("{base}", this.baseURL ?? string.Empty);
			result = result.Replace("{mode}", mode);
			result = result.Replace("{game}", Application.identifier);
			result = result.Replace("{bucket}", bucket ?? string.Empty);
			result = result.Replace("{version}", Constants.gameVersion.ToString("x.y.z"));
			// The cast to uint keeps a minus sign out of the query value.
			result = result.Replace("{random}", ((uint)KoRandomizer.Next()).ToString());

			return result;
		}

		#region ILoadable
		// Needed to disambigiute between the node and manager classes
		bool ILoadable.IsLoaded
		{
			get
			{
				return this.IsLoaded;
			}
			set
			{
				this.IsLoaded = value;
			}
		}
		#endregion
	}
}
