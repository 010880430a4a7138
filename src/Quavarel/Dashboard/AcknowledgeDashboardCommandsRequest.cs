using System.Collections.Generic;

namespace Quavarel.Dashboard
{
    /// <summary>
    /// Payload of the "AcknowledgeDashboardCommands" cloud function: the commands the game has carried out.
    /// </summary>
    public class AcknowledgeDashboardCommandsRequest
    {
        public List<string> commands;
    }
}
