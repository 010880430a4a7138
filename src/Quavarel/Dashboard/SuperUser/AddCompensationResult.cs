namespace Quavarel.Dashboard.SuperUser
{
    /// <summary>
    /// Answer of the "AddCompensation" cloud function.
    /// </summary>
    public class AddCompensationResult
    {
        public bool successful;
    }
}
