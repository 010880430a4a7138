namespace Quavarel.Dashboard
{
    /// <summary>
    /// Answer of the "GetCompensations" cloud function.
    /// </summary>
    public class GetCompensationsResult
    {
        public KoCompensation[] data;
    }
}
