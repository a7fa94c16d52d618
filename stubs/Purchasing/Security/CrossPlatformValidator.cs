// Stand-in for Unity IAP's CrossPlatformValidator: the local receipt check. A receipt is valid only if it is signed
// with the store's key; the stand-in has no store key (the game's GooglePlayTangle/AppleTangle hold empty key data),
// so no receipt verifies: Validate always throws IAPSecurityException.
namespace UnityEngine.Purchasing.Security
{
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("The receipt cannot be verified: there is no store key.");
        }
    }
}
