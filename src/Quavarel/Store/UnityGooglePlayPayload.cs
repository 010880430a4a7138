using System;

namespace Quavarel.Store
{
    /// <summary>
    /// The Google Play part of a <see cref="UnityReceipt"/>'s payload: the purchase data and its signature.
    /// </summary>
    [Serializable]
    public class UnityGooglePlayPayload
    {
        public string json;
        public string signature;
    }
}
