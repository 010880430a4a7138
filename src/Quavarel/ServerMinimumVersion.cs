namespace Quavarel
{
    /// <summary>
    /// The oldest game version the server accepts (title data "MinimumVersion"): older clients are asked to update,
    /// and cannot go on if the update is <see cref="required"/>.
    /// </summary>
    public class ServerMinimumVersion
    {
        public string version;
        public bool required;

        /// <summary>A localization key, or the text itself, shown to the player.</summary>
        public string message;
    }
}
