namespace Quavarel.Dashboard
{
    /// <summary>
    /// Payload of the "GetCompensations" cloud function: the compensations of a player (the caller if no ID is given).
    /// </summary>
    public class GetCompensationsRequest
    {
        public string gameCode;
        public string playFabID;
    }
}
