using System;
using System.Collections.Generic;

namespace Quavarel.Social
{
    /// <summary>
    /// A score of the Facebook Graph API's /scores list: the score and the user it belongs to (id, name).
    /// </summary>
    [Serializable]
    public class FBScore
    {
        public int score;
        public Dictionary<string, string> user;
    }
}
