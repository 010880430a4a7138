namespace Quavarel.UI
{
    /// <summary>
    /// Codes noted by the UI system when something goes wrong (e.g. while sorting entities), kept for error reports.
    /// </summary>
    public static class ErrorCodes
    {
        public static string[] codes = new string[3];
    }
}
