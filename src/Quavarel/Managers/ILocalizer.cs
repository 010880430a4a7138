using System.Collections.Generic;

namespace Quavarel.Managers
{
    /// <summary>
    /// Turns localization keys into the player's language.
    /// </summary>
    public interface ILocalizer
    {
        bool HasKey(string key);

        string Translate(string key, Dictionary<string, string> replacements = null, Dictionary<string, double> numbers = null, HashSet<string> macros = null);
    }
}
