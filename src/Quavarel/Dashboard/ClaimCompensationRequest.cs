namespace Quavarel.Dashboard
{
    /// <summary>
    /// Payload of the "ClaimCompensation" cloud function: marks a compensation as claimed.
    /// </summary>
    public class ClaimCompensationRequest
    {
        public uint guid;
        public string gameCode;
    }
}
