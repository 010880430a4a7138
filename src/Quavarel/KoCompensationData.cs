using Quavarel.Dashboard;

namespace Quavarel
{
    /// <summary>
    /// A compensation defined in the data (a row of the compensations table): given once to every player, or to the
    /// player with <see cref="uuid"/>, while its time window is open.
    /// </summary>
    public class KoCompensationData : KoCompensation
    {
        public string id;
        public string uuid;
        public string windowID;
    }
}
