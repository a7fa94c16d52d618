// Stand-in for Unity IAP's GooglePlayReceipt: a verified Google Play receipt's product, transaction and package.
namespace UnityEngine.Purchasing.Security
{
    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }

        public string transactionID { get; private set; }

        public string packageName { get; private set; }

        public GooglePlayReceipt(string productID, string transactionID, string packageName)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
        }
    }
}
