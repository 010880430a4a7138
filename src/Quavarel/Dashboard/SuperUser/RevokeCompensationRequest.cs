namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Payload of the "RevokeCompensation" cloud function: takes a compensation back from a player.
    /// </summary>
    public class RevokeCompensationRequest
    {
        public string playFabID;
        public string guid;
        public string gameCode;
    }
}
