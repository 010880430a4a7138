// Stand-in for the Facebook SDK for Unity's result interfaces (IResult, ILoginResult, IGraphResult, IAccessTokenRefreshResult) and the one result object the stand-in answers with.
namespace Facebook.Unity
{
    /// <summary>
    /// Fewer members than the SDK's IResult (no RawResult).
    /// </summary>
    public interface IResult
    {
        string Error { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    internal class StandInResult : ILoginResult, IGraphResult, IAccessTokenRefreshResult
    {
        public string Error { get; set; }

        public bool Cancelled { get; set; }

        public AccessToken AccessToken { get; set; }
    }
}
