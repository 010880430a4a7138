// Stand-in for the PlayFab SDK's transport (PlayFab.Internal.PlayFabHttp): it only holds the session ticket the client sends; the requests are answered in process by PlayFabClientAPI.
namespace PlayFab.Internal
{
    public static class PlayFabHttp
    {
        internal static string AuthKey { get; private set; }

        public static void SetAuthKey(string authKey)
        {
            AuthKey = authKey;
        }
    }
}
