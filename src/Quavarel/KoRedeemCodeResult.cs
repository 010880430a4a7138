namespace Quavarel
{
    /// <summary>
    /// The outcome of redeeming a code.
    /// </summary>
    public enum KoRedeemCodeResult
    {
        Successful,
        RequiresInternet,
        Expired,
        AlreadyClaimed,
        CouldNotFind,
        Unknown,
    }
}
