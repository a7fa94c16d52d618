// Stand-in for Unity IAP's StandardPurchasingModule: picks the store of the device. The stand-in player is an
// Android device, so the store is Google Play (the name the game's IDs use for it).
namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        private static StandardPurchasingModule instance;

        internal string StoreName
        {
            get { return "GooglePlay"; }
        }

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            if (instance == null)
            {
                instance = new StandardPurchasingModule();
            }
            return instance;
        }
    }
}
