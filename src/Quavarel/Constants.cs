using Quavarel.Managers;

namespace Quavarel
{
    /// <summary>
    /// Facts about the running build.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The version of the game, as saves and downloads are marked.
        /// </summary>
        public static Version gameVersion
        {
            get { return BuildConstants.buildVersion; }
        }

        /// <summary>
        /// The platform the build runs on, as downloaded asset paths name it.
        /// </summary>
#if UNITY_IOS
        public const string devicePlatform = "iOS";
#elif UNITY_ANDROID
        public const string devicePlatform = "Android";
#else
        public const string devicePlatform = "Standalone";
#endif
    }
}
