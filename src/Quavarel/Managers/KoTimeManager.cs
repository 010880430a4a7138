using Quavarel;
using System;
using System.Collections;
using UnityEngine;

namespace Quavarel.Managers
{
	/// <summary>
	/// Manager that gets the current time from a source depending on the setting.
	/// </summary>
	public class KoTimeManager : KoSingletonManager<KoTimeManager>, IEventListener
	{
		#region Types
		public enum Source { Local, Internet }
		#endregion

		#region Constants
		public const string INTERNET_TIME_CALLBACK = "internetTimeCallback";

		public const string REQUEST_INTERNET_TIME = "REQUEST_INTERNET_TIME";
		#endregion

		#region Protected Fields
		protected const string NETWORK_LOG_CATEGORY = "Network";

		protected object mutex = new object();
		#endregion

		#region Public Properties and Fields
		public Source defaultSource;

		/// <summary>
		/// Set this to true to *TEST* whether you'd be able to run your app
		/// offline. This needs to be false before deployment
		/// </summary>
		public bool ForceInternetFail;

		/// <summary>
		/// The time in seconds between downloads of the Internet clock.
		/// No need to download the clock everytime we check the time
		/// but by the same token, we don't want the wrong time to persist
		/// forever
		/// </summary>
		public float minimumInternetDelaySeconds = 10;

		/// <summary>
		/// The time when we last downloaded internet time
		/// </summary>
		protected DateTime localTimeDownloadedInternet = new DateTime();


		protected volatile bool isDownloading;

		static private DateTime cachedNow;
		#endregion

		#region Properties
		/// <summary>
		/// Tries defaultSource, then the local clock, and every read refreshes CachedNow. Without a
		/// manager instance it uses DateTime.Now directly.
		/// </summary>
		public static DateTime Now
		{
			get
			{
				if(KoSingletonManager<KoTimeManager>.Exists)
				{
					DateTime? time = KoSingletonManager<KoTimeManager>.Get.TimeFromSource(KoSingletonManager<KoTimeManager>.Get.defaultSource);
					if(!time.HasValue)
					{
						time = KoSingletonManager<KoTimeManager>.Get.TimeFromSource(Source.Local);
						if(!time.HasValue)
						{
							time = new DateTime();
							KoLogger.LogError("Could not get local time. Returning default(DateTime)");
						}
					}
					cachedNow = time.Value;
				}
				else
				{
					cachedNow = DateTime.Now;
				}


				return cachedNow;
			}
		}

		/// <summary>
		/// This is the last value computed by Now. It is default(DateTime) until Now has been read
		/// once.
		/// </summary>
		public static DateTime CachedNow { get { return cachedNow; } }

		public bool HasInternetTime
		{
			// ForceInternetFail hides internet time, so Now falls back to the local clock.
			get { return this.timeSource != null && this.timeSource.CurrentTime.HasValue && !this.ForceInternetFail; }
		}
		#endregion

		#region Public Methods
		public void InvalidateInternetTime()
		{
			if(this.timeSource != null)
				this.timeSource.InvalidateTime();
		}

		public ITimeSource timeSource;

		private int downloadCoroutinesRunning;
		/// <summary>
		/// Internet yields null without usable internet time, while Local never does.
		/// </summary>
		public DateTime? TimeFromSource(Source source)
		{
			DateTime? time = null;
			switch(source)
			{
				case Source.Internet :
					if(this.HasInternetTime)
					{
						time = this.timeSource.CurrentTime;
					}
					break;

				case Source.Local :
					time = DateTime.Now;
					break;

				default :
					break;
			}

			return time;
		}
		#endregion

		#region Protected Methods
		public IEnumerator DownloadInternetTime()
		{
			// This counter lets RequestInternetTime skip starting a second coroutine. It is only
			// decremented after the waits below, so it stays raised while the device is offline.
			this.downloadCoroutinesRunning++;
			// first, we check if there is an internet connection at all
			while(Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return new WaitForSeconds(5);
			}

			//If we're here, we have an internet connection but do we 
			//know what time it is? Let's find out but only
			//if we haven't download recently
			lock(mutex)
			{
				// The first check always passes because localTimeDownloadedInternet starts at
				// default(DateTime). Abs lets a device clock moved backwards also trigger a
				// download.
				var deltaFromLastDownload = DateTime.Now - localTimeDownloadedInternet;
				try
				{
					if(Math.Abs(deltaFromLastDownload.TotalSeconds) >= this.minimumInternetDelaySeconds)
					{
						if(this.timeSource != null)
						{
							// This is set before DownloadTime so that a callback firing
							// synchronously can still clear it and release the wait below.
							this.isDownloading = true;
							this.timeSource.DownloadTime(this.InternetTimeCallback);
						}
					}

				}
				catch(Exception ex)
				{
					// Defensive code here in case we can't access the internet
					this.isDownloading = false;
					Debug.LogError("Internet Time failed " + ex);
				}
			}

			//hold up until we download
			while(this.isDownloading)
				yield return new WaitForEndOfFrame();

			this.downloadCoroutinesRunning--;

			//Dispatch an event letting listeners know that device time might have changed
			//as a result of an internet connection.
			KoEvents.DispatchEvent(KoTimeManager.INTERNET_TIME_CALLBACK, this.HasInternetTime, Now);

			KoLogger.Log(string.Format("[KoTimeManager] DownloadInternetTime| Has internet time: {0}. Current Time: {1}", this.HasInternetTime, Now));
		}
		#endregion

		#region MonoBehaviour Methods
		protected override void Awake()
		{
			base.Awake();

			Debug.Log("REQUEST INTERNET TIME : <b>Awake</b>");
			// Requested in Awake, before Start registers the event listener. timeSource must
			// already be assigned here or the request is ignored.
			this.RequestInternetTime();
		}

		protected override void Start()
		{
			base.Start();
			KoEvents.RegisterEventListener(KoTimeManager.REQUEST_INTERNET_TIME, this, this.OnRequestInternetTime);
		}

		protected override void OnDestroy()
		{
			KoEvents.RemoveListener(this);
			base.OnDestroy();
		}

		private void OnRequestInternetTime(EventParamsInfo epi)
		{
			this.RequestInternetTime();
		}

		private void RequestInternetTime()
		{
			// This code will prevent starting a new coroutine that downloads the time if there's one already running
			if(this.downloadCoroutinesRunning == 0 && this.timeSource != null)
			{
				Debug.Log("REQUEST INTERNET TIME : <b>OnRequestInternetTime</b>");
				this.StartCoroutine(DownloadInternetTime());
			}
			else
			{
				Debug.LogFormat("REQUEST INTERNET TIME IGNORED, already {0} running", this.downloadCoroutinesRunning);
			}
		}

		/// <summary>
		/// Regaining focus asks for fresh internet time, subject to the minimum delay.
		/// </summary>
		protected void OnApplicationFocus(bool isInFocus)
		{
			if(isInFocus)
			{
				this.RequestInternetTime();
			}
		}

		protected void InternetTimeCallback(System.DateTime? internetTime, string errors)
		{
			if(internetTime.HasValue)
			{
				lock(this.mutex)
				{
					// Only a successful download restarts the minimum delay, so a failure can be
					// retried at once.
					this.localTimeDownloadedInternet = System.DateTime.Now;
				}
			}

			if(!string.IsNullOrEmpty(errors))
			{
				KoLogger.LogError("[KoTimeManager] Errors while downloading time: " + errors);
			}

			// Clearing this flag ends the wait loop in DownloadInternetTime.
			this.isDownloading = false;
		}
		#endregion

	}
}
