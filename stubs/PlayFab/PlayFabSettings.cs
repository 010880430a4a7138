// Stand-in for the PlayFab SDK's settings: the title and the CloudScript address (the stand-in's server is in process, so the address only marks that it was fetched).
namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;

        public static string LogicServerURL;
    }
}
