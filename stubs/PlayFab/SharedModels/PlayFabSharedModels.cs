// Stand-in for the PlayFab SDK's shared models: the base classes of every client request and result.
namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon
    {
    }

    public class PlayFabResultCommon
    {
        public PlayFabRequestCommon Request;
    }
}
