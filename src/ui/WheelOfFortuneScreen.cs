/*
 * Screen for the wheel identified by Id. Each frame it decides whether a spin is free or must be
 * paid with a consumable amount, showing a countdown to the next free spin when it is not free. A
 * spin draws the reward through WheelUI and applies a WheelOfFortuneTransaction at once, recording
 * a free or paid draw plus a currency or item reward. It then waits for SpinEnded to show the
 * reward effect and reset the wheel. Reset wires the handlers and pool release or destruction
 * removes them; closing only invokes the config callback once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using aldetor.data;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
    public class WheelOfFortuneScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action ClosedCallback;
        }

        private Config config;

        public string Id;
        public Button ClickCatcher;
        public LocalizableText Timer;
        public TutorialAwareButton SpinButton;
        public GameObject SpinButtonFreeText;
        public GameObject SpinButtonItemText;
        public WheelUI Wheel;
        public WalletManager.ConsumableItemType CostItemType;
        [Header("Cost ver. < 1.4.6")]
        public int CostItemAmount;
        [Header("Cost ver. >= 1.4.6")]
        public int CostItemAmount_v2;
        public Text CostLabel;
        public TutorialAwareButton FriendsButton;

        GenericRewardEntry reward;

        /// <summary>
        /// Returns CostItemAmount_v2 for the eco_v2_test group or an install version at or above
        /// 1.4.6. A null group or an unparsable version fails its test, falling back to
        /// CostItemAmount.
        /// </summary>
        int getCostAmount()
        {
            bool useVersionFromAB = GameContext.Instance.ABGroup != null && GameContext.Instance.ABGroup == "eco_v2_test";
            bool useVersionSequential = GameUtil.ParseVersion(GameContext.Instance.InstallVersion) != null && GameUtil.ParseVersion(GameContext.Instance.InstallVersion).CompareTo(GameUtil.ParseVersion("1.4.6")) >= 0;
            if (useVersionFromAB || useVersionSequential)
            {
                return CostItemAmount_v2;
            }
            else
            {
                return CostItemAmount;
            }
        }

        void OnDestroy()
        {
            // Reuses the release path so destruction also removes the back-button hook and event
            // handlers.
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.RemoveAllListeners();
            SpinButton.Clicked -= onSpinButton;
            Wheel.SpinEnded -= onSpinEnded;
            FriendsButton.Clicked -= onFriendsButton;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
            SpinButton.Clicked += onSpinButton;
            FriendsButton.Clicked += onFriendsButton;
            // The cost label is set once per Reset, while button state is refreshed every frame by
            // updateTimer.
            CostLabel.text = getCostAmount().ToString();
            updateTimer();
        }

        private void onFriendsButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (ServerFunctionalityContext.Instance != null)
            {
                ServerFunctionalityContext.Instance.OpenFriendsScreen();
            }
        }

        /// <summary>
        /// When a spin is free, the button is enabled whatever the inventory holds and the timer is
        /// hidden. Otherwise the countdown shows and the button is enabled only with at least the
        /// cost amount of CostItemType.
        /// </summary>
        void updateTimer()
        {
            bool _hasRequiredConsumable = TransactionDBManager.Instance.Inventory.Consumables.GetItemCount(CostItemType) >= getCostAmount();

            if (WheelOfFortuneManager.Instance.IsFreeSpinavailable(Id))
            {
                Timer.gameObject.SetActive(false);
                SpinButton.Button.interactable = true;
                SpinButtonFreeText.SetActive(true);
                SpinButtonItemText.SetActive(false);
            }
            else
            {
                SpinButtonFreeText.SetActive(false);
                SpinButtonItemText.SetActive(true);
                SpinButton.Button.interactable = false;
                Timer.gameObject.SetActive(true);
                TimeSpan _timeSpan = WheelOfFortuneManager.Instance.GetTimeTillNextFreeSpin(Id);
                Timer.SetText(GameUtil.TimeSpanToCountdownString(_timeSpan));

                if (_hasRequiredConsumable)
                {
                    SpinButton.Button.interactable = true;
                }
                else
                {
                    SpinButton.Button.interactable = false;
                }
            }
        }

        void onSpinButton(TutorialAwareButton _tutorialAwareButton)
        {
            // Ignored unless the wheel is Stopped, so taps during a spin or the scale-down and
            // scale-up reset cannot start another spin.
            if (Wheel.State == WheelUI.WheelUIState.Stopped)
            {
                // The reward is drawn and the transaction applied before the animation ends, so
                // the outcome is already applied even if the screen closes mid-spin.
                reward = Wheel.SpinWheel(UnityEngine.Random.value);
                WheelOfFortuneTransaction _transaction = new WheelOfFortuneTransaction(Id, System.DateTime.Now);

                DateTime _lastUsed = TransactionDBManager.Instance.Statistics.wheelOfFortune.Get(Id).lastUsed;
                System.DateTime nextAvailableFreeSlot = DateTimeUtil.GetDayDateTime(System.DateTime.Now);

                // The draw counts as free only when the day slot is later than the recorded last
                // use, the same test updateTimer uses for the button.
                if (DateTimeUtil.IsLater(nextAvailableFreeSlot, _lastUsed))
                {
                    // slot available. use free item.
                    _transaction.SetFreeDraw();
                }
                else
                {
                    // no free slot. use item draw
                    _transaction.SetItemDraw(CostItemType, getCostAmount());
                }

                // A reward of any other type is applied with no reward set on the transaction.
                if (reward.Type == GenericRewardType.Currency)
                {
                    _transaction.SetCurrencyReward(reward.Currency, reward.Amount);
                }
                else if (reward.Type == GenericRewardType.Items)
                {
                    _transaction.SetItemReward(reward.ItemType, (int)reward.Amount);
                }
                TransactionDBManager.Instance.ApplyTransaction(_transaction);

                // Subscribed per spin and removed again in onSpinEnded, so each spin leads to at
                // most one reward display.
                Wheel.SpinEnded += onSpinEnded;
            }
        }

        void onSpinEnded()
        {
            Wheel.SpinEnded -= onSpinEnded;

            PremiumRewardScreen.Config _config = ShopHelper.Instance.CreateRewardConfig();
            _config.Intro = PremiumRewardScreen.IntroType.GenericReward;
            if (reward.Type == GenericRewardType.Currency)
            {
                // Only crystal rewards are added to the presentation; other currencies leave the
                // config as CreateRewardConfig built it.
                if (reward.Currency == WalletManager.Currency.Crystals)
                {
                    _config.SetCrystals(reward.Amount,
                        delegate
                        {
                            WalletManager.Instance.NotifyCrystalsIncreased(reward.Amount);
                            WalletManager.Instance.NotifyInventoryChanged();
                        });
                }
            }
            else if (reward.Type == GenericRewardType.Items)
            {
                _config.SetItem(reward.ItemType, reward.Amount,
                    delegate
                    {
                        WalletManager.Instance.NotifyInventoryChanged();
                    });
            }

            // Wheel.Reset is passed as the effect's callback; it scales the wheel down and up, and
            // spins are refused until the wheel is Stopped again.
            ShopHelper.Instance.ShowPremiumPurchasedFX(_config, delegate
           {
               Wheel.Reset();
           });
        }

        void onClickCatcher()
        {
            // Only reports the close through the config callback, cleared first so it fires once;
            // the screen does not remove itself here.
            if (config != null && config.ClosedCallback != null)
            {
                Action _callback = config.ClosedCallback;
                config.ClosedCallback = null;
                _callback();
            }
        }

        void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        /// <summary>
        /// Listeners are attached in Reset, so showing needs no extra setup.
        /// </summary>
        public override void Show(bool _firstTime)
        {

        }

        void Update()
        {
            updateTimer();
        }

        public override void FadeIn(System.Action _callback)
        {
            _callback();
        }

        public override void FadeOut(System.Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
