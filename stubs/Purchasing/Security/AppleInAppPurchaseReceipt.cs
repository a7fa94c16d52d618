// Stand-in for Unity IAP's AppleInAppPurchaseReceipt: one in-app purchase of a verified App Store receipt.
namespace UnityEngine.Purchasing.Security
{
    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }

        public string transactionID { get; private set; }

        public AppleInAppPurchaseReceipt(string productID, string transactionID)
        {
            this.productID = productID;
            this.transactionID = transactionID;
        }
    }
}
