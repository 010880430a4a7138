using System;

namespace Quavarel.Store
{
    /// <summary>
    /// The receipt Unity IAP gives with a product (read with <c>JsonUtility</c>).
    /// </summary>
    [Serializable]
    public class UnityReceipt
    {
        public string Store;
        public string TransactionID;
        public string Payload;
    }
}
