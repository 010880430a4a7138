using PlayFab;
using PlayFab.ClientModels;
using Quavarel.Managers;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Social;
using PlayFab.Json;
using Quavarel.Extensions;
using Quavarel.Utils;
using Quavarel.PlayFab;
using System.Linq;

namespace Quavarel.Utils
{
    /// <summary>
    /// Manages logging in using PlayFab API. Also handles getting the catalogue's news items, user and title data, and running CloudScript functions.
    /// </summary>
    public abstract class KoPlayFabManager : KoLoadableManager<KoPlayFabManager>, ILoadable, ICloudSource, ITimeSource, IOverlaySource
    {
        public const string CURRENCY_CODE_REAL_MONEY = "RM";

        public const string LOG_CATEGORY = "PlayFab";

        /// <summary>
        /// Callback specifically for CloudScript functions. Receives a dictionary of string->string from PlayFab, containing the return results of the cloud script.
        /// </summary>
        public delegate void CloudScriptResultDelegate(Dictionary<string, string> results);

        /// <summary>
        /// Callback/handler for cloudscripts which resulted in an error.
        /// </summary>
        public delegate void CloudScriptErrorDelegate();

        /// <summary>
        /// Types of requests the PlayFab manager can send out. Used as a key to determine which callback will be invoked, if any.
        /// </summary>
        protected enum RequestType
        {
            Login,
            SetDisplayName,
            LinkCustomID,
            DownloadNews,
            DownloadUserData,
            UploadUserData,
            DownloadReadOnlyUserData,
            DownloadTitleData,
            GotLeaderboardData,
            RunCloudScript,
            UploadScore,
			GetCatalogueItems,
            GetInventoryItems,
			ConsumeInventoryItem,
            ValidateIOSReceipt,
            ValidateGooglePlayReceipt,
        }
		
        /// <summary>
        /// The user data downloaded for this user.
        /// </summary>
        public Dictionary<string, string> userData;

        /// <summary>
        /// Readonly user data for this user.
        /// </summary>
        protected Dictionary<string, string> readonlyUserData;

        /// <summary>
        /// Title data available to all users at all times.
        /// </summary>
        protected Dictionary<string, string> titleData;

        #region CloudScript Variables

        /// <summary>
        /// When cloud scripts return, their result is stored here after being converted from a string->object into a string->string dictionary.
        /// </summary>
        private CloudScriptResultDelegate scriptResultCallbak;

        /// <summary>
        /// When cloud scripts teturn with an error, it can be handled using this callback.
        /// </summary>
        private CloudScriptErrorDelegate scriptErrorCallback;

        #endregion

        #region Leaderboard Variables

        /// <summary>
        /// Global list of leaderboard ranks.
        /// </summary>
        List<PlayerLeaderboardEntry> leaderboard;

        /// <summary>
        /// Leaderboard ranks around the authenticated user.
        /// </summary>
        List<PlayerLeaderboardEntry> leaderboardAroundUser;

        /// <summary>
        /// List of leaderboard ranks for the local friends list.
        /// </summary>
        List<PlayerLeaderboardEntry> friendLeaderboard;

        /// <summary>
        /// Leaderboard ranks for the local friends list, around the authenticate user.
        /// </summary>
        List<PlayerLeaderboardEntry> friendLeaderboardAroundUser;

        #endregion


        #region Catalogue Variables

        /// <summary>
        /// Dictionary of catalogue item skus to item data. Each string key is a catalogue sku.
        /// </summary>
        public Dictionary<string, List<CatalogItem>> catalogueItems;

        /// <summary>
        /// The items acquired by this user.
        /// </summary>
        public List<ItemInstance> inventoryItems;

        #endregion

        #region Cloud Script Time Variables

        /// <summary>
        /// Whether or not we have received an accurate update to the time.
        /// </summary>
        private bool gotInternetTime = false;

        /// <summary>
        /// Last retrieved time from internet.
        /// </summary>
        private DateTime lastRetrievedTime = DateTime.Now;

        /// <summary>
        /// Last time we synced with server.
        /// </summary>
        private DateTime lastSyncTime = DateTime.Now;

        /// <summary>
        /// Whether or not we're currently syncing the time.
        /// </summary>
        private bool syncingTime = false;

        /// <summary>
        /// Whether or not to attempt to update the time from the internet.
        /// </summary>
        [SerializeField]
        protected bool syncTimeFromServer = false;

        /// <summary>
        /// The frequency (eg every 10 seconds) to send time scriptss to the server to sync the time using an internet time source.
        /// </summary>
        [SerializeField]
        protected int heartbeatFrequencySeconds = 10;

        #endregion

        /// <summary>
        /// Unix time epoch.
        /// </summary>
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);              

        [Tooltip("Required. The PlayFab ID for this title")]
        public string titleID;

        [Tooltip("Optional. The PlayFab secret developer key for Server and Admin requests")]
        public string secretKey;

        protected string playfabID;

        protected string sessionToken;

        #region Request Callbacks

        /// <summary>
        /// When requests are sent out, the type sent is used as a key to store the closure of your callback in. This way, when they return, their request type will reveal which callback should be invoked, if any.
        /// </summary>
        protected Dictionary<RequestType, Action<bool>> callbacks;

        /// <summary>
        /// News items publically available.
        /// </summary>
        protected List<TitleNewsItem> newsItems;

        #endregion

        /// <summary>
        /// Constructor for this manager.
        /// </summary>
        protected KoPlayFabManager()
        {
            // Every collection exists before any download, so lookups on an empty cache return
            // null or empty rather than throwing.
            catalogueItems = new Dictionary<string, List<CatalogItem>>();
            inventoryItems = new List<ItemInstance>();

            callbacks = new Dictionary<RequestType, Action<bool>>();
            newsItems = new List<TitleNewsItem>();

            userData = new Dictionary<string, string>();
            readonlyUserData = new Dictionary<string, string>();
            titleData = new Dictionary<string, string>();
        }

        /// <summary>
        /// The PlayFab client the player logs in with; made by <see cref="Initialize"/>.
        /// </summary>
        public KoPlayFabClient ClientAPI { get; protected set; }

        protected virtual void Initialize()
        {
            ClientAPI = new KoPlayFabClient(titleID);
        }

        /// <summary>
        /// Whether the dashboard left the command (e.g. "Command:ClearSave") in the login report.
        /// </summary>
        public bool DoesLoginReportHaveCommand(string command)
        {
            // This is false before login, and whenever the report or its command list is missing.
            // The match is exact.
            return ClientAPI != null && ClientAPI.LoginReport != null && ClientAPI.LoginReport.dashboardCommands != null && ClientAPI.LoginReport.dashboardCommands.Contains(command);
        }

        #region ILoadable
        private LoadResponse loadResponse;

        public virtual IEnumerator BeginLoad()
        {
            // ClientAPI exists only after this runs. The ClientAPI-based RunCloudScript and the
            // login checks rely on it.
            Initialize();
            // Loading reports success at once: no request is sent during the load.
            SetLoadResponse();
            yield break;
        }

        /// <summary>
        /// The manager holds no game data of its own: what it downloaded is the server's, kept while logged in.
        /// </summary>
        public virtual void ResetData()
        {
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        public void SetLoadResponse(bool loadComplete = true, bool success = true, string message = "")
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }
        #endregion

        /// <summary>
        /// Returns an item from readonly user data. It will return null if it does not exist.
        /// </summary>
        public string GetReadOnlyUserData(string key)
        {
            string value;
            // A missing key leaves value null, which is what the caller receives.
            readonlyUserData.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Gets a string value from the player's title data cache
        /// </summary>
        public string GetTitleData(string key)
        {
            string value = null;
            titleData.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Download this user's readonly user data. Pass in a callback that receives a bool for whether or not it saved successfully.
        /// </summary>
        public void DownloadUserData(Action<bool> callback = null)
        {
			if(IsLoggedIn)
			{
                var request = new GetUserDataRequest()
                {
                    Keys = null,
                    PlayFabId = playfabID
                };

                callbacks[RequestType.DownloadUserData] = callback;

                PlayFabClientAPI.GetUserData(request, OnDownloadUserDataSuccessful, OnDownloadUserDataFailed);
            }
			else
			{
				KoLogger.LogError(LOG_CATEGORY,"[KoPlayFabManager] DownloadUserData: Not logged in");
                // When not logged in, the callback gets false synchronously, before this method
                // returns.
                if(callback != null) callback(false);
			}
        }

        /// <summary>
        /// Download readonly data for this user. Pass in a callback that receives a bool for whether or not it saved successfully.
        /// </summary>
        public void DownloadReadOnlyUserData(Action<bool> callback = null)
        {
            if(IsLoggedIn)
            {
                var request = new GetUserDataRequest()
                {
                    Keys = null,
                    PlayFabId = playfabID
                };

                callbacks[RequestType.DownloadReadOnlyUserData] = callback;

                PlayFabClientAPI.GetUserReadOnlyData(request, OnDownloadReadOnlyUserDataSuccessful, OnDownloadReadOnlyUserDataFailed);
            }
            else
            {
                KoLogger.LogError(LOG_CATEGORY,"[KoPlayFabManager] DownloadReadOnlyUserData: Not logged in");
                if(callback != null) callback(false);
            }
        }

        /// <summary>
        /// Download this user's readonly title data. Pass in a callback that receives a bool for whether or not it saved successfully.
        /// </summary>
        public void DownloadTitleData(Action<bool> callback = null)
        {
            if(IsLoggedIn)
            {
                var request = new GetTitleDataRequest()
                {
                    Keys = null,
                };

                callbacks[RequestType.DownloadTitleData] = callback;

                PlayFabClientAPI.GetTitleData(request, OnDownloadTitleDataSuccessful, OnDownloadTitleDataFailed);
            }
            else
            {
                KoLogger.LogError(LOG_CATEGORY,"[KoPlayFabManager] DownloadTitleData: Not logged in");
                if(callback != null) callback(false);
            }
        }

        public void UploadUserData(Action<bool> callback = null, Dictionary<string, string> customTitleData = null)
        {
            if(IsLoggedIn)
            {
                var request = new UpdateUserDataRequest()
                {
                    Data = customTitleData ?? userData,
                    Permission = UserDataPermission.Private,
                };

                callbacks[RequestType.UploadUserData] = callback;

                PlayFabClientAPI.UpdateUserData(request, OnUploadUserDataSuccessful, OnUploadUserDataFailed);
            }
            else
            {
                KoLogger.LogError(LOG_CATEGORY,"[KoPlayFabManager] UploadUserData: Not logged in");
                if(callback != null) callback(false);
            }
        }

        public virtual string GetSaveAtPath(string path)
        {
            string value = null;
            userData.TryGetValue(path, out value);
            return value;
        }

        public void PushSaveAtPath(string path, string data)
        {
            if(IsLoggedIn)
            {
                // The local cache is updated before the upload. GetSaveAtPath sees the new value
                // at once, even if the upload later fails. When not logged in, neither the cache
                // nor the server changes, and nothing is logged.
                userData[path] = data;

                var contents = new Dictionary<string, string>();
                contents.Add(path, data);

                // Only the changed key is sent, not the whole cache.
                UploadUserData(null, contents);
            }
        }

        public virtual void PushSaveData(Dictionary<string, string> data)
        {
            if(IsLoggedIn)
            {
                // Every given pair is copied into the cache, then only these pairs are uploaded.
                data.ForEach(delegate(string key, string value)
                {
                    userData[key] = value;
                });

                UploadUserData(null, data);
            }
        }

        public virtual Dictionary<string, string> GetSaveData()
        {
            // This returns the live cache, not a copy. Changes made through it alter userData, but
            // they are not uploaded until UploadUserData runs. A later download replaces the
            // dictionary, so references held from before keep the old one.
            return userData;
        }

        public virtual string GetDataOverlay(string key)
        {
            // Overlays are read straight from the cached title data. They are null until
            // DownloadTitleData has filled it or when the key is absent.
            return GetTitleData(key);
        }

        /// <summary>
        /// Invoked when the PlayFab Server is successfully sent our request for our user data.
        /// </summary>
        protected void OnDownloadUserDataSuccessful(GetUserDataResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully downloaded user data"));
            // A fresh dictionary replaces the cache, so keys gone from the server also vanish
            // locally. Only each record's Value is kept.
            userData = new Dictionary<string, string>();
            result.Data.ForEach(delegate(string key, UserDataRecord value)
            {
                userData[key] = value.Value;
            });

            InvokeCallback(RequestType.DownloadUserData, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to send our requested user data back.
        /// </summary>
        protected void OnDownloadUserDataFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to download user data. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            InvokeCallback(RequestType.DownloadUserData, false);
        }

        /// <summary>
        /// Invoked when title data is successfully downloaded from the PlayFab server.
        /// </summary>
        protected void OnDownloadTitleDataSuccessful(GetTitleDataResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully downloaded title"));
            // The server's dictionary is taken as is, not copied.
            titleData = result.Data;

            InvokeCallback(RequestType.DownloadTitleData, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to send our title data back.
        /// </summary>
        protected void OnDownloadTitleDataFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to download title data. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            InvokeCallback(RequestType.DownloadTitleData, false);
        }

        /// <summary>
        /// Invoked when the PlayFab Server has successfully uploaded our user data.
        /// </summary>
        protected void OnUploadUserDataSuccessful(UpdateUserDataResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully uploaded user data"));
            InvokeCallback(RequestType.UploadUserData, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to receive our user data.
        /// </summary>
        protected void OnUploadUserDataFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to upload user data. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            InvokeCallback(RequestType.UploadUserData, false);
        }

        /// <summary>
        /// Invoked when the PlayFab Server has successfully sent us our user's readonly data.
        /// </summary>
        protected void OnDownloadReadOnlyUserDataSuccessful(GetUserDataResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully downloaded readonly user data"));
            // This is rebuilt from scratch like userData, so removed keys do not linger.
            readonlyUserData = new Dictionary<string, string>();
            result.Data.ForEach(delegate(string key, UserDataRecord value)
            {
                readonlyUserData[key] = value.Value;
            });

            InvokeCallback(RequestType.DownloadReadOnlyUserData, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to send us readonly user data.
        /// </summary>
        protected void OnDownloadReadOnlyUserDataFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to download readonly user data. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            InvokeCallback(RequestType.DownloadReadOnlyUserData, false);
        }

        #region Cloud Script

        /// <summary>
        /// Gets the cloud script endpoint if it is not known yet, then invokes the indicated callback.
        /// </summary>
        private void GetCloudScriptEndpoint(Action callback = null)
        {
            // The URL is fetched only while PlayFabSettings has none. After the first successful
            // lookup, later scripts run without this extra round trip.
            if(string.IsNullOrEmpty(PlayFabSettings.LogicServerURL))
            {
                PlayFabClientAPI.GetCloudScriptUrlCallback scriptURLCallback = delegate(GetCloudScriptUrlResult GetCloudScriptUrlResult) {
                    if(callback != null) callback();
                };

                PlayFabClientAPI.GetCloudScriptUrl(new GetCloudScriptUrlRequest(), scriptURLCallback, CloudScriptError);
            }
            else
            {
                callback();
            }
        }

        /// <summary>
        /// Gets the cloud script endpoint then runs the indicated script, then passes in its results converted from a dictionary of strings to objects into a dictionary of strings to strings, to the indicated callback when it returns from the PlayFab server.
        /// </summary>
        public void RunCloudScript(string scriptName, object parameter, CloudScriptResultDelegate _callback, CloudScriptErrorDelegate _errorCallback = null)
        {
            // The request is built inside a closure so that it is only sent once the logic server
            // URL is known, either right away or after GetCloudScriptUrl answers.
            System.Action action = delegate()
            {
                RunCloudScriptRequest request = new RunCloudScriptRequest()
                {
                    ActionId = scriptName,
                    Params = parameter,
                };                

                PlayFabClientAPI.RunCloudScript(request, delegate(RunCloudScriptResult result)
                {
                    // Other RunCloudScript calls may have overwritten the shared callback fields
                    // while this request was in flight, so this call's callbacks are stored again
                    // just before the result is dispatched. Otherwise the reply would reach
                    // whichever caller ran last.
                    this.scriptResultCallbak = _callback;
                    this.scriptErrorCallback = _errorCallback;
                    CloudScriptSuccess(result);
                }, delegate(PlayFabError error)
                {
                    // Same reason as the success path: this call's callbacks are restored first,
                    // so the error reaches this caller and not the one that started most recently.
                    this.scriptResultCallbak = _callback;
                    this.scriptErrorCallback = _errorCallback;
                    CloudScriptError(error);
                });
            };

            // These are set before the endpoint lookup, because CloudScriptError is also the
            // failure handler for GetCloudScriptUrl. A failed lookup therefore still reaches this
            // call's error callback.
            this.scriptResultCallbak = _callback;
            this.scriptErrorCallback = _errorCallback;

            GetCloudScriptEndpoint(action);
        }

        /// <summary>
        /// Gets the cloud script endpoint then runs the indicated script, then passes in its results converted from a dictionary of strings to objects into a dictionary of strings to strings, to the indicated callback when it returns from the PlayFab server.
        /// </summary>
        public void RunCloudScript(string scriptName, CloudScriptResultDelegate _callback, CloudScriptErrorDelegate _errorCallback = null)
        {
            RunCloudScript(scriptName, null, _callback, _errorCallback);
        }

        /// <summary>
        /// Runs the cloud function through <see cref="ClientAPI"/>; the callbacks hear its result or the error.
        /// </summary>
        public void RunCloudScript(string functionName, object parameter, Action<ExecuteCloudScriptResult> resultCallback = null, Action<PlayFabError> errorCallback = null, bool generatePlayStreamEvent = false)
        {
            // Unlike the overloads above, this one keeps no shared state, so overlapping calls
            // cannot take each other's callbacks. ClientAPI must exist, meaning Initialize has
            // run. With no error and no resultCallback, the result is dropped.
            StartCoroutine(ClientAPI.ExecuteCloudScript(functionName, parameter, generatePlayStreamEvent, delegate(ExecuteCloudScriptResult result, PlayFabError error)
            {
                if (error != null)
                {
                    if (errorCallback != null) errorCallback(error);
                }
                else if (resultCallback != null)
                {
                    resultCallback(result);
                }
            }));
        }

        /// <summary>
        /// After its request is successfully sent to the PlayFab Server and back, run the script's callback, passing in its hashmap of strings to objects converted into a hashmap of strings to strings.
        /// </summary>
        private void CloudScriptSuccess(RunCloudScriptResult result)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            // The script result must be a flat JSON object of string values. For example,
            // {"serverTime":"1500"} yields one key, "serverTime", mapped to "1500".
            results = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.ResultsEncoded);

            if(scriptResultCallbak != null)
            {
                scriptResultCallbak(results);
                // Both fields are cleared only after a callback has run. A later error therefore
                // cannot fire the error callback of a script that already succeeded, and the
                // reverse holds in CloudScriptError.
                scriptResultCallbak = null;
                scriptErrorCallback = null;
            }
        }

        /// <summary>
        /// Invoked when sending cloud script fails.
        /// </summary>
        private void CloudScriptError(PlayFabError error)
        {
            // This also logs failures of the endpoint lookup, not just of the script itself.
            Debug.LogError("Error running cloud script: "+error.Error+" : "+error.ErrorDetails+" : "+error.ErrorMessage);

            if(scriptErrorCallback != null)
            {
                scriptErrorCallback();
                scriptErrorCallback = null;
                scriptResultCallbak = null;
            }
        }

        #endregion

        #region Leaderboard

        /// <summary>
        /// Retrievesr results for all players' leaderboard.
        /// </summary>
        public PlayerLeaderboardEntry[] Leaderboard
        {
            get
            {
                // A copy is returned, so callers cannot alter the cached ranks.
                return leaderboard.ToArray();
            }
        }

        /// <summary>
        /// Retrieves results for all player's leaderboard around the authenticated user.
        /// </summary>
        public PlayerLeaderboardEntry[] LeaderboardAroundUser
        {
            get
            {
                return leaderboardAroundUser.ToArray();
            }
        }

        /// <summary>
        /// Retrieves results for local friend's leaderboard.
        /// </summary>
        public PlayerLeaderboardEntry[] FriendLeaderboard
        {
            get
            {
                return friendLeaderboard.ToArray();
            }
        }

        /// <summary>
        /// Retrieves results for local friend's leaderboard around the authenticated user.
        /// </summary>
        public PlayerLeaderboardEntry[] FriendLeaderboardAroundUser
        {
            get
            {
                return friendLeaderboardAroundUser.ToArray();
            }
        }

        /// <summary>
        /// Submit a score to the indicated catalogueLeaderboard with the source data managed through the PlayFab catalogue CMS.
        /// </summary>
        public void SubmitScore(string leaderboardName, int score, Action<bool> callback = null)
        {
            callbacks[RequestType.UploadScore] = callback;

            UpdateUserStatisticsRequest request = new UpdateUserStatisticsRequest()
            {
                UserStatistics = new Dictionary<string, int>{ { leaderboardName, score } }
            };

            PlayFabClientAPI.UpdateUserStatistics(request, OnScoreUploaded, OnScoreFailedToUpload);
        }

        /// <summary>
        /// Download the catalogue leaderboard, with its source managed through the PlayFab catalogue CMS. The startingPosition indicates the starting rank start, and maxCount the number of users to retrieve. Pass in a callback which receives a bool for whether the download was successful.
        /// </summary>
        public void GetLeaderboard(string leaderboardName, int startingPosition = 0, int maxCount = 100, Action<bool> callback = null)
        {
            callbacks[RequestType.GotLeaderboardData] = callback;

            var request = new GetLeaderboardRequest()
            {
                StatisticName = leaderboardName,
                StartPosition = startingPosition,
                MaxResultsCount = maxCount
            };

            PlayFabClientAPI.GetLeaderboard(request, OnLeaderboardDataRetrieved, OnLeaderboardDataFailed);
        }

        /// <summary>
        /// Download the catalogue leaderboard around the authenticated user, with its source managed through the PlayFab catalogue CMS. The maxCount indicates the number of users to retrieve. Pass in a callback which receives a bool for whether the download was successful.
        /// </summary>
        public void GetLeaderboardAroundUser(string leaderboardName, int maxCount = 100, Action<bool> callback = null)
        {
            callbacks[RequestType.GotLeaderboardData] = callback;

            var request = new GetLeaderboardAroundCurrentUserRequest()
            {
                StatisticName = leaderboardName,
                MaxResultsCount = maxCount
            };

            PlayFabClientAPI.GetLeaderboardAroundCurrentUser(request, OnLeaderboardAroundUserRetrieved, OnLeaderboardDataFailed);
        }

        /// <summary>
        /// Download the catalogue leaderboard containing friends only, with its source managed through the PlayFab catalogue CMS. The startingPosition indicates the starting rank start, and maxCount the number of users to retrieve. Pass in a callback which receives a bool for whether the download was successful.
        /// </summary>
        public void GetFriendLeaderboard(string leaderboardName, int startingPosition = 0, int maxCount = 100, bool includeFacebookFriends = true, bool includeSteamFriends = true, Action<bool> callback = null)
        {
            callbacks[RequestType.GotLeaderboardData] = callback;

            var request = new GetFriendLeaderboardRequest()
            {
                StatisticName = leaderboardName,
                StartPosition = startingPosition,
                MaxResultsCount = maxCount,
                IncludeFacebookFriends = includeFacebookFriends,
                IncludeSteamFriends = includeSteamFriends,
            };

            PlayFabClientAPI.GetFriendLeaderboard(request, OnFriendLeaderboardDataRetrieved, OnLeaderboardDataFailed);
        }

        /// <summary>
        /// Download the catalogue leaderboard containing friends around the authenticated user, with its source managed through the PlayFab catalogue CMS. The maxCount indicates the number of users to retrieve. Pass in a callback which receives a bool for whether the download was successful.
        /// </summary>
        public void GetFriendLeaderboardAroundUser(string leaderboardName, int maxCount = 100, bool includeFacebookFriends = true, bool includeSteamFriends = true, Action<bool> callback = null)
        {
            callbacks[RequestType.GotLeaderboardData] = callback;

            var request = new GetFriendLeaderboardAroundCurrentUserRequest()
            {
                StatisticName = leaderboardName,
                MaxResultsCount = maxCount,
                IncludeFacebookFriends = includeFacebookFriends,
                IncludeSteamFriends = includeSteamFriends,
            };

            PlayFabClientAPI.GetFriendLeaderboardAroundCurrentUser(request, OnFriendLeaderboardAroundUserRetrieved, OnLeaderboardDataFailed);
        }

        /// <summary>
        /// Invoked when the score is successfully sent to the PlayFab Server.
        /// </summary>
        void OnScoreUploaded(UpdateUserStatisticsResult result)
        {
            Debug.Log("Score submitted");
            // The indexer is safe here because SubmitScore always writes this slot before sending.
            // Unlike InvokeCallback, these handlers leave the slot filled after calling it.
            if(callbacks[RequestType.UploadScore] != null)
                callbacks[RequestType.UploadScore](true);
        }

        /// <summary>
        /// Invoked when sending score to PlayFab server fails.
        /// </summary>
        void OnScoreFailedToUpload(PlayFabError error)
        {
            Debug.LogError("Score failed to submit: "+error.Error+" : "+error.ErrorMessage+" : "+error.ErrorDetails);
            if(callbacks[RequestType.UploadScore] != null)
                callbacks[RequestType.UploadScore](false);
        }

        /// <summary>
        /// Invoked when leaderboard data returns from the PlayFab server.
        /// </summary>
        void OnLeaderboardDataRetrieved(GetLeaderboardResult result)
        {
            leaderboard = new List<PlayerLeaderboardEntry>(result.Leaderboard);
            // GetLeaderboard, GetLeaderboardAroundUser and both friend queries all report through
            // this one slot, so only the most recently requested callback hears any of them.
            if(callbacks[RequestType.GotLeaderboardData] != null)
                callbacks[RequestType.GotLeaderboardData](true);
        }

        /// <summary>
        /// Invoked when leaderboard data around the authenticated user is returned from the PlayFab server.
        /// </summary>
        void OnLeaderboardAroundUserRetrieved(GetLeaderboardAroundCurrentUserResult result)
        {
            leaderboardAroundUser = new List<PlayerLeaderboardEntry>(result.Leaderboard);
            if(callbacks[RequestType.GotLeaderboardData] != null)
                callbacks[RequestType.GotLeaderboardData](true);
        }

        /// <summary>
        /// Invoked when friend leaderboard data is returned from the PlayFab server.
        /// </summary>
        void OnFriendLeaderboardDataRetrieved(GetLeaderboardResult result)
        {
            friendLeaderboard = new List<PlayerLeaderboardEntry>(result.Leaderboard);
            if(callbacks[RequestType.GotLeaderboardData] != null)
                callbacks[RequestType.GotLeaderboardData](true);
        }

        /// <summary>
        /// Invoked when friend leaderboard around the current user is returned from the PlayFab server.
        /// </summary>
        void OnFriendLeaderboardAroundUserRetrieved(GetFriendLeaderboardAroundCurrentUserResult result)
        {
            friendLeaderboardAroundUser = new List<PlayerLeaderboardEntry>(result.Leaderboard);
            if(callbacks[RequestType.GotLeaderboardData] != null)
                callbacks[RequestType.GotLeaderboardData](true);
        }

        /// <summary>
        /// Invoked when leaderboard data from the PlayFab server fails.
        /// </summary>
        void OnLeaderboardDataFailed(PlayFabError error)
        {
            Debug.LogError("Leaderboard failed to load: "+error.Error+" : "+error.ErrorMessage+" : "+error.ErrorDetails);
            if(callbacks[RequestType.GotLeaderboardData] != null)
                callbacks[RequestType.GotLeaderboardData](false);
        }

        #endregion

        #region Catalogue

        public CatalogItem FindCatalogueItem(string itemID, string catalogueID = null)
        {
            CatalogItem result = null;

            if(!string.IsNullOrEmpty(catalogueID))
            {
                List<CatalogItem> items = null;
                if(catalogueItems.TryGetValue(catalogueID, out items))
                {
                    for(var i = 0; i < items.Count; i++)
                    {
                        if(items[i].ItemId == itemID)
                        {
                            result = items[i];
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no catalogue given, every downloaded catalogue is searched and the first
                // match wins. Dictionary order decides which catalogue wins when an ID appears in
                // more than one. This returns null when nothing matches or the named catalogue was
                // never downloaded.
                foreach(var catalogue in catalogueItems.Values)
                {
                    // Once result is set, this condition skips the remaining catalogues as well.
                    for(var i = 0; i < catalogue.Count && result == null; i++)
                    {
                        if(catalogue[i].ItemId == itemID)
                        {
                            result = catalogue[i];
                            break;
                        }
                    }
                }
            }

            return result;
        }

        public void ConsumeAllItems()
        {
            // The inventory is refreshed first so that the consumed instance IDs are current. The
            // consume requests share one callback slot, and here none is passed.
            GetInventoryItems(delegate(bool successful)
            {
                if(successful)
                {
                    for(var i = 0; i < inventoryItems.Count; i++)
                    {
                        var item = inventoryItems[i];

                        // 1 should reduce by 1, so its instance should get deleted
                        ConsumeInventoryItem(item.ItemInstanceId, 1);
                    }
                }
            });
        }

        public void GetCatalogueItems(string catalogue, Action<bool> callback = null)
        {
            var request = new GetCatalogItemsRequest()
            {
                CatalogVersion = catalogue
            };

            callbacks[RequestType.GetCatalogueItems] = callback;

            PlayFabClientAPI.GetCatalogItems(request, OnGetCatalogueItemsSuccessful, OnGetCatalogueItemsFailed);
        }

        public void GetInventoryItems(Action<bool> callback = null)
        {
            var request = new GetUserInventoryRequest();

            callbacks[RequestType.GetInventoryItems] = callback;

            PlayFabClientAPI.GetUserInventory(request, OnGetInventoryItemsSuccessful, OnGetInventoryItemsFailed);
        }

        public void ConsumeInventoryItem(string itemInstanceID, int consumeCount = 1, Action<bool> callback = null)
        {
            var request = new ConsumeItemRequest()
            {
                ItemInstanceId = itemInstanceID,
                ConsumeCount = consumeCount,
            };

            callbacks[RequestType.ConsumeInventoryItem] = callback;

            PlayFabClientAPI.ConsumeItem(request, OnConsumeInventoryItemSuccessful, OnConsumeInventoryItemFailed);
        }

        public void ValidateIOSReceipt(string receiptData, string currencyCode, int purchasePrice, Action<bool> callback = null)
        {
            var request = new ValidateIOSReceiptRequest()
            {
                ReceiptData = receiptData,
                CurrencyCode = currencyCode,
                PurchasePrice = purchasePrice,
            };

            callbacks[RequestType.ValidateIOSReceipt] = callback;

            PlayFabClientAPI.ValidateIOSReceipt(request, OnValidateIOSReceiptSuccessful, OnValidateIOSReceiptFailed);
        }

        /// <summary>
        /// The price is nullable, so it can be left out of the request; the iOS variant always
        /// sends one.
        /// </summary>
        public void ValidateGooglePlayReceipt(string jsonReceipt, string signature, string currencyCode, uint? purchasePrice = null, Action<bool> callback = null)
        {
            var request = new ValidateGooglePlayPurchaseRequest()
            {
                ReceiptJson = jsonReceipt,
                Signature = signature,
                CurrencyCode = currencyCode,
                PurchasePrice = purchasePrice,
            };

            callbacks[RequestType.ValidateGooglePlayReceipt] = callback;

            PlayFabClientAPI.ValidateGooglePlayPurchase(request, OnValidateAndroidReceiptSuccessful, OnValidateAndroidReceiptFailed);
        }

        protected void OnGetCatalogueItemsSuccessful(GetCatalogItemsResult result)
        {
            // The catalogue name comes from the request echoed back in the result. Overlapping
            // requests for different catalogues therefore land under their own keys, although they
            // share one callback slot.
            string catalogue = (result.Request as GetCatalogItemsRequest).CatalogVersion;
            
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully downloaded catalogue items for catalogue \"{0}\"", catalogue));

            // A catalogue fetched again is replaced whole, not merged.
            catalogueItems[catalogue] = result.Catalog;

            InvokeCallback(RequestType.GetCatalogueItems, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to send our requested catalogue items back.
        /// </summary>
        protected void OnGetCatalogueItemsFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to download catalogue items. Error ({0}) \"{1}\"", error.Error, error.ErrorMessage));
            InvokeCallback(RequestType.GetCatalogueItems, false);
        }

        /// <summary>
        /// Invoked when the PlayFab Server has successfully sent us the user's iventory.
        /// </summary>
        protected void OnGetInventoryItemsSuccessful(global::PlayFab.ClientModels.GetUserInventoryResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully downloaded inventory items"));

            // The server's list replaces the local one outright.
            inventoryItems = result.Inventory;

            InvokeCallback(RequestType.GetInventoryItems, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to send us the user's iventory.
        /// </summary>
        protected void OnGetInventoryItemsFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to get inventory items. Error ({0}) \"{1}\"", error.Error, error.ErrorMessage));
            InvokeCallback(RequestType.GetInventoryItems, false);
        }

        /// <summary>
        /// Invoked when the PlayFab Server successfully sent our request for consuming an inventory item
        /// </summary>
        protected void OnConsumeInventoryItemSuccessful(global::PlayFab.ClientModels.ConsumeItemResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully consumed item {0}, {1} uses remaining", result.ItemInstanceId, result.RemainingUses));
            InvokeCallback(RequestType.ConsumeInventoryItem, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to send our request fo consuming an inventory item.
        /// </summary>
        protected void OnConsumeInventoryItemFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to consume inventory item. Error ({0}) \"{1}\"", error.Error, error.ErrorMessage));
            InvokeCallback(RequestType.ConsumeInventoryItem, false);
        }

        /// <summary>
        /// Invoked when the PlayFab Server successfully receives our iOS receipt.
        /// </summary>
        protected void OnValidateIOSReceiptSuccessful(ValidateIOSReceiptResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully validated iOS Purchase Receipt"));
            InvokeCallback(RequestType.ValidateIOSReceipt, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to receive our iOS receipt.
        /// </summary>
        protected void OnValidateIOSReceiptFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to validate iOS Purchase Receipt. Error ({0}) \"{1}\"", error.Error, error.ErrorMessage));
            InvokeCallback(RequestType.ValidateIOSReceipt, false);
        }

        /// <summary>
        /// Invoked when the PlayFab Server successfully receives our Android receipt.
        /// </summary>
        protected void OnValidateAndroidReceiptSuccessful(ValidateGooglePlayPurchaseResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Successfully validated Android Purchase Receipt"));
            InvokeCallback(RequestType.ValidateGooglePlayReceipt, true);
        }

        /// <summary>
        /// Invoked when the PlayFab Server fails to receive our Android receipt.
        /// </summary>
        protected void OnValidateAndroidReceiptFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to validate Android Purchase Receipt. Error ({0}) \"{1}\"", error.Error, error.ErrorMessage));
            InvokeCallback(RequestType.ValidateGooglePlayReceipt, false);
        }

        #endregion

        #region Internet Time

        public DateTime? CurrentTime
        {
            get
            {
                // Server time is advanced by the local time elapsed since the sync. For example,
                // if the server reported 12:00:00 and 30 seconds of local time have passed since
                // lastSyncTime, this returns 12:00:30. It stays null until DownloadTime succeeds,
                // and again after InvalidateTime.
                return gotInternetTime ? lastRetrievedTime + (DateTime.Now - lastSyncTime) : (DateTime?) null;
            }
        }

        /// <summary>
        /// Coroutine for sending cloud script heartbeats to maintain an internet time source periodically.
        /// </summary>
        protected IEnumerator TimeHeartbeat()
        {
            // Each pass starts the time script and waits without awaiting its reply, so a reply
            // slower than heartbeatFrequencySeconds overlaps the next run. Setting
            // syncTimeFromServer to false ends the loop after the current wait.
            while(syncTimeFromServer)
            {
                // The two-argument overload passes no error callback, so a failed heartbeat is
                // only logged.
                RunCloudScript(TIME_SCRIPT_NAME, OnResult);

                // The interval is in seconds. The default of 10 means one time request every 10
                // seconds while the loop runs.
                yield return new WaitForSeconds(heartbeatFrequencySeconds);
            }
        }

        public void InvalidateTime()
        {
            // CurrentTime returns null until the next successful DownloadTime.
            gotInternetTime = false;
        }

        private const string TIME_SCRIPT_NAME = "getTime";
        private const string SERVER_TIME_KEY = "serverTime";

        public void DownloadTime(Action<DateTime?, string> callback)
        {
            // A call made while a sync is already running is ignored, and its callback is never
            // invoked.
            if(!syncingTime)
                StartCoroutine(DownloadTimeCoroutine(callback));
        }

        /// <summary>
        /// Runs one time sync, then reports either the server time or null with a reason to the
        /// callback.
        /// </summary>
        private IEnumerator DownloadTimeCoroutine(Action<DateTime?, string> callback)
        {
            // CurrentTime reports null from here until this sync succeeds. Callers never see a mix
            // of old and new values.
            gotInternetTime = false;
            syncingTime = true;
            
            // The time script needs a session, so this polls every frame until the PlayFab client
            // reports a login.
            while(!PlayFabClientAPI.IsClientLoggedIn())
                yield return new WaitForEndOfFrame();

            bool failed = false;
            // A snapshot of the last sync moment is taken here. OnResult clears syncingTime even
            // when it cannot parse the reply, but it only moves lastSyncTime on success. An
            // unchanged value after the wait therefore means the time was not updated.
            DateTime syncedBefore = lastSyncTime;
            RunCloudScript(TIME_SCRIPT_NAME, OnResult, delegate()
            {
                // Clearing syncingTime here lets the wait loop below exit on error. Without it,
                // the coroutine would spin forever.
                failed = true;
                syncingTime = false;
            });

            // This ends when OnResult or the error delegate clears syncingTime, whichever of the
            // two callbacks fires.
            while(syncingTime)
            {
                yield return new WaitForEndOfFrame();
            }

            if(failed || lastSyncTime == syncedBefore)
            {
                callback(null, "Failed to run time script");
                yield break;
            }

            // This is the only place gotInternetTime becomes true. Heartbeat results refresh the
            // stored values, but they cannot turn CurrentTime on by themselves.
            gotInternetTime = true;
            callback(lastRetrievedTime, null);
        }

        /// <summary>
        /// Reads "serverTime", in milliseconds since the Unix epoch, from the script result. For
        /// example, "1500" gives the epoch plus 1.5 seconds, before the local offset is applied.
        /// </summary>
        private void OnResult(Dictionary<string, string> result)
        {
            string strKey = null;
            if(result != null) result.TryGetValue(SERVER_TIME_KEY, out strKey);
            double time = 0.0;
            // A missing key or a null result leaves strKey null, which fails to parse. The stored
            // time is then left untouched.
            bool success = double.TryParse(strKey, out time);
            if(success)
            {
                //We use epoch because the value is exactly the number of milliseconds since Jan 1st 1970
                lastRetrievedTime = epoch.AddMilliseconds(time);
                var offset = DateTime.Now - DateTime.UtcNow; //If we don't *always* logon with UTC times, this will need to be modified to sometimes be UTC
                lastRetrievedTime += offset;

                // The local sync moment is recorded together with the server value. CurrentTime
                // measures elapsed time from this point.
                lastSyncTime = DateTime.Now;
            }
            else
            {
                Debug.LogError("failed to parse!");
            }

            // This is cleared on every reply, parsed or not, so DownloadTimeCoroutine stops
            // waiting either way.
            syncingTime = false;
        }

        #endregion

        #region Login/Display Name/News/Custom ID

        /// <summary>
        /// Returns the PlayFab ID, or an empty string if not logged in.
        /// </summary>
        public string PlayFabID
        {
            get
            {
                // The ID stored from this manager's own login takes precedence. Then comes the one
                // held by ClientAPI, and an empty string when neither exists.
                return playfabID ?? (ClientAPI != null ? ClientAPI.PlayFabID : null) ?? string.Empty;
            }
        }

        /// <summary>
        /// Whether or not the player is logged into PlayFab.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                // A login through either path counts: the PlayFabClientAPI calls below set
                // playfabID, while ClientAPI tracks its own session.
                return !string.IsNullOrEmpty(playfabID) || (ClientAPI != null && ClientAPI.IsLoggedIn);
            }
        }

        public bool IsBanned
        {
            get; protected set;
        }

        /// <summary>
        /// Publically available news from PlayFab.
        /// </summary>
        public TitleNewsItem[] TitleNews
        {
            get
            {
                // A copy is returned. It holds the items from the last successful
                // DownloadTitleNews, and is empty before that.
                return newsItems.ToArray();
            }
        }

        /// <summary>
        /// In standalone/editor, log into PlayFab using your custom ID. Pass in a callback to get a bool whether or not it succeeded.
        /// </summary>
        public void LogInStandalone(string customID = null, Action<bool> callback = null)
        {
            var request = new LoginWithCustomIDRequest()
            {
                TitleId = titleID,
                CustomId = customID ?? SystemInfo.deviceUniqueIdentifier,
                CreateAccount = true
            };

            callbacks[RequestType.Login] = callback;

            PlayFabClientAPI.LoginWithCustomID(request, OnLoginSuccessful, OnLoginFailed);
        }

        /// <summary>
        /// Log into PlayFab using a facebook mobile access token. Pass in a callback to get a bool whether or not it succeeded.
        /// </summary>
        public void LogInFacebook(string facebookToken, Action<bool> callback = null)
        {
            var request = new LoginWithFacebookRequest()
            {
                TitleId = titleID,
                AccessToken = facebookToken,
                CreateAccount = true,
            };

            callbacks[RequestType.Login] = callback;

            PlayFabClientAPI.LoginWithFacebook(request, OnLoginSuccessful, OnLoginFailed);
        }

        /// <summary>
        /// Log into PlayFab using sollenex api and identities. Pass in a callback to get a bool whether or not it succeeded.
        /// </summary>
        public void LogInSollenex(Action<bool> callback = null)
        {
            KoLogger.Log(LOG_CATEGORY,"Sollevia ID: " + KoSollenexMobileManager.userId);
			
            var request = new LoginWithSollenexRequest()
            {
                TitleId = titleID,
                SollenexId = KoSollenexMobileManager.userId,
                AuthTicket = KoSollenexMobileManager.gameAuthToken,
                CreateAccount = true
            };

            callbacks[RequestType.Login] = callback;

            PlayFabClientAPI.LoginWithSollenex(request, OnLoginSuccessful, OnLoginFailed);
        }

        /// <summary>
        /// Links a guest account on PlayFab to a custom ID.
        /// </summary>
        public void LinkCustomID(string customID, Action<bool> callback = null)
        {
            var request = new LinkCustomIDRequest()
            {
                CustomId = customID
            };

            callbacks[RequestType.LinkCustomID] = callback;

            PlayFabClientAPI.LinkCustomID(request, OnLinkCustomIDSuccessful, OnLinkCustomIDFailed);
        }

        /// <summary>
        /// Set the authenticated player's display name.
        /// </summary>
        public void SetDisplayName(string displayName  , Action<bool> callback = null)
        {
            var request = new UpdateUserTitleDisplayNameRequest()
            {
                DisplayName = displayName
            };

            callbacks[RequestType.SetDisplayName] = callback;

            PlayFabClientAPI.UpdateUserTitleDisplayName(request, OnUpdateDisplayNameSuccessful, OnUpdateDisplayNameFailed);
        }

        /// <summary>
        /// Downloads news items from PlayFab. Use TitleNews to get the downloaded items once the callback returns true.
        /// </summary>
        public void DownloadTitleNews(Action<bool> callback = null)
        {
            var request = new GetTitleNewsRequest();

            callbacks[RequestType.DownloadNews] = callback;
            PlayFabClientAPI.GetTitleNews(request, OnDownloadNewsSuccessful, OnDownloadNewsFailed);
        }

        /// <summary>
        /// Calls the indicated callback according to a request type.
        /// </summary>
        protected void InvokeCallback(RequestType type, bool result)
        {
            Action<bool> callback = null;

            // If no request of this type was ever sent, nothing is called.
            if(this.callbacks != null && this.callbacks.TryGetValue(type, out callback))
            {
                if(callback != null)
                    callback(result);

                // The slot is cleared after the call, so a repeated reply for this type finds
                // nothing to invoke.
                callbacks[type] = null;
            }
        }

        /// <summary>
        /// Invoked when we successfully log in using PlayFab. We can also get the "NewlyCreated" boolean to determine if this was a fresh new login attempt.
        /// </summary>
        protected void OnLoginSuccessful(LoginResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Logged in successful. PlayFab ID {0}, New Account {1}", result.PlayFabId, result.NewlyCreated));

            // Storing the ID here is what makes IsLoggedIn true for the request methods above.
            this.playfabID = result.PlayFabId;
            this.sessionToken = result.SessionTicket;
            // A successful login always clears any earlier ban flag.
            IsBanned = false;
            InvokeCallback(RequestType.Login, true);
        }

        /// <summary>
        /// Invoked when the PlayFab server rejects the login attempt.
        /// </summary>
        protected void OnLoginFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to log in. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            // Only an AccountBanned error sets the flag. Any other failure clears it.
            IsBanned = error.Error == PlayFabErrorCode.AccountBanned;
            InvokeCallback(RequestType.Login, false);
        }

        /// <summary>
        /// Invoked when the PlayFab server sends confirmation we updated the user's display name.
        /// </summary>
        protected void OnUpdateDisplayNameSuccessful(UpdateUserTitleDisplayNameResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Updated display name successfully to {0}", result.DisplayName));
            InvokeCallback(RequestType.SetDisplayName, true);
        }

        /// <summary>
        /// Invoked when the PlayFab server rejects the display name request.
        /// </summary>
        protected void OnUpdateDisplayNameFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to update display name. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            InvokeCallback(RequestType.SetDisplayName, false);
        }

        /// <summary>
        /// Invoked when the PlayFab server successfully sent our title news back.
        /// </summary>
        protected void OnDownloadNewsSuccessful(GetTitleNewsResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Downloaded title news successfully"));
            // The previous news list is replaced, not merged.
            newsItems = result.News;

            InvokeCallback(RequestType.DownloadNews, true);
        }

        /// <summary>
        /// Invoked when the PlayFab server rejects a request for news.
        /// </summary>
        protected void OnDownloadNewsFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to download news. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            InvokeCallback(RequestType.DownloadNews, false);
        }

        /// <summary>
        /// Invoked when the PlayFab server sends confirmation the custom ID has been linked.
        /// </summary>
        protected void OnLinkCustomIDSuccessful(LinkCustomIDResult result)
        {
            KoLogger.Log(LOG_CATEGORY,string.Format("[KoPlayFabManager] Linked Custom ID successfully"));
            InvokeCallback(RequestType.LinkCustomID, true);
        }

        /// <summary>
        /// Invoked when the PlayFab server rejects the Custom ID linkge attempt.
        /// </summary>
        protected void OnLinkCustomIDFailed(PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY,string.Format("[KoPlayFabManager] Failed to link custom ID. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
            InvokeCallback(RequestType.LinkCustomID, false);
        }

        #endregion
    }
}
