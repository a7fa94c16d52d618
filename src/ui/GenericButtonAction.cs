/*
 * Binds a pooled button to one configured action: opening a social page, one of three shops tagged
 * with Context, or a platform-specific link. Reset attaches the click listener and pool release
 * removes all listeners, so handlers do not pile up across reuses.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class GenericButtonAction : MonoBehaviour, IPoolingAware
    {
        public enum ActionType
        {
            OpenFacebook,
            OpenBoostershop,
            OpenPremiumShop,
            OpenDarkMatterShop,
            PlatformLink,
        }

        public Button Button;
        public string Context;
        /// <summary>
        /// Selects the branch taken in onButtonClicked; a value outside the listed ones does
        /// nothing.
        /// </summary>
        public ActionType Action;
        public string iosURL;
        public string androidURL;

        public void onObjectReleased(GameObject _releasedObject)
        {
            Button.onClick.RemoveAllListeners();
        }

        public void Reset()
        {
            Button.onClick.AddListener(onButtonClicked);
        }

        private void onButtonClicked()
        {
            if (Action == ActionType.OpenFacebook)
            {
                FacebookHelper.OpenFacebookPage();
            }
            else if (Action == ActionType.OpenBoostershop)
            {
                ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, Context);
            }
            else if (Action == ActionType.OpenPremiumShop)
            {
                ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Premium, Context);
            }
            else if (Action == ActionType.OpenDarkMatterShop)
            {
                ShopHelper.Instance.OpenShop(ShopHelper.ShopType.DarkMatter, Context);
            }
            else if (Action == ActionType.PlatformLink)
            {
                // Only iPhone builds use iosURL; every other platform, the editor included, opens
                // androidURL.
                Application.OpenURL (Application.platform == RuntimePlatform.IPhonePlayer ? iosURL : androidURL);
            }
        }
    }
}
