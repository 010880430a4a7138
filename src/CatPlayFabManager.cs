/*
 * Connects the game to PlayFab during loading and keeps the connection alive afterwards. BeginLoad
 * sets this object as the time and asset-overlay source, then logs in through
 * PlatformSpecificLogin, using a Facebook token when one exists and a guest custom ID otherwise.
 * After login it downloads save and title data, caches the server minimum version, then fetches
 * the login report and catalogue. A 30-second heartbeat repeats the login and downloads whenever
 * the connection drops. Logins are serialized through isWaitingForLogin, which OnLoginResult
 * clears, and accounts not logged in through Facebook are treated as tissue accounts that get no
 * cloud save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Social;
using Quavarel.Utils;
using Newtonsoft.Json;
using PlayFab;
using UnityEngine;
using Quavarel.PlayFab;
using System.Linq;

public class CatPlayFabManager : KoPlayFabManager, IEventListener, ILoadable
{
    public const string PRIMARY_CATALOGUE = "Primary";

    /// <summary>
    /// True from the moment a login starts until OnLoginResult runs. PlatformSpecificLogin polls it
    /// both to wait for another login and to wait for its own, and the heartbeat skips reconnecting
    /// while it is set.
    /// </summary>
    protected bool isWaitingForLogin;

    [Header("Developer")]
    [SerializeField]
    protected bool allowDebugLogin = true;
    [SerializeField]
    protected string developerTitleID = string.Empty;

    /// <summary>
    /// Used as the key both in the server's title data and in PlayerPrefs for the cached minimum
    /// version.
    /// </summary>
    protected const string SERVER_MIN_VERSION_KEY = "MinimumVersion";

    /// <summary>
    /// Raised by the heartbeat when a reconnect yields cloud save data.
    /// </summary>
    public const string NEW_CLOUD_SAVE_AVAILABLE = "newCloudSaveAvailable";

    /// <summary>
    /// Non-empty overlay values are unzipped before returning; null or empty ones pass through
    /// unchanged.
    /// </summary>
    public override string GetDataOverlay(string key)
    {
        string raw = base.GetDataOverlay(key);

        if (!string.IsNullOrEmpty(raw))
        {
            raw = KoTextTools.Unzip(raw);
        }

        return raw;
    }

    /// <summary>
    /// Turns the callback-based DownloadUserData into a coroutine. The callback clears the waiting
    /// flag and records success, and the loop polls once per fixed update until that happens.
    /// Nothing happens when not logged in. On failure, userData is cleared so that nothing earlier
    /// or partial is treated as the downloaded save.
    /// </summary>
    public IEnumerator DownloadSaveData()
    {
        if (IsLoggedIn)
        {
            bool isWaitingForDownload = true;
            bool isSuccessful = false;

            DownloadUserData(delegate(bool successful)
            {
                isWaitingForDownload = false;
                isSuccessful = successful;
            });

            while (isWaitingForDownload)
            {
                yield return new WaitForFixedUpdate();
            }

            if (isSuccessful)
            {
                userData.ForEachKey(delegate(string key)
                {
                    KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Downloaded key " + key);
                });
            }
            else
            {
                userData.Clear();
                KoLogger.LogError(LOG_CATEGORY, "[CatPlayFabManager] Could not download user data");
            }
        }
    }

    /// <summary>
    /// Uses the same callback-to-coroutine wait as DownloadSaveData, here for read-only user data.
    /// A failure is only logged and nothing is cleared.
    /// </summary>
    protected IEnumerator CoroutineDownloadReadonlyUserData()
    {
        if (IsLoggedIn)
        {
            bool isWaitingForDownload = true;
            bool isSuccessful = false;

            DownloadReadOnlyUserData(delegate(bool successful)
            {
                isWaitingForDownload = false;
                isSuccessful = successful;
            });

            while (isWaitingForDownload)
            {
                yield return new WaitForFixedUpdate();
            }

            if (!isSuccessful)
            {
                KoLogger.LogError(LOG_CATEGORY, "[CatPlayFabManager] Could not download readonly user data");
            }
        }
    }

    /// <summary>
    /// Uses the same wait pattern for title data, which ReconnectIfNotConnected then reads for the
    /// minimum version.
    /// </summary>
    protected IEnumerator CoroutineDownloadTitleData()
    {
        if (IsLoggedIn)
        {
            bool isWaitingForDownload = true;
            bool isSuccessful = false;

            DownloadTitleData(delegate(bool successful)
            {
                isWaitingForDownload = false;
                isSuccessful = successful;
            });

            while (isWaitingForDownload)
            {
                yield return new WaitForFixedUpdate();
            }

            if (!isSuccessful)
            {
                KoLogger.LogError(LOG_CATEGORY, "[CatPlayFabManager] Could not download title data");
            }
        }
    }

    public override Dictionary<string, string> GetSaveData()
    {
        // A tissue account gets an empty dictionary in place of the cloud save, unless the login
        // report carries "Command:ForceCloudSave".
        if ( IsTissueAccount && !DoesLoginReportHaveCommand("Command:ForceCloudSave" ) )
        {
            KoLogger.LogWarning( LOG_CATEGORY, "[CatPlayFabManager] GetSaveData: The user is logged into a tissue account so no cloud save will be used" );
            return new Dictionary<string, string>();
        }

        return base.GetSaveData();
    }

    public bool IsTissueAccount
    {
        // Any login method other than Facebook counts, guest custom ID logins included; false when
        // there is no ClientAPI.
        get
        {
            return (ClientAPI != null) && (ClientAPI.LastLoggedInAs != KoPlayFabClient.LoginMethod.Facebook);
        }
    }

    public override string GetSaveAtPath(string path)
    {
        // Unlike GetSaveData, this has no force-cloud-save override, so a tissue account always
        // gets an empty string.
        if ( IsTissueAccount )
        {
            return string.Empty;
        }

        return base.GetSaveAtPath(path);
    }

    /// <summary>
    /// Adds a "Currencies" entry to the caller's dictionary, overwriting any existing one. It holds
    /// an indented JSON object of the six PlayerInfo balances and is added before the data goes to
    /// the base push.
    /// </summary>
    public override void PushSaveData(Dictionary<string, string> data)
    {
        var currencies = new Dictionary<string, double>()
        {
            { "Hard", PlayerInfo.Get.HardCurrency },
            { "Soft", PlayerInfo.Get.SoftCurrency },
            { "Event", PlayerInfo.Get.EventCurrency },
            { "Prestige", PlayerInfo.Get.PrestigeCurrency },
            { "Media", PlayerInfo.Get.AdCurrency },
            { "Rainbow", PlayerInfo.Get.EnhanceCurrency },
        };
        data["Currencies"] = JsonConvert.SerializeObject(currencies, Formatting.Indented);

        base.PushSaveData(data);
    }

    /// <summary>
    /// Stored in PlayerPrefs as JSON, and every read deserializes it again. A missing key or an
    /// unparsable value gives null because the exception is swallowed. Setting null removes the
    /// key, and either way PlayerPrefs is saved immediately.
    /// </summary>
    public ServerMinimumVersion minimumVersionFromServer
    {
        get
        {
            ServerMinimumVersion minVersion = null;

            if (PlayerPrefs.HasKey(SERVER_MIN_VERSION_KEY))
            {                
                try
                {
                    string minVersionStr = PlayerPrefs.GetString(SERVER_MIN_VERSION_KEY, null);                
                    minVersion = JsonConvert.DeserializeObject<ServerMinimumVersion>(minVersionStr);
                }
                catch
                {
                }
            }

            return minVersion;
        }
        
        private set
        {
            if (value != null)
            {
                string minVersionStr = JsonConvert.SerializeObject(value);
                PlayerPrefs.SetString(SERVER_MIN_VERSION_KEY, minVersionStr);
            }
            else if (PlayerPrefs.HasKey(SERVER_MIN_VERSION_KEY))
            {
                PlayerPrefs.DeleteKey(SERVER_MIN_VERSION_KEY);
            }

            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Requests the "Primary" catalogue with the same polling wait as the other downloads; a
    /// failure is only logged.
    /// </summary>
    protected IEnumerator CoroutineDownloadCatalogueItems()
    {
        if (IsLoggedIn)
        {
            bool isWaitingForDownload = true;
            bool isSuccessful = false;

            KoLogger.Log(LOG_CATEGORY, string.Format("[CatPlayFabManager] Requesting catalogue: \"{0}\"", PRIMARY_CATALOGUE));
            GetCatalogueItems(PRIMARY_CATALOGUE, delegate(bool successful)
            {
                isWaitingForDownload = false;
                isSuccessful = successful;
            });

            while (isWaitingForDownload)
            {
                yield return new WaitForFixedUpdate();
            }

            if (!isSuccessful)
            {
                KoLogger.LogError(LOG_CATEGORY, "[CatPlayFabManager] Could not download catalogue items");
            }
        }
    }

    /// <summary>
    /// Casts the base singleton, so it is null when the registered manager is another subclass.
    /// </summary>
    public static new CatPlayFabManager Get
    {
        get
        {
            return KoSingletonManager<KoPlayFabManager>.Get as CatPlayFabManager;
        }
    }

    public static new CatPlayFabManager GetAsIs
    {
        get
        {
            return KoSingletonManager<KoPlayFabManager>.GetAsIs as CatPlayFabManager;
        }
    }

    public override int LoadPrority { get { return 1; } }

    /// <summary>
    /// Reconnecting must finish before the login report and catalogue are requested, because both
    /// run only when logged in. The heartbeat is started without being awaited, so SetLoadResponse
    /// is reached whether or not login succeeded.
    /// </summary>
    public override IEnumerator BeginLoad()
    {
        Initialize();

        if (KoSingletonManager<KoTimeManager>.Exists)
        {
            KoSingletonManager<KoTimeManager>.Get.timeSource = this;
        }

        // Makes this manager the asset loader's overlay source, tagged with the build version and
        // marked as production.
        KoAssetLoader.overlaySource = this;
        KoAssetLoader.overlayVersion = BuildConstants.buildVersion;
        KoAssetLoader.isOverlaySourceProduction = true;

        yield return StartCoroutine(ReconnectIfNotConnected());

        if (IsLoggedIn)
        {
            yield return StartCoroutine(ClientAPI.GetLoginReport());

            yield return StartCoroutine(CoroutineDownloadCatalogueItems());
        }

        StartCoroutine(ConnectionHeartbeat());

        SetLoadResponse();
    }

    /// <summary>
    /// Only logs if already logged in. Otherwise it logs in and, only on success, downloads save
    /// and title data, starting the time heartbeat when syncTimeFromServer is set.
    /// </summary>
    public IEnumerator ReconnectIfNotConnected()
    {
        if (!IsLoggedIn)
        {
            KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Platform Specific Login");
            yield return StartCoroutine(PlatformSpecificLogin());

            if (IsLoggedIn)
            {
                KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Downloading Data");
                yield return StartCoroutine(DownloadSaveData());
                yield return StartCoroutine(CoroutineDownloadTitleData());
                KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Complete");
    
                if (syncTimeFromServer)
                {
                    StartCoroutine(TimeHeartbeat());
                }
            }

            // Runs even when the login just failed, reading whatever titleData already holds. A
            // parsed value is cached through the minimumVersionFromServer setter. A value whose
            // parsing throws is logged as an exception, and the cached copy is left as it was.
            if (titleData.ContainsKey(SERVER_MIN_VERSION_KEY))
            {                
                string minVersionStr = null;
                if(titleData.TryGetValue(SERVER_MIN_VERSION_KEY, out minVersionStr))
                {
                    KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Extracting minimum version from the server");

                    try 
                    {                        
                        minimumVersionFromServer = JsonConvert.DeserializeObject<ServerMinimumVersion>(minVersionStr);
                        KoLogger.Log(LOG_CATEGORY, string.Format("[CatPlayFabManager] Min Version: {0}, Required: {1}", minimumVersionFromServer.version, minimumVersionFromServer.required));
                    }
                    catch (Exception e) 
                    {
                        KoLogger.LogException(e);
                    }
                }
            }
        }
        else
        {
            KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] ReconnectIfNotConnected: Already logged in, skipping");
        }
    }

    /// <summary>
    /// Runs one login at a time. A caller that finds isWaitingForLogin set yields each frame until
    /// it clears, and because no yield sits between that check and setting the flag, other waiters
    /// see it set again. The serialization manager's save lock is taken before logging in and
    /// released afterwards, with saveLock used for both calls.
    /// </summary>
    public IEnumerator PlatformSpecificLogin()
    {
        KoNamedLock saveLock = new KoNamedLock("PlatformSpecificLogin");
        if (isWaitingForLogin)
        {
            KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] PlatformSpecificLogin: Another login is in progress. Waiting for that to finish");
            while (isWaitingForLogin)
            {
                yield return new WaitForEndOfFrame();
            }
            KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] PlatformSpecificLogin: Resuming login");
        }

        isWaitingForLogin = true;

        if (KoSingletonManager<KoSerializationManager>.Exists && CatSerializationManager.Get.SaveLock != null)
        {
            CatSerializationManager.Get.SaveLock.Lock(saveLock);
        }

        KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Waiting for Facebook to load");
        // Waits, with no timeout, until Facebook has initialized, before its login state and token
        // are read.
        yield return new WaitUntil(delegate()
        {
            return KoFacebookAPI.IsInitialized;
        });

        Debug.Log("After stats");
        Debug.LogFormat("Is Logged In: {0}", KoFacebookAPI.IsLoggedIn);
        Debug.LogFormat("User ID: {0}", KoFacebookAPI.Token != null ? KoFacebookAPI.Token.UserId : "?");

        // A logged-in Facebook session that has no token gets one refresh attempt before the login
        // method is chosen.
        if (KoFacebookAPI.IsLoggedIn && KoFacebookAPI.Token == null)
        {
            KoLogger.Log("Facebook is logged in, but no token is available. Trying to refresh");
            yield return StartCoroutine(KoFacebookAPI.RefreshCurrentAccessToken());

            Debug.Log("After stats");
            Debug.LogFormat("Is Logged In: {0}", KoFacebookAPI.IsLoggedIn);
            Debug.LogFormat("User ID: {0}", KoFacebookAPI.Token != null ? KoFacebookAPI.Token.UserId : "?");
        }

        // Falls back to a guest login with a null custom ID whenever there is still no Facebook
        // session or no token.
        if (!KoFacebookAPI.IsLoggedIn || KoFacebookAPI.Token == null)
        {
            KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Logging in as guest");
            yield return StartCoroutine(ClientAPI.LoginWithCustomID(null, OnLoginResult));
        }
        else
        {
            KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Logging in as Facebook user");
            yield return StartCoroutine(ClientAPI.LoginWithFacebook(KoFacebookAPI.Token.TokenString, OnLoginResult));
        }

        // Waits for OnLoginResult to clear the flag set above before the save lock is released.
        while (isWaitingForLogin)
        {
            yield return new WaitForEndOfFrame();
        }

        if (KoSingletonManager<KoSerializationManager>.Exists && CatSerializationManager.Get.SaveLock != null)
        {
            CatSerializationManager.Get.SaveLock.Unlock(saveLock);
        }

        // Raised after every attempt, whether it succeeded or not, with the current PlayFabID.
        KoEvents.DispatchEvent("PlayFabLoggedIn", PlayFabID);
    }
 
    /// <summary>
    /// Marked obsolete as an error, so any code that calls it fails to compile.
    /// </summary>
    [ObsoleteAttribute("Sollevia SDK removed", true)]
    protected void OnLoginSollenex(bool successful)
    {
        OnLoginResult(successful);
        if (successful)
        {
            LinkCustomID(PlayerInfo.UUID);
        }
    }

    /// <summary>
    /// Checks every 30 seconds of real time, unaffected by Time.timeScale, and acts only when
    /// logged out with no login in progress. After a successful reconnect it downloads the save and
    /// raises NEW_CLOUD_SAVE_AVAILABLE whenever GetSaveData is non-null, which includes the empty
    /// dictionary returned for tissue accounts. It then refreshes the catalogue, but title data and
    /// the minimum version are not fetched again here.
    /// </summary>
    protected IEnumerator ConnectionHeartbeat()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(30);

            if (!IsLoggedIn && !isWaitingForLogin)
            {
                yield return StartCoroutine(PlatformSpecificLogin());

                if (IsLoggedIn)
                {
                    KoLogger.Log(LOG_CATEGORY, "[KoPlayFabManager] ConnectionHeartbeat: Successfully restored PlayFab connection. Downloading Data");
                    yield return StartCoroutine(DownloadSaveData());

                    var cloudSaveData = GetSaveData();
                    if (cloudSaveData != null)
                    {
                        KoLogger.Log(LOG_CATEGORY, "[KoPlayFabManager] ConnectionHeartbeat: Cloud save has been downloaded");
                        KoEvents.DispatchEvent(NEW_CLOUD_SAVE_AVAILABLE);
                    }

                    yield return StartCoroutine(CoroutineDownloadCatalogueItems());
                }
            }
        }
    }

    /// <summary>
    /// Counts the login as successful when there is no PlayFabError, copying the ban flag from the
    /// client before the shared handler runs.
    /// </summary>
    protected void OnLoginResult(string playFabID, PlayFabError error)
    {
        IsBanned = ClientAPI.IsBanned;
        OnLoginResult(error == null);
    }

    /// <summary>
    /// Clearing isWaitingForLogin is what ends PlatformSpecificLogin's wait. After a successful
    /// login, the display name is set to the player UUID when it differs, in a coroutine that
    /// nothing waits for.
    /// </summary>
    protected void OnLoginResult(bool successful)
    {
        KoLogger.Log(LOG_CATEGORY, "[CatPlayFabManager] Done logging in. Successful: " + successful);
        isWaitingForLogin = false;

        if (successful && (ClientAPI.DisplayName != PlayerInfo.UUID))
        {
            StartCoroutine(ClientAPI.SetDisplayName(PlayerInfo.UUID));
        }
    }
}
