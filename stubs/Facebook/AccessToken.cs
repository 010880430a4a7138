// Stand-in for the Facebook SDK for Unity's AccessToken: there is never a current token, since the player is not signed in.
namespace Facebook.Unity
{
    public class AccessToken
    {
        /// <summary>
        /// Always null here; the SDK sets it once the player logs in.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }
}
