/*
 * Shows one bundle you can buy, with a two-step buy button and a countdown. The first click puts
 * the button into a confirm look and raises StopScrolling, so the parent tab can freeze scrolling
 * and catch clicks outside the button. The second click restores the button and applies a
 * BuyShopBundleTransaction. When that succeeds, it fills a reward config from the bundle's item
 * categories and plays the purchase effect. OnReset and OnObjectReleased pair up the click
 * subscription, and both end by leaving confirm mode; Update redraws the remaining time every
 * frame for timed bundles.
 */
using System;
using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class BoosterShopItemBundleUI : BoosterShopSubUI {
        public ShopBundleConfig ShopItem;
        public TutorialAwareButton Button;
        public Sprite DefaultButtonSprite;
        public Sprite ConfirmButtonSprite;
        public Vector2 ConfirmScale;
        public GameObject ConfirmText;

        public Text Cost;
        public Image CurrencyImage;
        public LocalizableText Timer;

        /// <summary>
        /// Parent the button has at start, captured in Awake. Confirm mode lets a listener move the
        /// button under another transform (the tab's click catcher), and OnConfirmDiscard must put
        /// it back here.
        /// </summary>
        private Transform originalButtonParent;
        /// <summary>
        /// Stops onButton being subscribed twice when OnReset runs again before OnObjectReleased.
        /// </summary>
        private bool eventsRegistered;
        /// <summary>
        /// False means the next click enters confirm mode; true means the next click buys.
        /// </summary>
        private bool confirmMode;

        /// <summary>
        /// When false, nothing is raised after the purchase effect ends, so the screen stays open.
        /// </summary>
        public bool CloseAfterPurchase = true;

	    void Awake() {
            originalButtonParent = this.Button.transform.parent;
	    }

	    public override void OnReset() {
            this.Cost.text = this.ShopItem.Amount.ToString();
            if(!this.eventsRegistered) {
                this.Button.Clicked += this.onButton;
                this.eventsRegistered = true;
            }
            // Any confirm state left from the previous showing is dropped, so the button starts in
            // its default look.
            this.OnConfirmDiscard();
        }
        public override void OnObjectReleased() {
            this.Button.Clicked -= this.onButton;
            this.eventsRegistered = false;
            this.OnConfirmDiscard();
        }
        public override void OnConfirmDiscard()
        {
            // Undoes the reparenting done on the first click. Scale and sprite are reset too, so
            // calling this outside confirm mode just reapplies the default look.
            this.Button.transform.SetParent(this.originalButtonParent);
            this.Button.transform.localScale = new Vector3(1f, 1f, 1f);
            this.Button.Button.image.sprite = this.DefaultButtonSprite;
            this.ConfirmText.SetActive(false);
            this.confirmMode = false;
        }

        private void onButton(TutorialAwareButton _tutorialAwareButton) {
            if(!this.confirmMode) {
                this.Button.Button.image.sprite = this.ConfirmButtonSprite;
                // Z stays 1, so only the on-screen size changes; for example, ConfirmScale (1.2,
                // 1.2) enlarges the button by 20% on both axes.
                this.Button.transform.localScale = new Vector3(this.ConfirmScale.x, this.ConfirmScale.y, 1);
                // BoosterShopTabUI reacts by moving the button under its click catcher and
                // disabling scrolling, so a click anywhere else discards the confirmation.
                this.notifyStopScrolling(true, this.Button.gameObject);
                this.ConfirmText.SetActive(true);
                this.confirmMode = true;
            }
            else {
                // Scrolling is released and the button restored before the purchase, so the UI
                // returns to normal whether or not the transaction can be applied.
                this.notifyStopScrolling(false, this.Button.gameObject);
                this.OnConfirmDiscard();
                var trans = new BuyShopBundleTransaction(this.ShopItem, false);
                // CanApply is checked first; when it fails, ApplyTransaction is not called and the
                // shortfall dialog is shown instead.
                if(TransactionDBManager.Instance.CanApply(trans)) {
                    TransactionDBManager.Instance.ApplyTransaction(trans);
                    // The purchase is recorded under the bundle's tracking id only after the
                    // transaction has been applied.
                    aldetor.statistics.ShopStatistics.Instance.AddPurchase(this.ShopItem.TrackingId);

                    var rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                    rewardConfig.Intro = PremiumRewardScreen.IntroType.Purchase;
                    int amount;
                    // GetItems returns the bundle entries of one category and writes their amount
                    // to the out variable. Each category with at least one entry sets its matching
                    // reward on the config, and every reward is given the same inventory and
                    // crystal notifications.
                    var list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.Credits_x2, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetDoubleCredits(amount, action);
                    }
                    
                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.MG_Damage_x2, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetDoubleMGDamage(amount, action);
                    }

                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.HyperDrive, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetHyperDrive(amount, action);
                    }

                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.RepairKit, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetReapirKits(amount, action);
                    }

                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.BountyRush, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetBountyRush(amount, action);
                    }

                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.TimeWarp, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetTimeWarp(amount, action);
                    }

                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.Scrap, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetScrap(amount, action);
                    }

                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.ShipToken_Advanced, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetAdvancedToken(amount, action);
                    }

                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.ShipToken_Ultimate, out amount);
                    if(list.Count > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        rewardConfig.SetEliteToken(amount, action);
                    }

                    // Unlike the categories above, this branch is keyed on the out amount and
                    // passes every returned entry to SetItem by key and value, not a single total.
                    list = this.ShopItem.GetItems(ShopBundleConfig.ShopItemCategories.Regular_EP_Doubler, out amount);
                    if(amount > 0) {
                        Action action = () => {
                            WalletManager.Instance.NotifyInventoryChanged();
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        };
                        foreach(var item in list) {
                            rewardConfig.SetItem(item.Key, item.Value, action);
                        }
                    }
                    // Closing runs only after the purchase effect calls back. Closed travels
                    // through the tab UI up to the shop screen's closed callback.
                    ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, () => {
                        if(this.CloseAfterPurchase) {
                            this.notifyClosed();
                        }
                    });
                }
                else {
                    // Passes the missing crystals; for example, a cost of 50 with 30 in the wallet
                    // passes 20.
                    ShopHelper.Instance.ShowNotEnoughCrystalls(this.ShopItem.Amount - WalletManager.Instance.Crystals);
                }
            }
        }

        /// <summary>
        /// Drops the fraction, so 2.75 days gives "2".
        /// </summary>
        private string formatSimple(double _val) {
            return Math.Floor(_val).ToString();
        }

        /// <summary>
        /// Pads single digits to two characters: 7 gives "07" and 12 gives "12".
        /// </summary>
        private string formatLeading(double _val) {
            var temp = Math.Floor(_val);
            if(temp < 10) {
                return "0" + temp.ToString();
            }
            else {
                return temp.ToString();
            }
        }
 
        void Update() {
            if(this.Timer != null) {
                if(this.ShopItem.IsTimed) {
                    this.Timer.gameObject.SetActive(true);
                    // TotalDays covers the whole span, while Hours, Minutes and Seconds are parts
                    // within the day. So 2 days 5 h 3 m 9 s becomes "2", "05", "03", "09".
                    var timeSpan = this.ShopItem.TimeLeft;
                    var days = formatSimple(timeSpan.TotalDays);
                    var hours = formatLeading(timeSpan.Hours);
                    var minutes = formatLeading(timeSpan.Minutes);
                    var seconds = formatLeading(timeSpan.Seconds);

                    this.Timer.SetText(days, hours, minutes, seconds);
                }
                else {
                    // Bundles without a time limit hide the countdown entirely.
                    this.Timer.gameObject.SetActive(false);
                }
            }
        }
    }
}
