// Stand-in for the PlayFab SDK's client models (PlayFab.ClientModels): the requests, results and records the game sends and reads, with only the fields it uses.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    #region Records
    public enum UserDataPermission
    {
        Private,
        Public,
    }

    public enum CloudScriptRevisionOption
    {
        Live,
        Latest,
        Specific,
    }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
    }

    /// <summary>
    /// This lacks the PlayFab SDK's UsagePeriodGroup.
    /// </summary>
    public class CatalogItemConsumableInfo
    {
        public uint? UsageCount;
        public uint? UsagePeriod;
    }

    /// <summary>
    /// The PlayFab SDK's CatalogItem also has a display name, description, tags and more, but this
    /// stub keeps only the id, prices and consumable info.
    /// </summary>
    public class CatalogItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public CatalogItemConsumableInfo Consumable;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public DateTime? PurchaseDate;
        public int? RemainingUses;
    }

    public class TitleNewsItem
    {
        public DateTime Timestamp;
        public string NewsId;
        public string Title;
        public string Body;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
        public int Position;
    }

    /// <summary>
    /// The PlayFab SDK's StatisticUpdate also takes an optional Version, but here there are only
    /// the name and value.
    /// </summary>
    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class FriendInfo
    {
        public string FriendPlayFabId;
    }

    /// <summary>
    /// This holds only the id and username, while the PlayFab SDK's UserAccountInfo also carries
    /// the creation date and linked-account details.
    /// </summary>
    public class UserAccountInfo
    {
        public string PlayFabId;
        public string Username;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
        public object Data;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }
    #endregion

    #region Login and account
    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string CustomId;
        public bool? CreateAccount;
    }

    public class LoginWithFacebookRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string AccessToken;
        public bool? CreateAccount;
    }

    public class LoginWithSollenexRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string SollenexId;
        public string AuthTicket;
        public bool? CreateAccount;
    }

    public class LoginWithPlayFabRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Username;
        public string Password;
    }

    public class LoginWithEmailAddressRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Email;
        public string Password;
    }

    /// <summary>
    /// The PlayFab SDK's LoginResult also has fields such as LastLoginTime and InfoResultPayload,
    /// which are absent here.
    /// </summary>
    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
    }

    public class RegisterPlayFabUserRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Username;
        public string Email;
        public string Password;
        public bool? RequireBothUsernameAndEmail;
    }

    public class RegisterPlayFabUserResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public string Username;
    }

    /// <summary>
    /// This lacks the PlayFab SDK's ForceLink flag.
    /// </summary>
    public class LinkCustomIDRequest : PlayFabRequestCommon
    {
        public string CustomId;
    }

    public class LinkCustomIDResult : PlayFabResultCommon
    {
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    public class GetAccountInfoRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public string Username;
        public string TitleDisplayName;
        public string Email;
    }

    public class GetAccountInfoResult : PlayFabResultCommon
    {
        public UserAccountInfo AccountInfo;
    }

    public class GetPlayFabIDsFromSollenexIDsRequest : PlayFabRequestCommon
    {
        public List<string> SollenexIDs;
    }

    public class GetPlayFabIDsFromSollenexIDsResult : PlayFabResultCommon
    {
    }

    public class AndroidDevicePushNotificationRegistrationRequest : PlayFabRequestCommon
    {
        public string DeviceToken;
        public bool? SendPushNotificationConfirmation;
        public string ConfirmationMessage;
    }

    public class AndroidDevicePushNotificationRegistrationResult : PlayFabResultCommon
    {
    }
    #endregion

    #region User and title data
    public class GetUserDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
        public string PlayFabId;
    }

    public class GetUserDataResult : PlayFabResultCommon
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    /// <summary>
    /// This lacks the PlayFab SDK's KeysToRemove, so this stub cannot express removing keys.
    /// </summary>
    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult : PlayFabResultCommon
    {
    }

    public class GetTitleDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult : PlayFabResultCommon
    {
        public Dictionary<string, string> Data;
    }

    public class GetTitleNewsRequest : PlayFabRequestCommon
    {
        public int? Count;
    }

    public class GetTitleNewsResult : PlayFabResultCommon
    {
        public List<TitleNewsItem> News;
    }
    #endregion

    #region Catalogue, inventory and receipts
    public class GetCatalogItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult : PlayFabResultCommon
    {
        public List<CatalogItem> Catalog;
    }

    public class GetUserInventoryRequest : PlayFabRequestCommon
    {
    }

    /// <summary>
    /// This lacks VirtualCurrencyRechargeTimes, which the PlayFab SDK's result also returns.
    /// </summary>
    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class ConsumeItemRequest : PlayFabRequestCommon
    {
        public string ItemInstanceId;
        public int ConsumeCount;
    }

    public class ConsumeItemResult : PlayFabResultCommon
    {
        public string ItemInstanceId;
        public int RemainingUses;
    }

    public class ValidateIOSReceiptRequest : PlayFabRequestCommon
    {
        public string ReceiptData;
        public string CurrencyCode;
        public int PurchasePrice;
    }

    public class ValidateIOSReceiptResult : PlayFabResultCommon
    {
    }

    public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
    {
        public string ReceiptJson;
        public string Signature;
        public string CurrencyCode;
        public uint? PurchasePrice;
    }

    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon
    {
    }
    #endregion

    #region Statistics and leaderboards
    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult : PlayFabResultCommon
    {
    }

    public class UpdateUserStatisticsRequest : PlayFabRequestCommon
    {
        public Dictionary<string, int> UserStatistics;
    }

    public class UpdateUserStatisticsResult : PlayFabResultCommon
    {
    }

    public class GetLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
    }

    /// <summary>
    /// This lacks the PlayFab SDK's Version and NextReset fields.
    /// </summary>
    public class GetLeaderboardResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetFriendLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public bool? IncludeSteamFriends;
        public bool? IncludeFacebookFriends;
    }

    public class GetLeaderboardAroundPlayerRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetFriendLeaderboardAroundPlayerRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int? MaxResultsCount;
        public bool? IncludeSteamFriends;
        public bool? IncludeFacebookFriends;
    }

    public class GetFriendLeaderboardAroundPlayerResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundCurrentUserRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardAroundCurrentUserResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetFriendLeaderboardAroundCurrentUserRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int? MaxResultsCount;
        public bool? IncludeSteamFriends;
        public bool? IncludeFacebookFriends;
    }

    public class GetFriendLeaderboardAroundCurrentUserResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }
    #endregion

    #region Friends
    public class GetFriendsListRequest : PlayFabRequestCommon
    {
        public bool? IncludeSteamFriends;
        public bool? IncludeFacebookFriends;
    }

    public class GetFriendsListResult : PlayFabResultCommon
    {
        public List<FriendInfo> Friends;
    }

    public class AddFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class AddFriendResult : PlayFabResultCommon
    {
    }

    public class RemoveFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class RemoveFriendResult : PlayFabResultCommon
    {
    }

    public class SetFriendTagsRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
        public List<string> Tags;
    }

    public class SetFriendTagsResult : PlayFabResultCommon
    {
    }
    #endregion

    #region CloudScript
    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
        public CloudScriptRevisionOption? RevisionSelection;
        public int? SpecificRevision;
    }

    /// <summary>
    /// The PlayFab SDK's result also reports the revision, request counts and size-limit flags such
    /// as LogsTooLarge, which this stub omits.
    /// </summary>
    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        public string FunctionName;
        public object FunctionResult;
        public List<LogStatement> Logs;
        public double ExecutionTimeSeconds;
        public ScriptExecutionError Error;
    }

    public class GetCloudScriptUrlRequest : PlayFabRequestCommon
    {
    }

    public class GetCloudScriptUrlResult : PlayFabResultCommon
    {
        public string Url;
    }

    public class RunCloudScriptRequest : PlayFabRequestCommon
    {
        public string ActionId;
        public object Params;
    }

    public class RunCloudScriptResult : PlayFabResultCommon
    {
        public string ActionId;
        public string ResultsEncoded;
    }
    #endregion
}
