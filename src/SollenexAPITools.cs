/*
 * Wraps three HTTP requests to a web API as Unity coroutines, which callers must run with
 * StartCoroutine. Each request waits on WWW, then deserializes the JSON body with Json.NET. If
 * deserializing throws, it logs an error and builds a response with success false. The callback
 * runs only when one is given. UserIDToUUID separately derives an eight-character code from a user
 * id, with no network call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using UnityEngine;

public class SollenexAPITools
{
    #region User_Info
    public class UserInfoResponse
    {
        public bool success;
        public string username;
        public int user_id;
    }

    public IEnumerator GetUserInfo(string username, Action<UserInfoResponse> callback)
    {
        // The username is escaped so that characters such as & or spaces cannot break the query
        // string.
        var request = new WWW(string.Format("https://api.sollenex.com/api/user_info.json?username={0}", System.Uri.EscapeDataString(username)));
        yield return request;
        string result = request.text;

        UserInfoResponse response = null;
        // Only an exception switches to the fallback; any other result from the deserializer
        // reaches the callback unchanged.
        try
        {
            response = Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfoResponse>(result);
        }
        catch
        {
            KoLogger.LogError("Network", "Unable to deserialize the response");
            response = new UserInfoResponse() { success = false };
        }

        if (callback != null)
        {
            callback(response);
        }
    }
    #endregion

    #region User_Items
    public class UserItemResponse
    {
        public bool success;
        public List<Item> items;
    }

    public class Item
    {
        public int id;
        public string identifier;
        public string name;
        /// <summary>
        /// Nullable, so an absent or null JSON value stays null instead of becoming 0.
        /// </summary>
        public int? remaining_uses;
    }

    public IEnumerator GetUserItems(int userID, Action<UserItemResponse> callback)
    {
        var request = new WWW(string.Format("https://api.sollenex.com/api/user_items.json?api_key=YOUR_SOLLENEX_API_KEY&user_id={0}", userID));
        yield return request;
        string result = request.text;

        UserItemResponse response = null;
        try
        {
            response = Newtonsoft.Json.JsonConvert.DeserializeObject<UserItemResponse>(result);
        }
        catch
        {
            KoLogger.LogError("Network", "Unable to deserialize the response");
            // The fallback carries an empty items list so callers can loop over it without a null
            // check.
            response = new UserItemResponse() { success = false, items = new List<Item>() };
        }

        if (callback != null)
        {
            callback(response);
        }
    }
    #endregion

    #region Private_Message
    public class PrivateMessageResponse
    {
        public bool success;
        public string[] errors;
    }

    public IEnumerator SendPrivateMessageToUsername(string username, string content, Action<PrivateMessageResponse> callback)
    {
        // Escape any special characters in url strings
        string safeContent = System.Uri.EscapeDataString(content);
        string escapedUsername = System.Uri.EscapeDataString(username);
        // Both values are escaped above, so an & or = in the message cannot split it into extra
        // query parameters.
        var request = new WWW(string.Format("https://www.sollenex.com/api/private_message?api_key=YOUR_SOLLENEX_API_KEY&username={0}&content={1}", escapedUsername, safeContent));

        yield return request;
        string result = request.text;

        PrivateMessageResponse response = null;
        try
        {
            response = Newtonsoft.Json.JsonConvert.DeserializeObject<PrivateMessageResponse>(result);
        }
        catch
        {
            KoLogger.LogError("Network", "Unable to deserialize the response");
            // The errors array carries the same text that was logged.
            response = new PrivateMessageResponse() { success = false, errors = new string[] { "Unable to deserialize the response" } };
        }

        if (callback != null)
        {
            callback(response);
        }
    }
    #endregion



    public static string UserIDToUUID(int userID)
    {
        // A 25-character alphabet, so each position of the code has 25 possible values.
        string chars = "ABCDEFGHKMNPTSWXYZ3456789";
        string returnValue = null;

        // The seed comes from hashing the decimal text of the id, and the cast may make it
        // negative. Equal ids give equal seeds, so repeated calls return the same code.
        int seed = (int)HashedString.StringToUInt(userID.ToString());
        System.Random rng = new System.Random(seed);
        var chosen = new char[8];
        for (int i = 0; i < chosen.Length; i++)
        {
            // Next(25) returns 0 to 24, which always indexes inside chars.
            chosen[i] = chars[rng.Next(chars.Length)];
        }
        returnValue = new string(chosen);

        return returnValue;
    }
}
