namespace Quavarel
{
    /// <summary>
    /// A release of the game (a row of StaticData/Versions): the localization key of its change list.
    /// </summary>
    public class VersionData
    {
        /// <summary>
        /// A localization key, not display text; look it up before showing it.
        /// </summary>
        public string changeListID;
    }
}
