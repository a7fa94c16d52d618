// Stand-in for Unity IAP's ProductType: the kind of a product added to the store configuration.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
    }
}
