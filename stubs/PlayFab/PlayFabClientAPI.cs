// Stand-in for the PlayFab client SDK's PlayFabClientAPI (the old, modified SDK the game was built with): each call is answered in process by PlayFabStandInServer, and its callback runs on a later frame of the player loop, as with the real SDK. No network.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab.Internal;
using PlayFab.SharedModels;
using StandIns;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        public delegate void GetCloudScriptUrlCallback(GetCloudScriptUrlResult result);

        public static bool IsClientLoggedIn()
        {
            return !string.IsNullOrEmpty(PlayFabHttp.AuthKey);
        }

        /// <summary>
        /// Serves the request now (as the server would on receiving it) and answers on a later frame.
        /// </summary>
        private static void Answer<TResult>(PlayFabRequestCommon request, Action<TResult> resultCallback, ErrorCallback errorCallback, Func<TResult> serve, bool needsLogin = true) where TResult : PlayFabResultCommon
        {
            TResult result = null;
            PlayFabError error = null;
            try
            {
                if (needsLogin && !IsClientLoggedIn())
                {
                    throw new PlayFabStandInServer.Failure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                }
                result = serve();
                result.Request = request;
            }
            catch (PlayFabStandInServer.Failure failure)
            {
                error = new PlayFabError { HttpCode = 400, Error = failure.Code, ErrorMessage = failure.Message, ErrorDetails = new Dictionary<string, List<string>>() };
            }

            StandInLoop.Later(() =>
            {
                if (error != null)
                {
                    Debug.Log("[PlayFab stand-in] " + request.GetType().Name + " answered error " + error.Error + ": " + error.ErrorMessage);
                    if (errorCallback != null)
                    {
                        errorCallback(error);
                    }
                }
                else
                {
                    string sessionTicket = (result is LoginResult login) ? login.SessionTicket : (result is RegisterPlayFabUserResult registration) ? registration.SessionTicket : null;
                    if (sessionTicket != null)
                    {
                        PlayFabHttp.SetAuthKey(sessionTicket);
                    }
                    if (resultCallback != null)
                    {
                        resultCallback(result);
                    }
                }
            });
        }

        private static LoginResult Login(string how)
        {
            LoginResult result = PlayFabStandInServer.Login();
            Debug.Log("[PlayFab stand-in] " + how + ": player " + result.PlayFabId + (result.NewlyCreated ? " (new account)" : string.Empty));
            return result;
        }

        #region Login and account
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => Login("LoginWithCustomID"), false);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => Login("LoginWithFacebook"), false);
        }

        public static void LoginWithSollenex(LoginWithSollenexRequest request, Action<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => Login("LoginWithSollenex"), false);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => Login("LoginWithPlayFab"), false);
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => Login("LoginWithEmailAddress"), false);
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                LoginResult login = Login("RegisterPlayFabUser");
                return new RegisterPlayFabUserResult { PlayFabId = login.PlayFabId, SessionTicket = login.SessionTicket, Username = request.Username };
            }, false);
        }

        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new LinkCustomIDResult());
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                PlayFabStandInServer.Player.DisplayName = request.DisplayName;
                PlayFabStandInServer.Save();
                return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
            });
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                PlayFabStandInServer.CheckPlayer(request.PlayFabId);
                if (!string.IsNullOrEmpty(request.Username) || !string.IsNullOrEmpty(request.Email) ||
                    (!string.IsNullOrEmpty(request.TitleDisplayName) && request.TitleDisplayName != PlayFabStandInServer.Player.DisplayName))
                {
                    throw new PlayFabStandInServer.Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                }
                return new GetAccountInfoResult { AccountInfo = new UserAccountInfo { PlayFabId = PlayFabStandInServer.Player.PlayFabId } };
            });
        }

        public static void GetPlayFabIDsFromSollenexIDs(GetPlayFabIDsFromSollenexIDsRequest request, Action<GetPlayFabIDsFromSollenexIDsResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetPlayFabIDsFromSollenexIDsResult());
        }

        public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                Debug.Log("[PlayFab stand-in] Push notifications registered for device " + request.DeviceToken);
                return new AndroidDevicePushNotificationRegistrationResult();
            });
        }
        #endregion

        #region User and title data
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                PlayFabStandInServer.CheckPlayer(request.PlayFabId);
                return new GetUserDataResult { Data = PlayFabStandInServer.Select(PlayFabStandInServer.Player.UserData, request.Keys) };
            });
        }

        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                PlayFabStandInServer.CheckPlayer(request.PlayFabId);
                return new GetUserDataResult { Data = PlayFabStandInServer.Select(PlayFabStandInServer.Player.UserReadOnlyData, request.Keys) };
            });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                PlayFabStandInServer.UpdateUserData(request.Data ?? new Dictionary<string, string>(), request.Permission);
                return new UpdateUserDataResult();
            });
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                Dictionary<string, string> data = PlayFabStandInServer.TitleData;
                if (request.Keys != null)
                {
                    data = new Dictionary<string, string>(data);
                    foreach (string key in new List<string>(data.Keys))
                    {
                        if (!request.Keys.Contains(key))
                        {
                            data.Remove(key);
                        }
                    }
                }
                return new GetTitleDataResult { Data = data };
            });
        }

        public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                List<TitleNewsItem> news = PlayFabStandInServer.TitleNews;
                if (request.Count.HasValue && news.Count > request.Count.Value)
                {
                    news.RemoveRange(request.Count.Value, news.Count - request.Count.Value);
                }
                return new GetTitleNewsResult { News = news };
            });
        }
        #endregion

        #region Catalogue, inventory and receipts
        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetCatalogItemsResult { Catalog = PlayFabStandInServer.Catalogue(request.CatalogVersion) });
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetUserInventoryResult
            {
                Inventory = new List<ItemInstance>(PlayFabStandInServer.Player.Inventory),
                VirtualCurrency = new Dictionary<string, int>(PlayFabStandInServer.Player.VirtualCurrency),
            });
        }

        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                List<ItemInstance> inventory = PlayFabStandInServer.Player.Inventory;
                ItemInstance item = inventory.Find(i => i.ItemInstanceId == request.ItemInstanceId);
                if (item == null || !item.RemainingUses.HasValue || item.RemainingUses.Value < request.ConsumeCount)
                {
                    throw new PlayFabStandInServer.Failure(PlayFabErrorCode.ItemNotFound, "The item " + request.ItemInstanceId + " has not that many uses left");
                }
                item.RemainingUses -= request.ConsumeCount;
                if (item.RemainingUses.Value == 0)
                {
                    inventory.Remove(item);
                }
                PlayFabStandInServer.Save();
                return new ConsumeItemResult { ItemInstanceId = item.ItemInstanceId, RemainingUses = item.RemainingUses.Value };
            });
        }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer<ValidateIOSReceiptResult>(request, resultCallback, errorCallback, () => throw new PlayFabStandInServer.Failure(PlayFabErrorCode.InvalidReceipt, "Receipt is not valid"));
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer<ValidateGooglePlayPurchaseResult>(request, resultCallback, errorCallback, () => throw new PlayFabStandInServer.Failure(PlayFabErrorCode.InvalidReceipt, "Receipt is not valid"));
        }
        #endregion

        #region Statistics and leaderboards
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                foreach (StatisticUpdate update in request.Statistics)
                {
                    PlayFabStandInServer.Player.Statistics[update.StatisticName] = update.Value;
                }
                PlayFabStandInServer.Save();
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static void UpdateUserStatistics(UpdateUserStatisticsRequest request, Action<UpdateUserStatisticsResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                foreach (KeyValuePair<string, int> statistic in request.UserStatistics)
                {
                    PlayFabStandInServer.Player.Statistics[statistic.Key] = statistic.Value;
                }
                PlayFabStandInServer.Save();
                return new UpdateUserStatisticsResult();
            });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetLeaderboardResult { Leaderboard = new List<PlayerLeaderboardEntry>() });
        }

        public static void GetFriendLeaderboard(GetFriendLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetLeaderboardResult { Leaderboard = new List<PlayerLeaderboardEntry>() });
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetLeaderboardAroundPlayerResult { Leaderboard = new List<PlayerLeaderboardEntry>() });
        }

        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request, Action<GetFriendLeaderboardAroundPlayerResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetFriendLeaderboardAroundPlayerResult { Leaderboard = new List<PlayerLeaderboardEntry>() });
        }

        public static void GetLeaderboardAroundCurrentUser(GetLeaderboardAroundCurrentUserRequest request, Action<GetLeaderboardAroundCurrentUserResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetLeaderboardAroundCurrentUserResult { Leaderboard = new List<PlayerLeaderboardEntry>() });
        }

        public static void GetFriendLeaderboardAroundCurrentUser(GetFriendLeaderboardAroundCurrentUserRequest request, Action<GetFriendLeaderboardAroundCurrentUserResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetFriendLeaderboardAroundCurrentUserResult { Leaderboard = new List<PlayerLeaderboardEntry>() });
        }
        #endregion

        #region Friends
        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new GetFriendsListResult { Friends = new List<FriendInfo>() });
        }

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer<AddFriendResult>(request, resultCallback, errorCallback, () => throw new PlayFabStandInServer.Failure(PlayFabErrorCode.AccountNotFound, "User not found"));
        }

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new RemoveFriendResult());
        }

        public static void SetFriendTags(SetFriendTagsRequest request, Action<SetFriendTagsResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer<SetFriendTagsResult>(request, resultCallback, errorCallback, () => throw new PlayFabStandInServer.Failure(PlayFabErrorCode.AccountNotFound, "User not found"));
        }
        #endregion

        #region CloudScript
        public static void GetCloudScriptUrl(GetCloudScriptUrlRequest request, GetCloudScriptUrlCallback resultCallback, ErrorCallback errorCallback)
        {
            Answer<GetCloudScriptUrlResult>(request, result =>
            {
                PlayFabSettings.LogicServerURL = result.Url;
                if (resultCallback != null)
                {
                    resultCallback(result);
                }
            }, errorCallback, () => new GetCloudScriptUrlResult { Url = "playfab-standin://cloudscript" });
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () =>
            {
                ExecuteCloudScriptResult result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName, Logs = new List<LogStatement>() };
                try
                {
                    result.FunctionResult = PlayFabStandInServer.RunFunction(request.FunctionName, request.FunctionParameter, result.Logs);
                }
                catch (PlayFabStandInServer.Failure failure)
                {
                    result.Error = new ScriptExecutionError { Error = failure.Code.ToString(), Message = failure.Message, StackTrace = string.Empty };
                }
                return result;
            });
        }

        public static void RunCloudScript(RunCloudScriptRequest request, Action<RunCloudScriptResult> resultCallback, ErrorCallback errorCallback)
        {
            Answer(request, resultCallback, errorCallback, () => new RunCloudScriptResult
            {
                ActionId = request.ActionId,
                ResultsEncoded = JsonConvert.SerializeObject(PlayFabStandInServer.RunFunction(request.ActionId, request.Params, new List<LogStatement>())),
            });
        }
        #endregion
    }
}
