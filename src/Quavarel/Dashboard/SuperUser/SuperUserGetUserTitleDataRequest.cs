using System.Collections.Generic;

namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Payload of the "GetUserTitleData" cloud function: another player's user data (all keys if none are given).
    /// </summary>
    public class SuperUserGetUserTitleDataRequest
    {
        public string targetPlayFabID;
        public List<string> keys;
    }
}
