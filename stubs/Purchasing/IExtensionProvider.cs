// Stand-in for Unity IAP's IExtensionProvider: handed to IStoreListener.OnInitialized with the controller.
// The game keeps it but asks it for nothing.
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
    }
}
