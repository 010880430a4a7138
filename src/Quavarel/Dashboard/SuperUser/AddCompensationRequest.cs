namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Payload of the "AddCompensation" cloud function: grants a compensation to a player.
    /// </summary>
    public class AddCompensationRequest
    {
        public string gameCode;
        public string playFabID;
        public KoCompensation compensation;
    }
}
