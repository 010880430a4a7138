/*
 * Serializable request model holding player identifiers, nullable flags that select which sections
 * to fetch, and key lists for user and read-only data.
 */
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    [Serializable]
    public class GetUserCombinedInfoRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public string Username;
        public string Email;
        public string TitleDisplayName;
        /// <summary>
        /// Nullable, so an unset flag stays distinct from false.
        /// </summary>
        public bool? GetAccountInfo;
        public bool? GetInventory;
        public bool? GetVirtualCurrency;
        public bool? GetUserData;
        public List<string> UserDataKeys;
        public bool? GetReadOnlyData;
        public List<string> ReadOnlyDataKeys;
    }
}
