namespace Quavarel.Social
{
    /// <summary>
    /// The player's session with the Sollenex platform, which PlayFab accepts as a login; empty until the player
    /// has signed in to Sollenex.
    /// </summary>
    public static class KoSollenexMobileManager
    {
        public static string userId;
        public static string gameAuthToken;
    }
}
