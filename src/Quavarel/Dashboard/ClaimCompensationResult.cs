namespace Quavarel.Dashboard
{
    /// <summary>
    /// Answer of the "ClaimCompensation" cloud function.
    /// </summary>
    public class ClaimCompensationResult
    {
        public bool successful;
    }
}
