using System.Collections.Generic;

namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Answer of the "GetTitlePreferences" cloud function: the key the saves are encrypted with and the save groups a player's save is made of.
    /// </summary>
    public class TitlePreferences
    {
        public string symmetricalEncryptionKey;
        public string symmetricalEncryptionIV;
        public List<string> playerSaveGroups;
    }
}
