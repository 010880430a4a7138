/*
 * Wraps the PlayFab client API in Unity coroutines, one per operation, so a caller can yield on a
 * request and also get its outcome through an optional callback. Almost every method builds a
 * request, starts the PlayFab call with a success handler and an error handler, and then yields a
 * WaitWhile on a local flag that either handler clears. As a result the coroutine ends only after
 * the service has answered. Login and registration store the session ticket in a private field,
 * which IsLoggedIn and ApplyPlayFabCredentials read, and many calls copy their results into public
 * caches such as userData, friends, catalogueItems and the leaderboard lists. Cloud-script helpers
 * run named server functions through ExecuteCloudScript and deserialize the JSON they return, and
 * most methods also forward transport errors to ErrorOccuredEvent.
 */
using Quavarel.Cryptography;
using Quavarel.Dashboard;
using Quavarel.Dashboard.SuperUser;
using Quavarel.Extensions;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.PlayFab
{
    /// <summary>
    /// Holds the session and cached data of one player on one title. PlayFabSettings.TitleId and
    /// the auth key set through PlayFabHttp are static, so when several instances exist, the last
    /// one that logged in or applied credentials decides which title and ticket the next request
    /// uses.
    /// </summary>
    public class KoPlayFabClient
    {
        /// <summary>
        /// Records which login path last succeeded. LoginWithCustomID sets Custom; username, email
        /// and registration set PlayFab; the Sollenex and Facebook logins set their own values.
        /// Logout and the start of every login attempt set None, so the value stays None after a
        /// failed login.
        /// </summary>
        public enum LoginMethod
        {
            None,
            Custom,
            PlayFab,
            Sollenex,
            Facebook,
        }

        public const string CURRENCY_CODE_REAL_MONEY = "RM";

        /// <summary>
        /// Session ticket from the last successful login or registration. Every login path nulls it
        /// before it calls the service, so a failed attempt leaves the client logged out.
        /// IsLoggedIn checks it for a non-empty value, and ApplyPlayFabCredentials hands it to
        /// PlayFabHttp.
        /// </summary>
        private string authenticationToken;

        /// <summary>
        /// Only stores the title ID; nothing is sent to PlayFab until a coroutine runs.
        /// PlayFabSettings.TitleId is written from this value at the start of each login and again
        /// in ApplyPlayFabCredentials.
        /// </summary>
        public KoPlayFabClient(string titleID)
        {
            this.TitleID = titleID;
        }
        
        /// <summary>
        /// Gets the name of the player.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Changes the title display name of the logged-in player. DisplayName is set only from the
        /// name the service echoes back in a successful response, so after a failure it keeps its
        /// previous value.
        /// </summary>
        public IEnumerator SetDisplayName(string displayName, ChangeDisplayNameCallback callback = null)
        {
            UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest { DisplayName = displayName };
            // Applies this client's ticket so the update goes to its own account. When the client
            // is not logged in, the helper changes nothing and the request goes out with whatever
            // PlayFab settings are already in place.
            this.ApplyPlayFabCredentials();

            // Captured by both handlers and by the WaitWhile at the end. Exactly one handler
            // clears it, and that is what lets the coroutine finish; the same pattern repeats in
            // the other request methods.
            bool isWaiting = true;
            PlayFabClientAPI.UpdateUserTitleDisplayName(request, 
                (UpdateUserTitleDisplayNameResult result) =>
                {
                    // The flag is cleared first so that the coroutine can be released even if the
                    // caller's callback throws later in this handler.
                    isWaiting = false;
                    this.DisplayName = result.DisplayName;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully changed user's display name to {result.DisplayName}");

                    if (callback != null)
                    {
                        callback(result.DisplayName, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    // Raises ErrorOccuredEvent before the log line and before the caller's
                    // callback, so event subscribers see every failure first.
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error changing user's display name: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            // A caller that yields on this coroutine resumes only after the rename has succeeded
            // or failed, and the callback has run by then.
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Gets whether the current account was created during the last login.
        /// If not, it's an existing account.
        /// </summary>
        public bool IsNewAccount { get; protected set; }

        /// <summary>
        /// Gets the last logged in method used for logging into this account.
        /// </summary>
        public LoginMethod LastLoggedInAs { get; protected set; }
        
        /// <summary>
        /// Creates a PlayFab account from a username, email and password. With
        /// RequireBothUsernameAndEmail set to false, the service does not insist on both. On
        /// success the client is logged into the new account, and IsNewAccount becomes true.
        /// </summary>
        public IEnumerator RegisterPlayFabAccount(string username, string email, string password, RegisterPlayFabAccountCallback callback = null)
        {
            RegisterPlayFabUserRequest request = new RegisterPlayFabUserRequest
            {
                Username = username,
                Email = email,
                Password = password,
                RequireBothUsernameAndEmail = false
            };

            // Login-style calls write the title ID directly instead of going through
            // ApplyPlayFabCredentials, because that helper only acts when the client is already
            // logged in.
            PlayFabSettings.TitleId = this.TitleID;
            // Session state is reset before the request, so nothing from an earlier account
            // survives a failed attempt. PlayFabID is not cleared here; it keeps its last value
            // until a success overwrites it.
            this.authenticationToken = null;
            this.IsBanned = false;
            this.IsNewAccount = false;
            this.LastLoggedInAs = LoginMethod.None;

            bool isWaiting = true;
            PlayFabClientAPI.RegisterPlayFabUser(request, 
                (RegisterPlayFabUserResult result) =>
                {
                    isWaiting = false;
                    this.PlayFabID = result.PlayFabId;
                    this.authenticationToken = result.SessionTicket;
                    // Registration always reports a new account, while the login paths copy
                    // NewlyCreated from the service.
                    this.IsNewAccount = true;
                    this.LastLoggedInAs = LoginMethod.PlayFab;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully registered user {this.PlayFabID}");

                    if (callback != null)
                    {
                        callback(this.PlayFabID, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    // Only an AccountBanned error sets IsBanned. Any other failure leaves it
                    // false, because it was cleared before the request.
                    this.IsBanned = (error.Error == PlayFabErrorCode.AccountBanned);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error registering PlayFab user: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Clears only the local session state and sends no request. PlayFabID, DisplayName, the
        /// auth key already handed to PlayFabHttp and all cached data keep their values. Afterwards
        /// IsLoggedIn is false, so ApplyPlayFabCredentials stops touching the PlayFab settings.
        /// </summary>
        public void Logout()
        {
            this.authenticationToken = null;
            this.IsBanned = false;
            this.IsNewAccount = false;
            this.LastLoggedInAs = LoginMethod.None;
        }


        /// <summary>
        /// Logs in with a PlayFab username and password. This request carries no CreateAccount
        /// flag, so new accounts come from RegisterPlayFabAccount or from the login paths that do
        /// set it.
        /// </summary>
        public IEnumerator LoginWithUsername(string username, string password, LoginPlayFabAccountCallback callback = null)
        {
            LoginWithPlayFabRequest request = new LoginWithPlayFabRequest
            {
                Username = username,
                Password = password
            };

            PlayFabSettings.TitleId = this.TitleID;
            this.authenticationToken = null;
            this.IsBanned = false;
            this.IsNewAccount = false;
            this.LastLoggedInAs = LoginMethod.None;

            bool isWaiting = true;
            PlayFabClientAPI.LoginWithPlayFab(request, 
                (LoginResult result) =>
                {
                    isWaiting = false;
                    this.PlayFabID = result.PlayFabId;
                    this.authenticationToken = result.SessionTicket;
                    // NewlyCreated comes from the service, so IsNewAccount is true only when this
                    // very login created the account.
                    this.IsNewAccount = result.NewlyCreated;
                    this.LastLoggedInAs = LoginMethod.PlayFab;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully logged in user {this.PlayFabID}, username: \"{username}\"");

                    if (callback != null)
                    {
                        callback(this.PlayFabID, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    this.IsBanned = (error.Error == PlayFabErrorCode.AccountBanned);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error logging in PlayFab user: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Follows the LoginWithUsername flow but uses an email address in place of the username. A
        /// success also records LoginMethod.PlayFab, so LastLoggedInAs cannot tell the two apart.
        /// </summary>
        public IEnumerator LoginWithEmail(string email, string password, LoginPlayFabAccountCallback callback = null)
        {
            LoginWithEmailAddressRequest request = new LoginWithEmailAddressRequest
            {
                Email = email,
                Password = password
            };

            PlayFabSettings.TitleId = this.TitleID;
            this.authenticationToken = null;
            this.IsBanned = false;
            this.IsNewAccount = false;
            this.LastLoggedInAs = LoginMethod.None;

            bool isWaiting = true;
            PlayFabClientAPI.LoginWithEmailAddress(request, 
                (LoginResult result) =>
                {
                    isWaiting = false;
                    this.PlayFabID = result.PlayFabId;
                    this.authenticationToken = result.SessionTicket;
                    this.IsNewAccount = result.NewlyCreated;
                    this.LastLoggedInAs = LoginMethod.PlayFab;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully logged in user {this.PlayFabID}, email: \"{email}\"");

                    if(callback != null)
                    {
                        callback(this.PlayFabID, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    this.IsBanned = (error.Error == PlayFabErrorCode.AccountBanned);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error logging in PlayFab user: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Logs in by custom ID and creates the account when none exists. When customID is null,
        /// SystemInfo.deviceUniqueIdentifier is used instead, so repeated calls on one device reach
        /// the same account. An empty string is sent as it is, because only null triggers the
        /// fallback.
        /// </summary>
        public IEnumerator LoginWithCustomID(string customID = null, LoginPlayFabAccountCallback callback = null)
        {
            LoginWithCustomIDRequest request = new LoginWithCustomIDRequest
            {
                CustomId = customID ?? SystemInfo.deviceUniqueIdentifier,
                CreateAccount = true
            };

            PlayFabSettings.TitleId = this.TitleID;
            this.authenticationToken = null;
            this.IsBanned = false;
            this.IsNewAccount = false;
            this.LastLoggedInAs = LoginMethod.None;

            bool isWaiting = true;
            PlayFabClientAPI.LoginWithCustomID(request, 
                (LoginResult result) =>
                {
                    isWaiting = false;
                    this.PlayFabID = result.PlayFabId;
                    this.authenticationToken = result.SessionTicket;
                    this.IsNewAccount = result.NewlyCreated;
                    this.LastLoggedInAs = LoginMethod.Custom;
                    // Logs request.CustomId rather than the argument, so the device identifier
                    // appears in the log when the fallback was used.
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully logged in user {this.PlayFabID}, custom ID: \"{request.CustomId}\"");

                    if (callback != null)
                    {
                        callback(this.PlayFabID, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    this.IsBanned = (error.Error == PlayFabErrorCode.AccountBanned);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error logging in PlayFab user: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        
        /// <summary>
        /// Logs in with the given ID and auth ticket and creates the account if needed. The state
        /// updates match the other login coroutines, except that the method recorded is
        /// LoginMethod.Sollenex.
        /// </summary>
        public IEnumerator LoginWithSollenex(string sollenexID, string authTicket, LoginPlayFabAccountCallback callback = null)
        {
            LoginWithSollenexRequest request = new LoginWithSollenexRequest
            {
                SollenexId = sollenexID,
                AuthTicket = authTicket,
                CreateAccount = true
            };

            PlayFabSettings.TitleId = this.TitleID;
            this.authenticationToken = null;
            this.IsBanned = false;
            this.IsNewAccount = false;
            this.LastLoggedInAs = LoginMethod.None;

            bool isWaiting = true;
            PlayFabClientAPI.LoginWithSollenex(request,
                (LoginResult result) =>
                {
                    isWaiting = false;
                    this.PlayFabID = result.PlayFabId;
                    this.authenticationToken = result.SessionTicket;
                    this.IsNewAccount = result.NewlyCreated;
                    this.LastLoggedInAs = LoginMethod.Sollenex;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully logged in user {this.PlayFabID}, sollenex ID: \"{sollenexID}\"");

                    if (callback != null)
                    {
                        callback(this.PlayFabID, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    this.IsBanned = (error.Error == PlayFabErrorCode.AccountBanned);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error logging in PlayFab user: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Logs in with a Facebook access token and creates the account if needed. The success log
        /// names the method but not the token.
        /// </summary>
        public IEnumerator LoginWithFacebook(string accessToken, LoginPlayFabAccountCallback callback = null)
        {
            LoginWithFacebookRequest request = new LoginWithFacebookRequest
            {
                AccessToken = accessToken,
                CreateAccount = true
            };

            PlayFabSettings.TitleId = this.TitleID;
            this.authenticationToken = null;
            this.IsBanned = false;
            this.IsNewAccount = false;
            this.LastLoggedInAs = LoginMethod.None;

            bool isWaiting = true;
            PlayFabClientAPI.LoginWithFacebook(request, 
                (LoginResult result) =>
                {
                    isWaiting = false;
                    this.PlayFabID = result.PlayFabId;
                    this.authenticationToken = result.SessionTicket;
                    this.IsNewAccount = result.NewlyCreated;
                    this.LastLoggedInAs = LoginMethod.Facebook;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully logged in user {this.PlayFabID} with a Facebook access token");

                    if (callback != null)
                    {
                        callback(this.PlayFabID, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    this.IsBanned = (error.Error == PlayFabErrorCode.AccountBanned);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error logging in PlayFab user: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Attaches a custom ID to the logged-in account. The callback receives only an error,
        /// which is null on success, and no field of this client changes in either case.
        /// </summary>
        public IEnumerator LinkCustomID(string customID, LinkPlayFabAccountCallback callback = null)
        {
            LinkCustomIDRequest request = new LinkCustomIDRequest
            {
                CustomId = customID
            };

            this.ApplyPlayFabCredentials();

            bool isWaiting = true;
            PlayFabClientAPI.LinkCustomID(request,
                (LinkCustomIDResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully linked user to custom ID {customID}");

                    if (callback != null)
                    {
                        callback(null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error linking custom ID to PlayFab account: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        
        #region User Data
        /// <summary>
        /// Use this for when you upload userData. This should be the final version
        /// of the user's data the server contains.
        /// <seealso cref="KoPlayFabClient#UploadUserData(UploadUserDataCallback, Dictionary<string, string>)" />
        /// </summary>
        public Dictionary<string, string> userData = new Dictionary<string, string>();
        
        /// <summary>
        /// Use this for when you download readonly data.
        /// <seealso cref="KoPlayFabClient#DownloadUserData(DownloadUserDataCallback)" />
        /// </summary>
        protected Dictionary<string, string> readonlyUserData = new Dictionary<string, string>();

        /// <summary>
        /// Reads from the cache that DownloadReadOnlyUserData fills. It returns null for an unknown
        /// key or before any download, because a failed TryGetValue leaves output at its default.
        /// </summary>
        public string GetReadOnlyUserData(string key)
        {
            string output = null;
            this.readonlyUserData.TryGetValue(key, out output);
            return output;
        }
        /// <summary>
        /// Title-wide key/value data. DownloadTitleData replaces the whole dictionary with the one
        /// in the service's result.
        /// </summary>
        protected Dictionary<string, string> titleData = new Dictionary<string, string>();
        /// <summary>
        /// Returns null when the key has not been downloaded, in the same way as
        /// GetReadOnlyUserData.
        /// </summary>
        public string GetTitleData(string key)
        {
            string output = null;
            this.titleData.TryGetValue(key, out output);
            return output;
        }

        /// <summary>
        /// Downloads the user data of the player logged into this client.
        /// </summary>
        public IEnumerator DownloadUserData(DownloadUserDataCallback callback = null)
        {
            // Keys set to null asks for every key of the player's user data. The request names
            // this client's PlayFabID. No ApplyPlayFabCredentials call is made here, so the
            // request carries whatever auth key PlayFabHttp holds at that moment.
            GetUserDataRequest request = new GetUserDataRequest
            {
                Keys = null,
                PlayFabId = this.PlayFabID
            };

            bool isWaiting = true;
            PlayFabClientAPI.GetUserData(request, 
                (GetUserDataResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully downloaded user data");

                    // A fresh dictionary replaces userData, so local edits not yet uploaded are
                    // discarded, and keys removed on the server vanish locally. Only each record's
                    // Value string is kept; the rest of the UserDataRecord is dropped.
                    this.userData = new Dictionary<string, string>();
                    result.Data.ForEach((string key, UserDataRecord value) =>
                    {
                        this.userData[key] = value.Value;
                    });

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error downloading user data: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Downloads the user readonly data of the player logged into this client.
        /// </summary>
        public IEnumerator DownloadReadOnlyUserData(DownloadUserDataCallback callback = null)
        {
            // Mirrors DownloadUserData but calls GetUserReadOnlyData and refills readonlyUserData,
            // which GetReadOnlyUserData reads. userData is left untouched.
            GetUserDataRequest request = new GetUserDataRequest
            {
                Keys = null,
                PlayFabId = this.PlayFabID
            };

            bool isWaiting = true;
            PlayFabClientAPI.GetUserReadOnlyData(request, 
                (GetUserDataResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully downloaded user readonly data");

                    // Replaced rather than merged, so a key missing from this response is also
                    // gone from the cache.
                    this.readonlyUserData = new Dictionary<string, string>();
                    result.Data.ForEach((string key, UserDataRecord value) =>
                    {
                        this.readonlyUserData[key] = value.Value;
                    });

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error downloading user readonly data: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        public IEnumerator DownloadTitleData(DownloadTitleDataCallback callback = null)
        {
            // Keys set to null downloads every title data key. Title data does not depend on a
            // player ID, so the request names none.
            GetTitleDataRequest request = new GetTitleDataRequest
            {
                Keys = null
            };

            bool isWaiting = true;
            PlayFabClientAPI.GetTitleData(request, 
                (GetTitleDataResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully downloaded title");
                    // The result's own dictionary is stored, so GetTitleData reads exactly what
                    // this response held. Keys from an earlier download do not carry over.
                    this.titleData = result.Data;

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error downloading title data: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                });
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Sends customTitleData when it is given, or the whole userData cache otherwise, as
        /// Private user data. The cache is not updated from a custom dictionary. For example, with
        /// userData {a:1} and customTitleData {b:2}, the server receives b while userData still
        /// holds only a until the next DownloadUserData.
        /// </summary>
        public IEnumerator UploadUserData(UploadUserDataCallback callback = null, Dictionary<string, string> customTitleData = null)
        {
            UpdateUserDataRequest request = new UpdateUserDataRequest
            {
                Data = customTitleData ?? this.userData,
                Permission = UserDataPermission.Private
            };

            bool isWaiting = true;
            PlayFabClientAPI.UpdateUserData(request,
                (UpdateUserDataResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully uploaded user data");

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to upload user data. {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Reads another player's user data through the GetUserTitleData cloud function, restricted
        /// to keys when they are given. The callback receives (result, null) on success and (null,
        /// error) on a transport error. It receives (null, null) when the script failed or its
        /// output did not parse, so callers must check the result for null and not rely on the
        /// error alone.
        /// </summary>
        public IEnumerator SuperUserDownloadUserData(string targetPlayerID, DownloadUserDataCallback callback, List<string> keys = null)
        {
            SuperUserGetUserTitleDataRequest request = new SuperUserGetUserTitleDataRequest
            {
                targetPlayFabID = targetPlayerID,
                keys = keys
            };

            // The false flag asks PlayFab not to generate a PlayStream event for this read.
            IEnumerator coroutine = this.ExecuteCloudScript("GetUserTitleData", request, false, (ExecuteCloudScriptResult result, PlayFabError error) => 
            {
                GetUserDataResult userDataResult = null;

                if (error != null)
                {
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get player data. Error {error.Error}: {error.ErrorMessage}");
                }
                else if (result.Error != null)
                {
                    // Here the cloud function itself failed while the HTTP call succeeded, so
                    // error is null, and the callback ends up with neither a result nor an error.
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get player data. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                }
                else
                {
                    try
                    {
                        // FunctionResult is parsed from its ToString text and is expected to have
                        // the shape of GetUserDataResult. A parse failure is logged and leaves
                        // userDataResult null.
                        userDataResult = JsonConvert.DeserializeObject<GetUserDataResult>(result.FunctionResult.ToString());
                    }
                    catch(Exception e)
                    {
                        KoLogger.LogException(e);
                    }
                }

                if (callback != null)
                {
                    callback(userDataResult, error);
                } 
            });
            // Drives the inner coroutine step by step and hands each yielded instruction up to
            // Unity. This method therefore finishes only after the cloud call's WaitWhile has
            // released, and after the lambda above has run.
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }
        #endregion
        
        #region Cloud Script
        /// <summary>
        /// Runs the Live revision of a cloud function. The 0 passed as the version is ignored,
        /// because SpecificRevision is filled only for the Specific option.
        /// </summary>
        public IEnumerator ExecuteCloudScript(string functionName, object parameter, bool generatePlayStreamEvent = false, ExecuteCloudScriptCallback callback = null)
        {
            IEnumerator coroutine = this.ExecuteCloudScript(functionName, CloudScriptRevisionOption.Live, 0, parameter, generatePlayStreamEvent, callback);
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// The single path that every cloud-script helper shares. The success handler fires
        /// whenever the HTTP call worked, even if the function threw. In that case the callback
        /// gets a result whose Error is set together with a null PlayFabError, so callers must
        /// check both.
        /// </summary>
        public IEnumerator ExecuteCloudScript(string functionName, CloudScriptRevisionOption scriptOption, int scriptVersion, object parameter = null, bool generatePlayStreamEvent = false, ExecuteCloudScriptCallback callback = null)
        {
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
            {
                FunctionName = functionName,
                SpecificRevision = scriptOption == CloudScriptRevisionOption.Specific ? scriptVersion : (int?)null,
                RevisionSelection = scriptOption,
                FunctionParameter = parameter,
                GeneratePlayStreamEvent = generatePlayStreamEvent,
            };
            // Applies this client's ticket, so the cloud function runs as the logged-in player; a
            // super-user call depends on the current account.
            this.ApplyPlayFabCredentials();

            bool isWaiting = true;
            PlayFabClientAPI.ExecuteCloudScript(request, 
                (ExecuteCloudScriptResult result) =>
                {
                    // A script error is only logged here and still goes through the success path.
                    // Each helper's callback decides what that error means for its own result.
                    if (result.Error != null)
                    {
                        KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error when executing cloud function \"{result.FunctionName}\". ({result.Error.Error}) `{result.Error.Message}`");
                    }
                    else
                    {
                        KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully executed cloud function \"{result.FunctionName}\" in {result.ExecutionTimeSeconds} seconds.");
                    }

                    isWaiting = false;

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error executing cloud function: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #endregion

        #region Super User
        
        /// <summary>
        /// Gets the title's preferences
        /// </summary>
        public TitlePreferences titlePreferences { get; protected set; }

        /// <summary>
        /// Gets the login report
        /// </summary>
        public DashboardLoginReport LoginReport { get; protected set; }

        /// <summary>
        /// Delegates to SuperUserGetCompensations with a null target user ID and forwards the
        /// caller's callback unchanged. It yields whatever the inner coroutine yields.
        /// </summary>
        public IEnumerator GetCompensations(GetCompensationsCallback callback)
        {
            IEnumerator coroutine = this.SuperUserGetCompensations(null, callback);
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Claims one compensation by its guid through the ClaimCompensation cloud function and
        /// generates a PlayStream event. The callback gets one bool. It is false for a null
        /// compensation, a transport error, a script failure or unparseable output, and otherwise
        /// it is the successful flag the script returned.
        /// </summary>
        public IEnumerator ClaimCompensation(KoCompensation compensation, ClaimCompensationCallback callback)
        {
            if (compensation != null)
            {
                ClaimCompensationRequest request = new ClaimCompensationRequest
                {
                    guid = compensation.guid,
                    gameCode = this.TitleID
                };

                IEnumerator coroutine = this.ExecuteCloudScript("ClaimCompensation", request, true, (ExecuteCloudScriptResult result, PlayFabError error) => 
                {
                    bool successful = false;

                    if (error != null)
                    {
                        KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not claim compensation. Error {error.Error}: {error.ErrorMessage}");
                    }
                    else if (result.Error != null)
                    {
                        KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not claim compensation. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                    }
                    else
                    {
                        try
                        {
                            // Only the successful field of the script's JSON is read; any other
                            // data in the result is ignored.
                            ClaimCompensationResult claimCompenstionResult = JsonConvert.DeserializeObject<ClaimCompensationResult>(result.FunctionResult.ToString());
                            successful = claimCompenstionResult.successful;
                        }
                        catch(Exception e)
                        {
                            KoLogger.LogException(e);
                        }
                    }

                    if (callback != null)
                    {
                        callback(successful);
                    }
                });
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else
            {
                // With a null compensation no request is sent and nothing is yielded, so the
                // coroutine finishes on its first step right after calling back with false.
                KoLogger.LogError(LOG_CATEGORY, "[KoPlayFabClient] ClaimCompensation: provided compensation is null");

                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// Runs the GetLoginReport cloud function and caches the parsed result in LoginReport.
        /// After a transport or script error LoginReport keeps its earlier value, while a parse
        /// failure sets it to null. The callback receives whatever LoginReport holds afterwards.
        /// </summary>
        public IEnumerator GetLoginReport(GetLoginReportCallback callback = null)
        {
            IEnumerator coroutine = this.ExecuteCloudScript("GetLoginReport", null, true, (ExecuteCloudScriptResult result, PlayFabError error) => 
            {
                if (error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get login report. Error {error.Error}: {error.ErrorMessage}");
                }
                else if (result.Error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get login report. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                }
                else
                {
                    try
                    {
                        this.LoginReport = JsonConvert.DeserializeObject<DashboardLoginReport>(result.FunctionResult.ToString());
                    }
                    catch(Exception e)
                    {
                        // Set to null so that a report from an earlier call does not outlive a
                        // response that failed to parse.
                        this.LoginReport = null;
                        KoLogger.LogException(e);
                    }
                }

                if (callback != null)
                {
                    callback(LoginReport);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Tells the AcknowledgeDashboardCommands cloud function which commands have been handled.
        /// Success here only means that both the call and the script ran without error; the value
        /// the script returns is never read.
        /// </summary>
        public IEnumerator AcknowledgeDashboardCommands(List<string> commands, AcknowledgeDashboardCommandsCallback callback = null)
        {
            AcknowledgeDashboardCommandsRequest request = new AcknowledgeDashboardCommandsRequest
            {
                commands = commands
            };

            IEnumerator coroutine = this.ExecuteCloudScript("AcknowledgeDashboardCommands", request, true, (ExecuteCloudScriptResult result, PlayFabError error) =>
            {
                bool successful = false;

                if (error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could acknowledge dashboard commands. Error {error.Error}: {error.ErrorMessage}");
                }
                else if (result.Error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could acknowledge dashboard commands {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                }
                else
                {
                    successful = true;
                    
                    // On success each acknowledged command is removed from the cached LoginReport,
                    // so code that reads dashboardCommands afterwards no longer finds it. If no
                    // report is cached, only the server side changes.
                    if(this.LoginReport != null && this.LoginReport.dashboardCommands != null)
                    {
                        commands.ForEach((string command) => {
                            this.LoginReport.dashboardCommands.Remove(command);
                        });
                    }
                }

                if (callback != null)
                {
                    callback(successful);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Asks the GetCompensations cloud function for targetUserID's compensations under this
        /// title. It hands the callback the data array of the parsed result, or null on any
        /// failure, so an empty array from the script stays distinct from a failure.
        /// </summary>
        public IEnumerator SuperUserGetCompensations(string targetUserID, GetCompensationsCallback callback)
        {
            GetCompensationsRequest request = new GetCompensationsRequest
            {
                gameCode = this.TitleID,
                playFabID = targetUserID
            };

            IEnumerator coroutine = this.ExecuteCloudScript("GetCompensations", request, false, (ExecuteCloudScriptResult result, PlayFabError error) =>
            {
                KoCompensation[] output = null;

                if (error != null)
                {
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get compensations. Error {error.Error}: {error.ErrorMessage}");
                }
                else if (result.Error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get compensations. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                }
                else
                {
                    try
                    {
                        // The parsed wrapper is discarded and only its data field is kept. If the
                        // JSON parses but has no data, output stays null.
                        output = JsonConvert.DeserializeObject<GetCompensationsResult>(result.FunctionResult.ToString()).data;
                    }
                    catch(Exception e)
                    {
                        KoLogger.LogException(e);
                    }
                }

                if (callback != null)
                {
                    callback(output);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Adds a compensation to another player through the AddCompensation cloud function without
        /// a PlayStream event. The bool passed to the callback follows the same rules as in
        /// ClaimCompensation.
        /// </summary>
        public IEnumerator SuperUserAddCompensation(KoCompensation compensation, string targetPlayFabID, AddCompensationCallback callback)
        {
            if (compensation != null)
            {
                AddCompensationRequest request = new AddCompensationRequest
                {
                    gameCode = this.TitleID,
                    playFabID = targetPlayFabID,
                    compensation = compensation
                };

                IEnumerator coroutine = this.ExecuteCloudScript("AddCompensation", request, false, (ExecuteCloudScriptResult result, PlayFabError error) => 
                {
                    bool successful = false;

                    if (error != null)
                    {
                        KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not add compensation. Error {error.Error}: {error.ErrorMessage}");
                    }
                    else if (result.Error != null)
                    {
                        KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not add compensation. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                    }
                    else
                    {
                        try
                        {
                            AddCompensationResult compensationResult = JsonConvert.DeserializeObject<AddCompensationResult>(result.FunctionResult.ToString());
                            successful = compensationResult.successful;
                        }
                        catch(Exception e)
                        {
                            KoLogger.LogException(e);
                        }
                    }

                    if (callback != null)
                    {
                        callback(successful);
                    }
                });
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else
            {
                KoLogger.LogError(LOG_CATEGORY, "[KoPlayFabClient] AddCompensation: provided compensation is null");

                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// Asks the PromoteUserRole cloud function to give targetUserID the role number passed in,
        /// which is forwarded unchanged. The callback gets the script's successful flag, or false
        /// on any failure.
        /// </summary>
        public IEnumerator SuperUserPromoteUserRole(string targetUserID, int role, PromoteUserCallback callback)
        {
            PromoteUserRequest request = new PromoteUserRequest
            {
                userPlayFabID = targetUserID,
                desiredRole = role
            };

            IEnumerator coroutine = this.ExecuteCloudScript("PromoteUserRole", request, true, (ExecuteCloudScriptResult result, PlayFabError error) =>
            {
                bool successful = false;

                if (error != null)
                {
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not change user's role. Error {error.Error}: {error.ErrorMessage}");
                }
                else if (result.Error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not change user's role. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                }
                else
                {
                    try
                    {
                        PromoteUserResult promoteUserResult = JsonConvert.DeserializeObject<PromoteUserResult>(result.FunctionResult.ToString());
                        successful = promoteUserResult.successful;
                    }
                    catch(Exception e)
                    {
                        KoLogger.LogException(e);
                    }
                }

                if (callback != null)
                {
                    callback(successful);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Revokes one compensation of targetUserID through the RevokeCompensation cloud function.
        /// The uint GUID is sent as its decimal string, so 42 becomes "42".
        /// </summary>
        public IEnumerator SuperUserRevokeCompensation(string targetUserID, uint compensationGUID, RevokeCompensationCallback callback)
        {
            RevokeCompensationRequest request = new RevokeCompensationRequest
            {
                playFabID = targetUserID,
                guid = compensationGUID.ToString(),
                gameCode = this.TitleID
            };

            IEnumerator coroutine = this.ExecuteCloudScript("RevokeCompensation", request, true, (ExecuteCloudScriptResult result, PlayFabError error) =>
            {
                bool successful = false;

                if (error != null)
                {
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not revoke the compensation. Error {error.Error}: {error.ErrorMessage}");
                }
                else if (result.Error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not revoke the compensation. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                }
                else
                {
                    try
                    {
                        RevokeCompensationResult revokeResult = JsonConvert.DeserializeObject<RevokeCompensationResult>(result.FunctionResult.ToString());
                        successful = revokeResult.successful;
                    }
                    catch(Exception e)
                    {
                        KoLogger.LogException(e);
                    }
                }

                if (callback != null)
                {
                    callback(successful);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// titlePreferences is set to null before the request, so it reads null during the call and
        /// after any failure. It gets a value only from a successful parse, and the callback
        /// receives that same value.
        /// </summary>
        public IEnumerator SuperUserGetTitlePreferences(GetTitlePreferencesCallback callback)
        {
            this.titlePreferences = null;

            IEnumerator coroutine = this.ExecuteCloudScript("GetTitlePreferences", null, true, (ExecuteCloudScriptResult result, PlayFabError error) => 
            {
                TitlePreferences preferences = null;

                if (error != null)
                {
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get the title's preferences. Error {error.Error}: {error.ErrorMessage}");
                }
                else if (result.Error != null)
                {
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Could not get the title's preferences. Error {result.Error.Error}: {result.Error.Message}\n{result.Error.StackTrace}");
                }
                else
                {
                    try
                    {
                        preferences = JsonConvert.DeserializeObject<TitlePreferences>(result.FunctionResult.ToString());
                    }
                    catch(Exception e)
                    {
                        KoLogger.LogException(e);
                    }
                }

                this.titlePreferences = preferences;
                if (callback != null)
                {
                    callback(preferences);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Builds one flat dictionary from a player's save data. Title preferences supply the key,
        /// the IV and the list of user-data keys that hold save groups. Each downloaded value is
        /// decrypted, unzipped, parsed as a JSON string dictionary and merged into the result. The
        /// callback gets null when preferences cannot be obtained or the download fails.
        /// </summary>
        public IEnumerator SuperUserGetPlayersRawSave(string targetPlayFabID, GetPlayersSaveData callback)
        {
            Dictionary<string, string> result = null;

            // Preferences are fetched only when the cached ones lack a key or any save groups. The
            // same condition is tested again below, because the fetch itself can fail.
            if(this.titlePreferences == null || string.IsNullOrEmpty(this.titlePreferences.symmetricalEncryptionKey)  || this.titlePreferences.playerSaveGroups == null || this.titlePreferences.playerSaveGroups.Count == 0)
            {
                // A null callback is fine, because SuperUserGetTitlePreferences checks for it. The
                // outcome is read back from titlePreferences instead.
                IEnumerator coroutine = this.SuperUserGetTitlePreferences(null);
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }

            // After the refresh attempt, if the current account still has no usable preferences,
            // no download is made and the callback receives null.
            if(this.titlePreferences == null || string.IsNullOrEmpty(this.titlePreferences.symmetricalEncryptionKey) || this.titlePreferences.playerSaveGroups == null || this.titlePreferences.playerSaveGroups.Count == 0)
            {
                KoLogger.LogError(LOG_CATEGORY, "[KoPlayFabClient] SuperUserGetPlayersRawSave: Unable to get title preferences with the current super user");
            }
            else
            {
                // A new decrypter is set up for each call from the title preferences and captured
                // by the per-entry lambda below.
                KoRijndael decrypter = new KoRijndael();
                // Key and IV are stored as Base64 text and decoded to bytes.
                // Convert.FromBase64String throws FormatException for text that is not valid
                // Base64.
                decrypter.Key = Convert.FromBase64String(this.titlePreferences.symmetricalEncryptionKey);
                decrypter.IV = Convert.FromBase64String(this.titlePreferences.symmetricalEncryptionIV);

                string targetPlayerID = targetPlayFabID;
                // Only the save-group keys are requested, so no other user data of the player is
                // downloaded.
                List<string> keys = this.titlePreferences.playerSaveGroups;
                IEnumerator coroutine = this.SuperUserDownloadUserData(targetPlayerID, (GetUserDataResult downloadResult, PlayFabError error) =>
                {
                    if (downloadResult != null)
                    {
                        // result is created only when the download succeeded. A failed download
                        // therefore leaves it null, while a successful one with no readable group
                        // gives an empty dictionary.
                        result = new Dictionary<string, string>();
                        downloadResult.Data.ForEach((string key, UserDataRecord value) =>
                        {
                            // Each group is decoded on its own. An entry that fails to decrypt,
                            // unzip or parse is logged and skipped, and the other groups are still
                            // merged.
                            try
                            {
                                // The order follows how the data is stored: the compressed text
                                // was encrypted, so decryption comes before Unzip, and only the
                                // unzipped text is JSON.
                                string dataToXZDeserialize = value.Value;
                                dataToXZDeserialize = decrypter.Decrypt(dataToXZDeserialize);
                                dataToXZDeserialize = KoTextTools.Unzip(dataToXZDeserialize);
                                Dictionary<string, string> subResult = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataToXZDeserialize);
                                subResult.ForEach((string _key, string _value) =>
                                {
                                    // Groups are merged by assignment, so a key found in several
                                    // groups takes the value from the group processed last. For
                                    // example, if groups A and B both hold "level" with 3 and 5
                                    // and B comes second, result["level"] is 5.
                                    result[_key] = _value;
                                });
                            }
                            catch(Exception e)
                            {
                                KoLogger.LogException(e);
                            }
                        });
                    }
                }, keys);
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            

            // Runs in every outcome, after any download has finished, with either null or the
            // merged dictionary.
            if (callback != null)
            {
                callback(result);
            }
        }
        #endregion
        
        #region Friend Management
        /// <summary>
        /// Maps a list of external IDs to PlayFab IDs through GetPlayFabIDsFromSollenexIDs. The
        /// mapping goes only to the callback and nothing is cached.
        /// </summary>
        public IEnumerator GetPlayFabIDsFromSolleviaIDs(List<string> solleviaIDs, GetPlayFabIDsFromSolleviaIDsCallback callback = null)
        {
            GetPlayFabIDsFromSollenexIDsRequest request = new GetPlayFabIDsFromSollenexIDsRequest
            {
                SollenexIDs = solleviaIDs
            };

            bool isWaiting = true;
            PlayFabClientAPI.GetPlayFabIDsFromSollenexIDs(request,
                (GetPlayFabIDsFromSollenexIDsResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully downloaded PlayFab IDs from Sollevia IDs");

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to PlayFab IDs from Sollevia IDs: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Last friend list fetched by GetFriendsList. A success replaces it with the service's
        /// list, and a failure empties it.
        /// </summary>
        public List<FriendInfo> friends = new List<FriendInfo>();
        /// <summary>
        /// Null for either include flag is sent unset, which leaves that choice to the service's
        /// default.
        /// </summary>
        public IEnumerator GetFriendsList(bool? includeSteamFriends = null, bool? includeFacebookFriends = null, GetFriendsListCallback callback = null)
        {
            GetFriendsListRequest request = new GetFriendsListRequest
            {
                IncludeSteamFriends = includeSteamFriends,
                IncludeFacebookFriends = includeFacebookFriends
            };

            bool isWaiting = true;
            PlayFabClientAPI.GetFriendsList(request,
                (GetFriendsListResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully download friends list");
                    // Takes the result's own list object, so whoever holds the result from the
                    // callback shares it with this field.
                    this.friends = result.Friends;

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to download friends list. Error {error.Error}, \"{error.ErrorMessage}\"");

                    // Clears the current list object in place rather than replacing it, so code
                    // holding a reference to friends sees it emptied as well.
                    this.friends.Clear();
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Adds a friend by PlayFab ID. friends is not updated, so GetFriendsList has to run again
        /// to show the new entry.
        /// </summary>
        public IEnumerator AddFriend(string friendPlayFabID, AddFriendCallback callback = null)
        {
            AddFriendRequest request = new AddFriendRequest
            {
                FriendPlayFabId = friendPlayFabID
            };

            bool isWaiting = true;
            PlayFabClientAPI.AddFriend(request,
                (AddFriendResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully added friend");

                    if (callback != null)
                    {
                        callback(result, null);
                    }

                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to add friend. Error {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Removes a friend by PlayFab ID. As with AddFriend, the cached friends list keeps the old
        /// entry until it is reloaded.
        /// </summary>
        public IEnumerator RemoveFriend(string friendPlayFabID, RemoveFriendCallback callback = null)
        {
            RemoveFriendRequest request = new RemoveFriendRequest
            {
                FriendPlayFabId = friendPlayFabID
            };

            bool isWaiting = true;
            PlayFabClientAPI.RemoveFriend(request,
                (RemoveFriendResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully removed friend");

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to remove friend. Error {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }


        /// <summary>
        /// Sends the tag list for one friend. The cached friends list keeps its old tags until
        /// GetFriendsList runs again.
        /// </summary>
        public IEnumerator SetFriendTags(string friendPlayFabID, List<string> tags, SetFriendTagsCallback callback = null)
        {
            SetFriendTagsRequest request = new SetFriendTagsRequest
            {
                FriendPlayFabId = friendPlayFabID,
                Tags = tags
            };

            bool isWaiting = true;
            PlayFabClientAPI.SetFriendTags(request,
                (SetFriendTagsResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully set friend tags");

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to set friend tags. Error {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Looks up account info by whichever identifiers are given; those left null are also null
        /// in the request. The callback is required by position but is still checked for null, and
        /// it receives only AccountInfo, not the whole result.
        /// </summary>
        public IEnumerator FindPlayer(FindPlayerCallback callback, string playFabID = null, string username = null, string displayName = null, string email = null)
        {
            GetAccountInfoRequest request = new GetAccountInfoRequest
            {
                PlayFabId = playFabID,
                Username = username,
                TitleDisplayName = displayName,
                Email = email
            };

            bool isWaiting = true;
            PlayFabClientAPI.GetAccountInfo(request,
                (GetAccountInfoResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully found the player with the ID `{result.AccountInfo.PlayFabId}`");

                    if (callback != null)
                    {
                        callback(result.AccountInfo, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to find player with provided information: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                });
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #endregion

        #region Inventory Management
        public List<ItemInstance> inventoryItems = new List<ItemInstance>();

        /// <summary>
        /// Runs GetInventory and passes on only the items. The currency dictionary from the same
        /// response is dropped.
        /// </summary>
        public IEnumerator GetInventoryItems(GetInventoryItemsCallback callback = null)
        {
            IEnumerator coroutine = this.GetInventory((IList<ItemInstance> items, IDictionary<string, int> currencies, PlayFabError error) => 
            {
                if (callback != null)
                {
                    callback(items, error);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Runs GetInventory and passes on only the virtual currency balances, keyed by currency
        /// code. The item list is dropped.
        /// </summary>
        public IEnumerator GetInventoryCurrenies(GetInventoryCurrencyCallback callback = null)
        {
            IEnumerator coroutine = this.GetInventory((IList<ItemInstance> items, IDictionary<string, int> currencies, PlayFabError error) =>
            {
                if (callback != null)
                {
                    callback(currencies, error);
                }
            });
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }

        /// <summary>
        /// Fetches the logged-in player's items and virtual currency in one request and hands both
        /// to the callback. Nothing is stored on the client, and on failure both values are null.
        /// </summary>
        public IEnumerator GetInventory(GetInventoryCallback callback = null)
        {
            GetUserInventoryRequest request = new GetUserInventoryRequest();

            this.ApplyPlayFabCredentials();

            bool isWaiting = true;
            PlayFabClientAPI.GetUserInventory(request, 
                (GetUserInventoryResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully got user's inventory");

                    if (callback != null)
                    {
                        callback(result.Inventory, result.VirtualCurrency, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error getting user's inventory: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Consumes consumeCount uses from one item instance, 1 by default. The callback gets the
        /// remaining use count the service reports, which is nullable.
        /// </summary>
        public IEnumerator ConsumeInventoryItem(string itemInstanceID, int consumeCount = 1, ConsumeInventoryItemCallback callback = null)
        {
            ConsumeItemRequest request = new ConsumeItemRequest
            {
                ItemInstanceId = itemInstanceID,
                ConsumeCount = consumeCount
            };
            
            this.ApplyPlayFabCredentials();

            bool isWaiting = true;
            PlayFabClientAPI.ConsumeItem(request, 
                (ConsumeItemResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully consumed inventory item \"{itemInstanceID}\"");

                    if(callback != null)
                    {
                        callback(result.RemainingUses, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error consuming inventory item: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #endregion

        #region Leaderboard
        /// <summary>
        /// Each leaderboard cache is a private list copied from a service result. It is exposed
        /// through a property that returns a new array, so callers cannot change the cache. The
        /// property returns null until the first successful fetch.
        /// </summary>
        private List<PlayerLeaderboardEntry> leaderboard;
        /// <summary>
        /// Every read allocates a fresh array, so a loop should read it once into a local.
        /// </summary>
        public PlayerLeaderboardEntry[] Leaderboard
        {
            get { return this.leaderboard != null ? this.leaderboard.ToArray() : null; }
        }

        /// <summary>
        /// Filled only by GetLeaderboardAroundPlayer and kept after a failed fetch.
        /// </summary>
        private List<PlayerLeaderboardEntry> leaderboardAroundUser;
        public PlayerLeaderboardEntry[] LeaderboardAroundUser
        {
            get { return this.leaderboardAroundUser != null ? this.leaderboardAroundUser.ToArray() : null; }
        }

        /// <summary>
        /// Filled only by GetFriendLeaderboard and kept after a failed fetch.
        /// </summary>
        private List<PlayerLeaderboardEntry> friendLeaderboard;
        public PlayerLeaderboardEntry[] FriendLeaderboard
        {
            get { return this.friendLeaderboard != null ? this.friendLeaderboard.ToArray() : null; }
        }

        /// <summary>
        /// Filled only by GetFriendLeaderboardAroundPlayer and kept after a failed fetch.
        /// </summary>
        private List<PlayerLeaderboardEntry> friendLeaderboardAroundUser;
        public PlayerLeaderboardEntry[] FriendLeaderboardAroundUser
        {
            get { return this.friendLeaderboardAroundUser != null ? this.friendLeaderboardAroundUser.ToArray() : null; }
        }

        public Dictionary<string, int> userStatistics;

        /// <summary>
        /// Sends score as the value of the player statistic named leaderboardName, in a single
        /// StatisticUpdate. None of the local leaderboard caches are refreshed; a Get call is
        /// needed to see the new ranking.
        /// </summary>
        public IEnumerator SubmitScore(string leaderboardName, int score, SubmitScoreCallback callback = null)
        {
            UpdatePlayerStatisticsRequest request = new UpdatePlayerStatisticsRequest();
            request.Statistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    StatisticName = leaderboardName,
                    Value = score
                }
            };

            bool isWaiting = true;
            PlayFabClientAPI.UpdatePlayerStatistics(request, 
                (UpdatePlayerStatisticsResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Score submitted");
                    if (callback != null)
                    {
                        callback(result, null);
                    }
                }, 
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient]Score failed to submit. Error {error.Error}, \"{error.ErrorMessage}\"");
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Fetches up to maxCount entries starting at startingPosition, 100 from position 0 by
        /// default, and caches them for Leaderboard. On failure the previous cache stays as it was.
        /// </summary>
        public IEnumerator GetLeaderboard(string leaderboardName, int startingPosition = 0, int maxCount = 100, GetLeaderboardCallback callback = null)
        {
            GetLeaderboardRequest request = new GetLeaderboardRequest();
            request.StatisticName = leaderboardName;
            request.StartPosition = startingPosition;
            request.MaxResultsCount = maxCount;

            bool isWaiting = true;
            PlayFabClientAPI.GetLeaderboard(request, 
                (GetLeaderboardResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Leaderboard data retrieved");
                    // Copying into a new list keeps the cache separate from the result object that
                    // the callback receives.
                    this.leaderboard = new List<PlayerLeaderboardEntry>(result.Leaderboard);
                     
                    if(callback != null)
                    {
                        callback(result, null);
                    }
                }, 
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to retrieve leaderboard. Error {error.Error}, \"{error.ErrorMessage}\"");
                    
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Requests up to maxCount entries around the logged-in player; there is no start position.
        /// The entries are cached for LeaderboardAroundUser.
        /// </summary>
        public IEnumerator GetLeaderboardAroundPlayer(string leaderboardName, int maxCount = 100, GetLeaderboardAroundPlayerCallback callback = null)
        {
            GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest();
            request.StatisticName = leaderboardName;
            request.MaxResultsCount = maxCount;

            bool isWaiting = true;
            PlayFabClientAPI.GetLeaderboardAroundPlayer(request, 
                (GetLeaderboardAroundPlayerResult result) =>
                {
                    isWaiting = false;
                    this.leaderboardAroundUser = new List<PlayerLeaderboardEntry>(result.Leaderboard);
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Leaderboard data around player retrieved");

                    if(callback != null)
                    {
                        callback(result, null);
                    }
                }, 
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to retrieve leaderboard around player. Error {error.Error}, \"{error.ErrorMessage}\"");
                    
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Like GetLeaderboard but limited to the player's friends, with Facebook and Steam friends
        /// included by default. It shares GetLeaderboard's result type but fills the separate
        /// friendLeaderboard cache.
        /// </summary>
        public IEnumerator GetFriendLeaderboard(string leaderboardName, int startingPosition = 0, int maxCount = 100, bool includeFacebookFriends = true, bool includeSteamFriends = true, GetFriendLeaderboardCallback callback = null)
        {
            GetFriendLeaderboardRequest request = new GetFriendLeaderboardRequest();
            request.StatisticName = leaderboardName;
            request.StartPosition = startingPosition;
            request.MaxResultsCount = maxCount;
            request.IncludeFacebookFriends = includeFacebookFriends;
            request.IncludeSteamFriends = includeSteamFriends;

            bool isWaiting = true;
            PlayFabClientAPI.GetFriendLeaderboard(request,
                (GetLeaderboardResult result) =>
                {
                    isWaiting = false;
                    this.friendLeaderboard = new List<PlayerLeaderboardEntry>(result.Leaderboard);
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Friend Leaderboard data retrieved");

                    if(callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to retrieve friend leaderboard. Error {error.Error}, \"{error.ErrorMessage}\"");
                    
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                });
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Friend leaderboard around the logged-in player, with the same defaults as
        /// GetFriendLeaderboard. It fills friendLeaderboardAroundUser.
        /// </summary>
        public IEnumerator GetFriendLeaderboardAroundPlayer(string leaderboardName, int maxCount = 100, bool includeFacebookFriends = true, bool includeSteamFriends = true, GetFriendLeaderboardAroundPlayerCallback callback = null)
        {
            GetFriendLeaderboardAroundPlayerRequest request = new GetFriendLeaderboardAroundPlayerRequest();
            request.StatisticName = leaderboardName;
            request.MaxResultsCount = maxCount;
            request.IncludeFacebookFriends = includeFacebookFriends;
            request.IncludeSteamFriends = includeSteamFriends;

            bool isWaiting = true;
            PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(request,
                (GetFriendLeaderboardAroundPlayerResult result) =>
                {
                    isWaiting = false;
                    this.friendLeaderboardAroundUser = new List<PlayerLeaderboardEntry>(result.Leaderboard);
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Friend Leaderboard around player data retrieved");

                    if(callback != null)
                    {
                        callback(result, null);
                    }
                }, 
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to retrieve friend leaderboard around player. Error {error.Error}, \"{error.ErrorMessage}\"");
                    
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #endregion
        
        #region Push Notifications
        /// <summary>
        /// Registers deviceToken through PlayFab's Android push registration without a confirmation
        /// message. The callback receives only an error, which is null on success.
        /// </summary>
        public IEnumerator RegisterForPushNotifications(string deviceToken, RegisterForPushNotificationsCallback callback = null)
        {
            bool isWaiting = true;

            AndroidDevicePushNotificationRegistrationRequest request = new AndroidDevicePushNotificationRegistrationRequest
            {
                DeviceToken = deviceToken,
                SendPushNotificationConfirmation = false,
                ConfirmationMessage = null
            };

            this.ApplyPlayFabCredentials();
            PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request, 
                (AndroidDevicePushNotificationRegistrationResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully registered device for push notifications");

                    if (callback != null)
                    {
                        callback(null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error registering device for push notifications: {error.Error}, \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #endregion

        #region Catalogue and Trading
        /// <summary>
        /// Searches only the catalogues that GetCatalogueItems has already loaded; it never
        /// downloads anything. With a catalogueID, only that catalogue is searched. With null or an
        /// empty ID, every cached catalogue is scanned and the first ItemId match wins, in
        /// Dictionary enumeration order. Returns null when nothing matches.
        /// </summary>
        public CatalogItem FindCatalogueItem(string itemID, string catalogueID = null)
        {
            CatalogItem output = null;
            
            // An empty catalogueID searches everything, even though GetCatalogueItems stores a
            // null catalogue under the empty key. So FindCatalogueItem("sword", "") scans all
            // catalogues, not just that one entry.
            if(!string.IsNullOrEmpty(catalogueID))
            {
                List<CatalogItem> catalogueContents = null;
                if(this.catalogueItems.TryGetValue(catalogueID, out catalogueContents))
                {
                    for(int i = 0; i < catalogueContents.Count; i++)
                    {
                        if(catalogueContents[i].ItemId == itemID)
                        {
                            output = catalogueContents[i];
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach(List<CatalogItem> contents in this.catalogueItems.Values)
                {
                    for(int i = 0; i < contents.Count; i++)
                    {
                        if(contents[i].ItemId == itemID)
                        {
                            output = contents[i];
                            break;
                        }
                    }

                    // The inner break leaves only the inner loop, so this check stops the outer
                    // loop once a match is found.
                    if(output != null)
                    {
                        break;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Cached catalogues keyed by the version passed to GetCatalogueItems, with a null version
        /// stored under String.Empty. Each fetch replaces that catalogue's whole list.
        /// </summary>
        public Dictionary<string, List<CatalogItem>> catalogueItems = new Dictionary<string, List<CatalogItem>>();

        /// <summary>
        /// Downloads one catalogue version and caches it for FindCatalogueItem. The result also
        /// goes to the callback.
        /// </summary>
        public IEnumerator GetCatalogueItems(string catalogue, GetCatalogueItemsCallback callback = null)
        {
            GetCatalogItemsRequest request = new GetCatalogItemsRequest
            {
                CatalogVersion = catalogue
            };

            bool isWaiting = true;
            PlayFabClientAPI.GetCatalogItems(request,
                (GetCatalogItemsResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully downloaded catalogue items for catalogue \"{catalogue}\"");
                    // A null catalogue is sent to the service as it is, but it is cached under
                    // String.Empty, because a Dictionary key cannot be null.
                    this.catalogueItems[catalogue ?? String.Empty] = result.Catalog;
                    
                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    this.ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to download catalogue items. Error ({error.Error}) \"{error.ErrorMessage}\"");

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #region Validate Native Platform Receipts
        /// <summary>
        /// Sends an iOS receipt with its currency code and price to PlayFab for validation. The
        /// result goes only to the callback. Here the price is an int, while the Google Play
        /// variant takes a nullable uint.
        /// </summary>
        public IEnumerator ValidateIOSReceipt(string receiptData, string currencyCode, int purchasePrice, ValidateIOSReceiptCallback callback = null)
        {
            ValidateIOSReceiptRequest request = new ValidateIOSReceiptRequest
            {
                ReceiptData = receiptData,
                CurrencyCode = currencyCode,
                PurchasePrice = purchasePrice
            };
            
            bool isWaiting = true;
            PlayFabClientAPI.ValidateIOSReceipt(request,
                (ValidateIOSReceiptResult result) =>
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully validated iOS Purchase Receipt");

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    // ErrorDetails is serialized to JSON so that per-field details reach the log.
                    // Here ErrorOccured is raised after logging, unlike most other handlers.
                    string errorDetails = JsonConvert.SerializeObject(error.ErrorDetails);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Failed to validate iOS Purchase Receipt. Error ({error.Error}) \"{error.ErrorMessage}\"\nDetails: {errorDetails}");
                    this.ErrorOccured(error);

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }

        /// <summary>
        /// Validates a Google Play purchase from its JSON receipt and signature. purchasePrice may
        /// stay null, in which case the request carries no price.
        /// </summary>
        public IEnumerator ValidateGooglePlayReceipt(string jsonReceipt, string signature, string currencyCode, uint? purchasePrice = null, ValidateGooglePlayRecepitCallback callback = null)
        {
            ValidateGooglePlayPurchaseRequest request = new ValidateGooglePlayPurchaseRequest
            {
                ReceiptJson = jsonReceipt,
                Signature = signature,
                CurrencyCode = currencyCode,
                PurchasePrice = purchasePrice
            };

            bool isWaiting = true;
            PlayFabClientAPI.ValidateGooglePlayPurchase(request,
                (ValidateGooglePlayPurchaseResult result) => 
                {
                    isWaiting = false;
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully validated Android Purchase Receipt");

                    if (callback != null)
                    {
                        callback(result, null);
                    }
                },
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    string errorDetails = JsonConvert.SerializeObject(error.ErrorDetails);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient]  Failed to validate Android Purchase Receipt. Error ({error.Error}) \"{error.ErrorMessage}\"\nDetails: {errorDetails}");
                    this.ErrorOccured(error);

                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #endregion
        #endregion

        #region Errors
        /// <summary>
        /// Raised through ErrorOccured with the PlayFabError of a failed request, before that
        /// method's own callback. It is not raised for a cloud-script error that arrives inside a
        /// successful response.
        /// </summary>
        public event Action<PlayFabError> ErrorOccuredEvent;
        #endregion

        #region General properties
        /// <summary>
        /// Gets the user's PlayFab ID in its system.
        /// </summary>
        public string PlayFabID { get; private set; }

        /// <summary>
        /// Gets the ID of the game logged from.
        /// </summary>
        public string TitleID { get; private set; }
        
        /// <summary>
        /// Gets whether the account is banned.
        /// </summary>
        public bool IsBanned { get; private set; }
        #endregion
        
        #region Commerce
        /// <summary>
        /// Receives the catalogue result with a null error on success, or null with the error on
        /// failure.
        /// </summary>
        public delegate void GetCatalogueItemsCallback(GetCatalogItemsResult result, PlayFabError error);
        #endregion
        
        #region Title News
        /// <summary>
        /// Title news. This can be null if not downloaded.
        /// </summary>
        public TitleNewsItem[] TitleNews { get; protected set; }

        /// <summary>
        /// Gets if the instance is currently logged in.
        /// </summary>
        public bool IsLoggedIn { get { return !string.IsNullOrEmpty(this.authenticationToken); } }

        /// <summary>
        /// Raises ErrorOccuredEvent only when it has subscribers and the error is non-null. A
        /// subscriber that throws stops the calling handler before its log line and callback run.
        /// </summary>
        private void ErrorOccured(PlayFabError error)
        {
            if (ErrorOccuredEvent != null && error != null)
            {
                ErrorOccuredEvent(error);
            }
        }
        /// <summary>
        /// Points the static PlayFab settings at this client's title and session ticket. When the
        /// client is not logged in it does nothing, so requests then use whatever title ID and auth
        /// key were set last, possibly by another instance.
        /// </summary>
        private void ApplyPlayFabCredentials()
        {
            if (this.IsLoggedIn)
            {
                PlayFabSettings.TitleId = this.TitleID;
                PlayFabHttp.SetAuthKey(this.authenticationToken);
            }
        }
        /// <summary>
        /// A null count leaves the number of news items to the service. TitleNews is cleared before
        /// the request, so it reads null during the call and after a failure.
        /// </summary>
        public IEnumerator DownloadTitleNews(int? count = null, DownloadTitleNewsCallback callback = null)
        {

            GetTitleNewsRequest request = new GetTitleNewsRequest()
            {
                Count = count
            };

            ApplyPlayFabCredentials();

            this.TitleNews = null;

            bool isWaiting = true;
            PlayFabClientAPI.GetTitleNews(request, 
                (GetTitleNewsResult result) =>
                {
                    isWaiting = false;
                    // The news list is copied into an array, so TitleNews and the callback share
                    // one snapshot, and the logged count is its Length.
                    this.TitleNews = result.News.ToArray();
                    KoLogger.Log(LOG_CATEGORY, $"[KoPlayFabClient] Successfully downloaded title news. (Count {this.TitleNews.Length})");
                    if (callback != null)
                    {
                        callback(this.TitleNews, null);
                    }
                }, 
                (PlayFabError error) =>
                {
                    isWaiting = false;
                    ErrorOccured(error);
                    KoLogger.LogError(LOG_CATEGORY, $"[KoPlayFabClient] Error downloading title news: {error.Error}, \"{error.ErrorMessage}\"");
                    
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            );
            yield return new WaitWhile(() => { return isWaiting; });
        }
        #endregion

        #region LOGGING
        /// <summary>
        /// The category to use for log entires.
        /// </summary>
        public const string LOG_CATEGORY = "PlayFab";
        #endregion
       
        #region Callbacks
        /// <summary>
        /// The callbacks below mostly follow one pattern: a result with a null error on success, or
        /// a null result with the error on failure. This one receives the name that the service
        /// stored.
        /// </summary>
        public delegate void ChangeDisplayNameCallback(string displayName, PlayFabError error);

        public delegate void FindPlayerCallback(UserAccountInfo accountInfo, PlayFabError error);
        
        public delegate void FindAccountCallback(UserAccountInfo result, PlayFabError error);
        
        /// <summary>
        /// Receives the new account's PlayFab ID on success.
        /// </summary>
        public delegate void RegisterPlayFabAccountCallback(string playfabID, PlayFabError error);

        /// <summary>
        /// Only an error is passed; null means the link succeeded.
        /// </summary>
        public delegate void LinkPlayFabAccountCallback(PlayFabError error);
        
        /// <summary>
        /// Shared by all five login coroutines. On success it receives this client's PlayFabID.
        /// </summary>
        public delegate void LoginPlayFabAccountCallback(string playfabID, PlayFabError error);

        /// <summary>
        /// Used by the direct downloads and by SuperUserDownloadUserData, where both arguments can
        /// be null at the same time.
        /// </summary>
        public delegate void DownloadUserDataCallback(GetUserDataResult result, PlayFabError error);

        public delegate void UploadUserDataCallback(UpdateUserDataResult result, PlayFabError error);

        public delegate void DownloadTitleDataCallback(GetTitleDataResult result, PlayFabError error);

        /// <summary>
        /// The result may carry its own Error even when error is null, so callers check both.
        /// </summary>
        public delegate void ExecuteCloudScriptCallback(ExecuteCloudScriptResult result, PlayFabError error);

        /// <summary>
        /// Receives null on any failure, which callers can tell apart from an empty array.
        /// </summary>
        public delegate void GetCompensationsCallback(KoCompensation[] compensations);

        /// <summary>
        /// For this and the other bool callbacks, false covers transport errors, script errors and
        /// unparseable output alike.
        /// </summary>
        public delegate void AddCompensationCallback(bool successful);

        public delegate void RevokeCompensationCallback(bool successful);

        public delegate void ClaimCompensationCallback(bool successful);

        public delegate void PromoteUserCallback(bool successful);

        public delegate void AcknowledgeDashboardCommandsCallback(bool successful);

        /// <summary>
        /// Receives LoginReport as it stands after the call, which can be an earlier report when
        /// the call failed before parsing.
        /// </summary>
        public delegate void GetLoginReportCallback(DashboardLoginReport loginReport);

        /// <summary>
        /// Receives null on any failure, the same value left in titlePreferences.
        /// </summary>
        public delegate void GetTitlePreferencesCallback(TitlePreferences titlePreferences);

        /// <summary>
        /// Receives the merged save-group values, or null when preferences or the download failed.
        /// </summary>
        public delegate void GetPlayersSaveData(Dictionary<string, string> rawPlayerSaveData);

        public delegate void GetFriendsListCallback(GetFriendsListResult result, PlayFabError error);
        
        public delegate void AddFriendCallback(AddFriendResult result, PlayFabError error);
        
        public delegate void RemoveFriendCallback(RemoveFriendResult result, PlayFabError error);
        
        public delegate void SetFriendTagsCallback(SetFriendTagsResult result, PlayFabError error);

        public delegate void GetPlayFabIDsFromSolleviaIDsCallback(GetPlayFabIDsFromSollenexIDsResult result, PlayFabError error);
        
        public delegate void DownloadTitleNewsCallback(TitleNewsItem[] titleNews, PlayFabError error);
        
        /// <summary>
        /// Fed from a single GetInventory request; the matching currency data is dropped.
        /// </summary>
        public delegate void GetInventoryItemsCallback(IList<ItemInstance> inventoryItems, PlayFabError error);

        public delegate void GetInventoryCallback(IList<ItemInstance> inventoryItems, IDictionary<string, int> virtualCurrency, PlayFabError error);

        /// <summary>
        /// Fed from a single GetInventory request; the matching item list is dropped.
        /// </summary>
        public delegate void GetInventoryCurrencyCallback(IDictionary<string, int> virtualCurrency, PlayFabError error);

        /// <summary>
        /// usesRemaining is null on failure and whenever the service reports no count.
        /// </summary>
        public delegate void ConsumeInventoryItemCallback(int? usesRemaining, PlayFabError error);
        
        public delegate void SubmitScoreCallback(UpdatePlayerStatisticsResult result, PlayFabError error);
        
        public delegate void GetLeaderboardCallback(GetLeaderboardResult result, PlayFabError error);

        public delegate void GetLeaderboardAroundPlayerCallback(GetLeaderboardAroundPlayerResult result, PlayFabError error);

        public delegate void GetFriendLeaderboardCallback(GetLeaderboardResult result, PlayFabError error);

        /// <summary>
        /// Same success-or-error pattern, with the around-player result of the friend leaderboard.
        /// </summary>
        public delegate void GetFriendLeaderboardAroundPlayerCallback(GetFriendLeaderboardAroundPlayerResult result, PlayFabError error);
        
        public delegate void RegisterForPushNotificationsCallback(PlayFabError error);

        /// <summary>
        /// Receives the validation result with a null error, or null with the error;
        /// ErrorOccuredEvent has already fired by then.
        /// </summary>
        public delegate void ValidateGooglePlayRecepitCallback(ValidateGooglePlayPurchaseResult result, PlayFabError error);

        public delegate void ValidateIOSReceiptCallback(ValidateIOSReceiptResult result, PlayFabError error);
        #endregion
    }
}
