namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Answer of the "PromoteUserRole" cloud function.
    /// </summary>
    public class PromoteUserResult
    {
        public bool successful;
    }
}
