// Stand-in for the PlayFab server (the game's title on PlayFab), in process: one local player whose id, user data, read-only data, statistics and inventory live in playfab-standin.json under Application.persistentDataPath; title data, title news and the catalogue come from the data files beside the stand-in (PlayFabData/*.json in the output); CloudScript answers the functions the game calls; the record also holds what the dashboard set for the player (login-report commands, a ban, compensations to claim).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.Internal
{
    internal static class PlayFabStandInServer
    {
        private const string SaveFileName = "playfab-standin.json";

        private const string DataFolder = "PlayFabData";

        private const string PrimaryCatalogue = "Primary";

        /// <summary>
        /// An error the server answers with instead of a result.
        /// </summary>
        internal class Failure : Exception
        {
            public readonly PlayFabErrorCode Code;

            public Failure(PlayFabErrorCode code, string message) : base(message)
            {
                Code = code;
            }
        }

        /// <summary>
        /// The local player's record, as saved in playfab-standin.json.
        /// </summary>
        internal class PlayerRecord
        {
            public string PlayFabId;
            public DateTime Created;
            public string DisplayName;
            public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, UserDataRecord> UserReadOnlyData = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
            /// <summary>What the studio's dashboard set for this player: commands for the next login report (e.g. "Command:ClearSave"), and a ban.</summary>
            public List<string> DashboardCommands = new List<string>();
            public bool Banned;
            /// <summary>Compensations the dashboard granted the player and the game has not claimed yet: { "guid": 1, "rewards": [ KoReward rows ] }.</summary>
            public List<JObject> Compensations = new List<JObject>();
        }

        private static string loadedPath;
        private static DateTime loadedWriteTime;
        private static PlayerRecord player;

        private static string SavePath
        {
            get { return Path.Combine(Application.persistentDataPath, SaveFileName); }
        }

        public static PlayerRecord Player
        {
            get
            {
                // Read again when the file is another one or was changed or deleted since (e.g. a test's fresh data folder).
                string path = SavePath;
                if (player == null || path != loadedPath || LastWriteTime(path) != loadedWriteTime)
                {
                    player = File.Exists(path) ? JsonConvert.DeserializeObject<PlayerRecord>(File.ReadAllText(path)) : new PlayerRecord();
                    loadedPath = path;
                    loadedWriteTime = LastWriteTime(path);
                }
                return player;
            }
        }

        private static DateTime LastWriteTime(string path)
        {
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }

        public static void Save()
        {
            PlayerRecord record = Player;
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            File.WriteAllText(SavePath, JsonConvert.SerializeObject(record, Formatting.Indented));
            loadedWriteTime = LastWriteTime(SavePath);
        }

        /// <summary>
        /// Logs the local player in, making its id the first time; answers the session ticket.
        /// </summary>
        public static LoginResult Login()
        {
            if (Player.Banned)
            {
                throw new Failure(PlayFabErrorCode.AccountBanned, "The account making this request is currently banned");
            }
            bool newlyCreated = string.IsNullOrEmpty(Player.PlayFabId);
            if (newlyCreated)
            {
                Player.PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                Player.Created = DateTime.UtcNow;
                Save();
            }
            return new LoginResult
            {
                PlayFabId = Player.PlayFabId,
                SessionTicket = Player.PlayFabId + "-" + Guid.NewGuid().ToString("N"),
                NewlyCreated = newlyCreated,
            };
        }

        public static void CheckPlayer(string playFabId)
        {
            if (!string.IsNullOrEmpty(playFabId) && playFabId != Player.PlayFabId)
            {
                throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
            }
        }

        public static Dictionary<string, UserDataRecord> Select(Dictionary<string, UserDataRecord> records, List<string> keys)
        {
            Dictionary<string, UserDataRecord> result = new Dictionary<string, UserDataRecord>();
            foreach (KeyValuePair<string, UserDataRecord> pair in records)
            {
                if (keys == null || keys.Contains(pair.Key))
                {
                    result[pair.Key] = pair.Value;
                }
            }
            return result;
        }

        public static void UpdateUserData(Dictionary<string, string> data, UserDataPermission? permission)
        {
            foreach (KeyValuePair<string, string> pair in data)
            {
                if (pair.Value == null)
                {
                    Player.UserData.Remove(pair.Key);
                }
                else
                {
                    Player.UserData[pair.Key] = new UserDataRecord { Value = pair.Value, LastUpdated = DateTime.UtcNow, Permission = permission ?? UserDataPermission.Private };
                }
            }
            Save();
        }

        #region Title data
        private static T ReadData<T>(string fileName) where T : new()
        {
            string path = Path.Combine(Path.Combine(AppContext.BaseDirectory, DataFolder), fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }

        public static Dictionary<string, string> TitleData
        {
            get { return ReadData<Dictionary<string, string>>("TitleData.json"); }
        }

        public static List<TitleNewsItem> TitleNews
        {
            get { return ReadData<List<TitleNewsItem>>("TitleNews.json"); }
        }

        public static List<CatalogItem> Catalogue(string catalogVersion)
        {
            List<CatalogItem> items;
            Dictionary<string, List<CatalogItem>> catalogues = ReadData<Dictionary<string, List<CatalogItem>>>("Catalog.json");
            return catalogues.TryGetValue(string.IsNullOrEmpty(catalogVersion) ? PrimaryCatalogue : catalogVersion, out items) ? items : new List<CatalogItem>();
        }
        #endregion

        #region CloudScript
        /// <summary>
        /// Runs the CloudScript function; answers its result, or throws a Failure (CloudScriptNotFound or JavascriptException).
        /// </summary>
        public static JToken RunFunction(string functionName, object parameter, List<LogStatement> logs)
        {
            JToken args = (parameter != null) ? JToken.FromObject(parameter) : new JObject();

            switch (functionName)
            {
                case "getTime":
                    return new JObject { { "serverTime", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds } };

                case "SavePostProcessor":
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    if (args["customData"] is JObject customData)
                    {
                        foreach (JProperty property in customData.Properties())
                        {
                            data[property.Name] = (string)property.Value;
                        }
                    }
                    if (args["saveNumber"] != null)
                    {
                        data["saveNumber"] = args["saveNumber"].ToString();
                    }
                    UpdateUserData(data, UserDataPermission.Private);
                    return new JObject();

                case "PostPlayerStatistic":
                    if (args["statistics"] is JArray statistics)
                    {
                        foreach (JToken statistic in statistics)
                        {
                            Player.Statistics[(string)statistic["statisticName"]] = (int)statistic["value"];
                        }
                        Save();
                    }
                    return new JObject();

                case "ValidateTransaction":
                    logs.Add(new LogStatement { Level = "Info", Message = "No receipt is valid on this server" });
                    return new JObject { { "successful", false } };

                case "GetLoginReport":
                    return new JObject { { "dashboardCommands", new JArray(Player.DashboardCommands.ToArray()) } };

                case "AcknowledgeDashboardCommands":
                    if (args["commands"] is JArray acknowledged)
                    {
                        foreach (JToken command in acknowledged)
                        {
                            Player.DashboardCommands.Remove((string)command);
                        }
                        Save();
                    }
                    return new JObject();

                case "GetCompensations":
                    return new JObject { { "data", new JArray(Player.Compensations.ToArray()) } };

                case "ClaimCompensation":
                    JObject pending = Player.Compensations.Find(c => JToken.DeepEquals(c["guid"], args["guid"]));
                    if (pending == null)
                    {
                        logs.Add(new LogStatement { Level = "Info", Message = "No compensation " + args["guid"] + " is pending" });
                        return new JObject { { "successful", false } };
                    }
                    Player.Compensations.Remove(pending);
                    Save();
                    return new JObject { { "successful", true } };

                case "GetUserTitleData":
                case "AddCompensation":
                case "RevokeCompensation":
                case "PromoteUserRole":
                case "GetTitlePreferences":
                    throw new Failure(PlayFabErrorCode.JavascriptException, "Error: " + functionName + " is for super users and the player is not one");

                default:
                    throw new Failure(PlayFabErrorCode.CloudScriptNotFound, "No function named " + functionName + " was found to execute");
            }
        }
        #endregion
    }
}
