// Stand-in for the Json.NET copy that the PlayFab SDK bundled as PlayFab.Json.JsonConvert: it hands on to the Newtonsoft.Json package.
namespace PlayFab.Json
{
    public static class JsonConvert
    {
        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }
    }
}
