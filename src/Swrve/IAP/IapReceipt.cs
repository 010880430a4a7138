namespace Swrve.IAP
{
    /// <summary>
    /// Interface acting as basic wrapper for the platform specific in app purchase receipt.
    /// </summary>
    public interface IapReceipt
    {
        /// <summary>
        /// Returns the platform specific receipt encoded in base 64.
        /// </summary>
        /// <returns>The platform specific Base64 encoded receipt.</returns>
        string GetBase64EncodedReceipt();
    }
}
