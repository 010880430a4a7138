namespace Quavarel.Managers
{
    /// <summary>
    /// The version this build was made as.
    /// </summary>
    public static class BuildConstants
    {
        public const string BUILD_VERSION_FULL = "2.15.0";

        public static readonly Version buildVersion = new Version(BUILD_VERSION_FULL);
    }
}
