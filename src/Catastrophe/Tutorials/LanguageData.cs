using System.Collections.Generic;

namespace Catastrophe.Tutorials
{
    /// <summary>
    /// A row of StaticData/Languages: a language and its string table.
    /// </summary>
    public class LanguageData
    {
        public string language;
        public Dictionary<string, string> lookup;
    }
}
