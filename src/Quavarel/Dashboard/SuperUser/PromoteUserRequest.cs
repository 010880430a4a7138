namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Payload of the "PromoteUserRole" cloud function: gives a player a dashboard role.
    /// </summary>
    public class PromoteUserRequest
    {
        public string userPlayFabID;
        public int desiredRole;
    }
}
