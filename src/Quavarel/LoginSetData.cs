using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A row of StaticData/LoginSets: a run of daily login rewards (one a day, in order), its texts and art,
    /// and the window in which it runs (none: always).
    /// </summary>
    [Serializable]
    public class LoginSetData
    {
        public string id;
        public string titleID;
        public string descID;
        public string backgroundID;
        public string windowID;
        public List<string> rewardIDs = new List<string>();
    }
}
