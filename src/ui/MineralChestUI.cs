/*
 * Sells a mineral chest for a set amount of a consumable item, using two presses of one button. On
 * the first press the code checks the wallet: if it is short and a shortfall overlay is set, it
 * pushes that overlay; if not, the button switches to its confirm look. On the second press the
 * button look is reset, each tier is split into three mineral amounts, and those amounts are built
 * into a transaction. If the transaction manager allows it, the transaction is applied and a
 * reward screen is pushed. OnShow and OnHide attach and detach the button handler, and both clear
 * confirm mode. confirmMode is the only state kept between presses.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class MineralChestUI : ConfirmableShopSubUI
    {
        public TutorialAwareButton Button;
        public LocalizableText Description;
        public Sprite DefaultButtonSprite;
        public Sprite ConfirmButtonSprite;
        public Vector2 ConfirmScale;
        public GameObject ConfirmText;

        [Header("Tracking")]
        public string TrackingId;

        [Header("Cost")]
        public Image CostImage;
        public Text CostLabel;
        public WalletManager.ConsumableItemType CostItem;
        public int CostAmount;
        /// <summary>
        /// Overlay pushed when the wallet holds fewer than CostAmount of CostItem; if it is null, a
        /// short balance goes straight to confirm mode and CanApply decides the purchase.
        /// </summary>
        public IScreen NotEnoughKeys;
        /// <summary>
        /// Picks where the shortfall overlay's shop choice leads: the premium shop or the elite
        /// boss menu.
        /// </summary>
        public NotEnoughKeyDestination Destination;
        public enum NotEnoughKeyDestination
        {
            PremiumShop,EventScreen
        }

        [Header("Rewards")]
        public int Tier1;
        public int Tier2;
        public int Tier3;

        [Header("Reward-UI")]
        public IScreen RewardScreen;
        public Prefetchable Box;

        /// <summary>
        /// Captured in Awake so OnConfirmDiscard can put the button back under its first parent;
        /// Awake must run before any OnShow or OnHide.
        /// </summary>
        private Transform originalButtonParent;
        /// <summary>
        /// False means the next press checks the balance and may enter confirm mode; true means the
        /// next press buys the chest.
        /// </summary>
        private bool confirmMode;

        private void Awake()
        {
            originalButtonParent = Button.transform.parent;
        }

        public override void OnShow()
        {
            ItemConfig costConfig = ItemManager.Instance.GetConfigByType(CostItem);
            if (costConfig != null)
            {
                if(CostImage != null)
                    CostImage.sprite = costConfig.Image;
            }

            if (CostLabel != null)
            {
                CostLabel.text = CostAmount.ToString();
            }

            if (Description != null)
            {
                Description.SetText(Tier1 + Tier2 + Tier3);
            }

            Button.Clicked += onButton;

            OnConfirmDiscard();
        }

        public override void OnHide()
        {
            Button.Clicked -= onButton;

            OnConfirmDiscard();
        }

        /// <summary>
        /// Splits _amount into three parts from a seeded sequence, saving and restoring
        /// UnityEngine.Random's global state so other random calls are unaffected. Radogen gets a
        /// weight in 0.2–0.5, and Berium gets a weight within ±20% of half the rest. Gradon takes
        /// the remainder, so the three always add up to _amount. Example: amount 100, Radogen
        /// weight 0.3 → common 0.35; a Berium weight of 0.35 gives radogen 30 and berium 35, so
        /// gradon is 100−30−35 = 35.
        /// </summary>
        private void calculateDropVariance(int _seed, int _amount, out int _radogen, out int _gradon, out int _berium)
        {
            // init
            UnityEngine.Random.State state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(_seed);

            // get weighting values between dimentions
            float _weightRadogen = UnityEngine.Random.Range(0.2f, 0.5f);
            float _weightCommon = (1f - _weightRadogen) * 0.5f;
            float _weightGradon = UnityEngine.Random.Range(_weightCommon * 0.8f, _weightCommon * 1.2f);

            // calculate values
            _radogen = Mathf.RoundToInt(_amount * _weightRadogen);
            // Berium is sized from the weight named _weightGradon, and Gradon takes whatever is
            // left over.
            _berium = Mathf.RoundToInt(_amount * _weightGradon);
            _gradon = _amount - _radogen - _berium;

            // cleanup
            UnityEngine.Random.state = state;
        }

        private void onButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (!confirmMode)
            {
                // The balance check runs only on the first press; the second press relies on
                // TransactionDBManager.CanApply instead.
                if(WalletManager.Instance.GetItemCount(CostItem) < CostAmount && NotEnoughKeys != null)
                {
                    IScreen parentScreen = gameObject.GetComponentInParent<IScreen>();
                    if(parentScreen != null)
                    {
                        NotEnoughKeysOverlay.Config notEnoughCrystalsOverlayConfig = new NotEnoughKeysOverlay.Config();
                        // Passes the shortfall, not the full cost: holding 3 with a cost of 5
                        // shows 2.
                        notEnoughCrystalsOverlayConfig.Count = CostAmount - WalletManager.Instance.GetItemCount(CostItem);
                        notEnoughCrystalsOverlayConfig.ClosedCallback = delegate(bool _shop)
                        {
                            // The overlay is popped before any navigation, so the shop or event
                            // screen opens on top of the screen underneath it.
                            parentScreen.ScreenController.PopOverlay();

                            if(_shop)
                            {
                                if (Destination == NotEnoughKeyDestination.PremiumShop)
                                {
                                    // open shop
                                    ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Premium, "Not_Enough_MineralShop");
                                }
                                else if (Destination == NotEnoughKeyDestination.EventScreen)
                                {
                                    if (MainMenu.Instance != null)
                                    {
                                        MainMenu.Instance.ShowEliteBossMenu();
                                    }
                                }
                            }
                        };
                        parentScreen.ScreenController.PushOverlay(NotEnoughKeys, notEnoughCrystalsOverlayConfig);
                    }
                }
                else
                {
                    // Enter confirm mode: swap in the confirm sprite, scale the button, and stop
                    // scrolling so the button stays in place until the second press or a discard.
                    Button.Button.image.sprite = ConfirmButtonSprite;
                    Button.transform.localScale = new Vector3(ConfirmScale.x, ConfirmScale.y, 1.0f);
                    notifyStopScrolling(true, Button.gameObject);
                    ConfirmText.SetActive(true);

                    confirmMode = true;
                }
            }
            else
            {
                // Second press: scrolling resumes and the button look resets before the purchase
                // runs, so the UI is restored even when CanApply refuses.
                notifyStopScrolling(false, Button.gameObject);

                OnConfirmDiscard();

                // create reward
                Dictionary<WalletManager.ConsumableItemType, int> _rewardList = new Dictionary<WalletManager.ConsumableItemType, int>();

                // 1st tier
                int radogen;
                int gradon;
                int berium;
                // Each tier writes its own three item types, so Add never meets a duplicate key;
                // if all tiers are zero, the reward list and the transaction rewards are empty.
                if (Tier1 > 0)
                {
                    // A fresh seed from the shared generator gives each tier its own split; the
                    // int overload of Range never returns 99999999.
                    calculateDropVariance(UnityEngine.Random.Range(0, 99999999), Tier1, out radogen, out gradon, out berium);
                    _rewardList.Add(WalletManager.ConsumableItemType.Radogen_Dust, radogen);
                    _rewardList.Add(WalletManager.ConsumableItemType.Gradon_Dust, gradon);
                    _rewardList.Add(WalletManager.ConsumableItemType.Berium_Dust, berium);
                }

                // 2nd tier
                if (Tier2 > 0)
                {
                    calculateDropVariance(UnityEngine.Random.Range(0, 99999999), Tier2, out radogen, out gradon, out berium);
                    _rewardList.Add(WalletManager.ConsumableItemType.Radogen_Shard, radogen);
                    _rewardList.Add(WalletManager.ConsumableItemType.Gradon_Shard, gradon);
                    _rewardList.Add(WalletManager.ConsumableItemType.Berium_Shard, berium);
                }

                // 3rd tier
                if (Tier3 > 0)
                {
                    calculateDropVariance(UnityEngine.Random.Range(0, 99999999), Tier3, out radogen, out gradon, out berium);
                    _rewardList.Add(WalletManager.ConsumableItemType.Radogen_Core, radogen);
                    _rewardList.Add(WalletManager.ConsumableItemType.Gradon_Core, gradon);
                    _rewardList.Add(WalletManager.ConsumableItemType.Berium_Core, berium);
                }

                // perform transaction
                BuyMineralChestTransaction_v2 transaction = new BuyMineralChestTransaction_v2(TrackingId);
                transaction.SetItemCost(CostItem, CostAmount);
                foreach (var pair in _rewardList)
                {
                    transaction.AddReward(pair.Key, pair.Value);
                }

                // When CanApply refuses, nothing is charged and no reward screen appears; the
                // button is already back in its default state.
                if (TransactionDBManager.Instance.CanApply(transaction))
                {
                    TransactionDBManager.Instance.ApplyTransaction(transaction);

                    // show chest
                    if(RewardScreen != null && Box != null)
                    {
                        ChestRewardScreen.Config rewardConfig = new ChestRewardScreen.Config();
                        // The same dictionary that fed the transaction is passed to the reward
                        // screen, so the amounts shown match the amounts granted.
                        rewardConfig.Rewards = _rewardList;
                        rewardConfig.Box = Box;

                        IScreen parentScreen = gameObject.GetComponentInParent<IScreen>();
                        if(parentScreen != null)
                        {
                            rewardConfig.ClosedCallback = delegate
                            {
                                parentScreen.ScreenController.PopScreen();
                            };

                            parentScreen.ScreenController.PushScreen(RewardScreen, rewardConfig);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the button to its first parent (keeping world position), normal scale and
        /// default sprite, hides the confirm text, and makes the next press start over at the
        /// balance check.
        /// </summary>
        public override void OnConfirmDiscard()
        {
            Button.transform.SetParent(originalButtonParent, true);
            Button.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            Button.Button.image.sprite = DefaultButtonSprite;

            ConfirmText.SetActive(false);

            confirmMode = false;
        }
    }
}
