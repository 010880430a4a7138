using System.Collections.Generic;

namespace Quavarel.Dashboard
{
    /// <summary>
    /// Answer of the "GetLoginReport" cloud function: the commands the dashboard left for this player (e.g. "Command:ClearSave").
    /// </summary>
    public class DashboardLoginReport
    {
        public List<string> dashboardCommands = new List<string>();
    }
}
