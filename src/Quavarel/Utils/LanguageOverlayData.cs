namespace Quavarel.Utils
{
    /// <summary>
    /// An overlay record of the string table: the text of a key in a language.
    /// </summary>
    public class LanguageOverlayData
    {
        public string key;
        public string value;
        public string language;
    }
}
