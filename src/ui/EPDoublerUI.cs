/*
 * Shows how many EP doublers the player owns for the configured event. When there are none, it
 * shows a buy group whose button opens the booster shop.
 */
using aldetor.config;
using UnityEngine;

namespace aldetor.ui
{
    public class EPDoublerUI : MenuSubUI
    {
        public EventConfig Config;
        public GameObject ActiveGroup;
        public LocalizableText CountLabel;
        public GameObject BuyGroup;
        public TutorialAwareButton ShopButton;

        public void SetConfig(EventConfig _config)
        {
            Config = _config;
        }

        public override void onShow()
        {
            // Config must be set through SetConfig or the inspector before this is shown.
            int count = WalletManager.Instance.GetItemCount(Config.EPDoubler);
            bool epDoublerActive = count > 0;
            ActiveGroup.SetActive(epDoublerActive);
            BuyGroup.SetActive(!epDoublerActive);
            if (epDoublerActive)
            {
                CountLabel.SetText(count);
            }
            else
            {
                // The shop handler is attached only when nothing is owned. onHide removes it
                // either way, and removing a handler that was never added does nothing.
                ShopButton.Clicked += onShopButton;
            }
        }

        public override void onHide()
        {
            ShopButton.Clicked -= onShopButton;
        }

        private void onShopButton(TutorialAwareButton _obj)
        {
            ShopHelper shopHelper = ShopHelper.Instance;
            if (shopHelper != null)
            {
                shopHelper.OpenShop(ShopHelper.ShopType.Booster, "EPDoubler");
            }
        }
    }
}
