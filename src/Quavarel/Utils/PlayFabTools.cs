using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quavarel.Utils
{
    /// <summary>
    /// Reads and writes a title's title data through PlayFab's admin API, with the title's secret key
    /// (for the data overlay tools).
    /// </summary>
    public class PlayFabTools
    {
        public const string LOG_CATEGORY = "PlayFab";

        #region Properties
        public string TitleID { get; set; }

        public string SecretKey { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Sets a title data value; the callback hears whether it was stored.
        /// </summary>
        public void SetTitleData(string key, string value, Action<bool> callback)
        {
            JObject answer = Post("SetTitleData", new Dictionary<string, object>() { { "Key", key }, { "Value", value } });

            if (callback != null)
                callback(answer != null);
        }

        /// <summary>
        /// Gets the title data (only the given keys, or all if none are given); the callback receives null on failure.
        /// </summary>
        public void GetTitleData(Action<Dictionary<string, string>> callback, List<string> keys)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            if (keys != null)
                request["Keys"] = keys;

            JObject answer = Post("GetTitleData", request);
            Dictionary<string, string> data = null;

            if (answer != null && answer["data"] != null && answer["data"]["Data"] != null)
                data = answer["data"]["Data"].ToObject<Dictionary<string, string>>();

            if (callback != null)
                callback(data);
        }

        /// <summary>
        /// Calls an admin API function; returns its answer, or null (and logs why) when it failed.
        /// </summary>
        protected JObject Post(string function, object request)
        {
            try
            {
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(string.Format("https://{0}.playfabapi.com/Admin/{1}", TitleID, function));
                http.Method = "POST";
                http.ContentType = "application/json";
                http.Headers["X-SecretKey"] = SecretKey;
                http.Timeout = 10000;

                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                using (Stream stream = http.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (WebResponse response = http.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return JObject.Parse(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                KoLogger.LogError(LOG_CATEGORY, string.Format("[PlayFabTools] {0} failed: {1}", function, e.Message));
                return null;
            }
        }
        #endregion
    }
}
