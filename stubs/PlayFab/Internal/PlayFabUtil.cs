// Stand-in for the PlayFab SDK's PlayFabUtil: the serializer strategy that PlayFab.SimpleJson passes to JsonWrapper.
using PlayFab.Json;

namespace PlayFab.Internal
{
    public static class PlayFabUtil
    {
        public static readonly IJsonSerializerStrategy ApiSerializerStrategy = new NewtonsoftStrategy();

        private class NewtonsoftStrategy : IJsonSerializerStrategy
        {
        }
    }
}
