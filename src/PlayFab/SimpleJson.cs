/*
 * Obsolete static JSON helpers: every method forwards straight to JsonWrapper, and the overloads
 * without a strategy argument pass PlayFabUtil.ApiSerializerStrategy in its place.
 */
using System;

using PlayFab.Internal;
using PlayFab.Json;

namespace PlayFab
{
    /// <summary>
    /// DEPRECATED: This library contains neither cutting-edge json handling, nor particularly good workflow. Use PlayFab.Json.JsonWrapper instead
    /// </summary>
    public static class SimpleJson
    {
        [Obsolete("Use PlayFab.Json.JsonWrapper.SerializeObject()")]
        public static string SerializeObject(object obj)
        {
            // Same result as calling the two-argument overload with
            // PlayFabUtil.ApiSerializerStrategy.
            return JsonWrapper.SerializeObject(obj, PlayFabUtil.ApiSerializerStrategy);
        }

        [Obsolete("Use PlayFab.Json.JsonWrapper.SerializeObject()")]
        public static string SerializeObject(object obj, IJsonSerializerStrategy strategy)
        {
            return JsonWrapper.SerializeObject(obj, strategy);
        }

        [Obsolete("Use PlayFab.Json.JsonWrapper.DeserializeObject<t>()")]
        public static T DeserializeObject<T>(string json)
        {
            // Same as the strategy overload given PlayFabUtil.ApiSerializerStrategy, so both
            // generic overloads agree unless a caller picks another strategy.
            return JsonWrapper.DeserializeObject<T>(json, PlayFabUtil.ApiSerializerStrategy);
        }

        [Obsolete("Use PlayFab.Json.JsonWrapper.DeserializeObject<t>()")]
        public static T DeserializeObject<T>(string json, IJsonSerializerStrategy strategy)
        {
            return JsonWrapper.DeserializeObject<T>(json, strategy);
        }

        [Obsolete("Use PlayFab.Json.JsonWrapper.DeserializeObject()")]
        public static object DeserializeObject(string json)
        {
            // Unlike the generic overloads, this untyped one passes no strategy to JsonWrapper at
            // all.
            return JsonWrapper.DeserializeObject(json);
        }
    }
}
