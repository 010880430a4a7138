namespace Quavarel.Analytics
{
    /// <summary>
    /// The outcome of a call to an <see cref="IAnalyticDestination"/>.
    /// </summary>
    public enum AnalyticResult
    {
        Successful,
        NotSupported,
        NotInitialized,
        NoConnection,
        Unknown,
    }
}
