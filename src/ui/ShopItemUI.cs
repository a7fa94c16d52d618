/*
 * A shop entry row that shows an item's amount and price, enables its buy button only while the
 * wallet holds enough of the item's currency, and raises ItemBuyed with its config when clicked.
 * For idle-credit-hour items it also shows the credits those hours would yield at the current
 * sector, refreshed on sector and boost changes while shown. Show subscribes to those events and
 * Hide unsubscribes; OnDestroy unsubscribes again.
 */
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ShopItemUI : IShopItemUI
	{
		public ShopItemConfig		Config;
		public LocalizableText ItemAmount;
        public TutorialAwareButton BuyButton;
        public Image CurrencyIcon;
        public Text CurrencyAmount;
        public Text IdleCreditsAmount;
        public Highlight Highlight;

        public override event System.Action<ShopItemConfig> ItemBuyed;

        private CanvasGroup buttonCanvas;

        void Awake()
        {
            // The CanvasGroup may be absent, so updateButton checks it for null.
            buttonCanvas = BuyButton.GetComponent<CanvasGroup>();
        }

		void Start()
		{
            if (ItemAmount != null)
            {
                ItemAmount.SetText(this.Config.ItemAmount);
            }
            CurrencyAmount.text = this.Config.CurrencyAmount.ToString();
			updateButton();

            BuyButton.Clicked += onBuyButton;

            // IdleCreditsAmount is optional; when present it is shown only for IdleCreditHour
            // items.
            if (this.IdleCreditsAmount != null)
            {
                if (Config.ItemType == ShopItemConfig.ShopItemType.IdleCreditHour)
                {
                    this.IdleCreditsAmount.gameObject.SetActive(true);
                    updateCreditText();
                }
                else
                {
                    this.IdleCreditsAmount.gameObject.SetActive(false);
                }
            }
		}

        void OnDestroy()
        {
            GameProgressManager.Instance.SectorChanged -= onSectorChanged;
            BoostManager.Instance.BoostsUpdated -= onBoostsChanged;
        }

        public override void Show()
        {
            GameProgressManager.Instance.SectorChanged += onSectorChanged;
            // These subscriptions are matched by Hide, and by OnDestroy for a row destroyed while
            // shown.
            BoostManager.Instance.BoostsUpdated += onBoostsChanged;

            updateCreditText();
        }

        public override void Hide()
        {
            GameProgressManager.Instance.SectorChanged -= onSectorChanged;
            BoostManager.Instance.BoostsUpdated -= onBoostsChanged;
        }

        private void onBoostsChanged()
        {
            updateCreditText();
        }

        private void updateCreditText()
        {
            if (this.IdleCreditsAmount != null && Config.ItemType == ShopItemConfig.ShopItemType.IdleCreditHour)
            {
                // ItemAmount counts hours; multiplying by 3600 gives seconds, e.g. 2 hours becomes
                // 7200 passed with the current sector.
                double credits = OfflineProgressionHelper.GetTimedCredits(GameProgressManager.Instance.CurrentSector, Config.ItemAmount * 60 * 60);
                this.IdleCreditsAmount.text = aldetor.util.GameUtil.DoubleToFormatedString(credits);
            }
        }

        private void onSectorChanged()
        {
            updateCreditText();
        }

        private void onBuyButton(TutorialAwareButton _button)
        {
            // With no subscriber to ItemBuyed, a click does nothing, not even the highlight.
            if(ItemBuyed != null)
            {
                ItemBuyed(Config);
                if (this.Highlight != null)
                {
                    this.Highlight.SetHighlight(true);
                }
            }
        }

        private void updateButton()
        {
            // Example: a balance of 40 against a price of 50 leaves the button non-interactable;
            // once the balance reaches 50 it becomes clickable.
            if (WalletManager.Instance.GetCurrency(Config.Currency) >= Config.CurrencyAmount)
            {
                BuyButton.Button.interactable = true;
                if (buttonCanvas != null)
                {
                    buttonCanvas.alpha = 1;
                }
            }
            else
            {
                BuyButton.Button.interactable = false;
                if (buttonCanvas != null)
                {
                    buttonCanvas.alpha = 1;
                }
            }
        }

        void Update()
        {
            // Polled every frame, so the button follows wallet changes without needing an event.
            updateButton();
        }
	}
}
