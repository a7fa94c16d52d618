// Stand-in for Unity IAP's IPurchaseReceipt: one product's receipt as CrossPlatformValidator.Validate returns it.
// The game reads only the store-specific receipt classes.
namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
    }
}
