// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): it accepts only receipts the stand-in store issued (which it does only when a test set UnityPurchasing.StandInPaymentsAccepted); any other receipt throws IAPSecurityException.
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }

        string transactionID { get; }

        DateTime purchaseDate { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    internal class StandInReceipt : IPurchaseReceipt
    {
        public StandInReceipt(string productID, string transactionID, DateTime purchaseDate)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.purchaseDate = purchaseDate;
        }

        public string productID { get; private set; }

        public string transactionID { get; private set; }

        public DateTime purchaseDate { get; private set; }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// All three arguments are ignored in this stub; Unity IAP's validator uses them to check
        /// Google Play signatures, Apple receipts and the app's bundle ID.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            string transactionID = null;
            try
            {
                transactionID = (string)JObject.Parse(unityIAPReceipt)["TransactionID"];
            }
            catch (Exception)
            {
            }

            IPurchaseReceipt receipt;
            if (transactionID == null || !StandInStoreController.IssuedReceipts.TryGetValue(transactionID, out receipt))
            {
                throw new IAPSecurityException("Invalid receipt");
            }
            return new[] { receipt };
        }
    }
}
