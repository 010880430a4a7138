namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Answer of the "RevokeCompensation" cloud function.
    /// </summary>
    public class RevokeCompensationResult
    {
        public bool successful;
    }
}
