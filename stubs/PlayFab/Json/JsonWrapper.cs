// Stand-in for the PlayFab SDK's JSON layer (PlayFab.Json): JsonWrapper and IJsonSerializerStrategy, handing on to Newtonsoft.Json (the strategy is not used).
namespace PlayFab.Json
{
    public interface IJsonSerializerStrategy
    {
    }

    public static class JsonWrapper
    {
        public static string SerializeObject(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        public static string SerializeObject(object obj, IJsonSerializerStrategy strategy)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeObject<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        public static T DeserializeObject<T>(string json, IJsonSerializerStrategy strategy)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        public static object DeserializeObject(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject(json);
        }
    }
}
