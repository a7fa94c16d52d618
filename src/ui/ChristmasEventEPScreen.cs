/*
 * Shows the player's event-point balance against the threshold of the next boss reward as a
 * partial circle fill, along with the reward's first amount, token and event-point icons, and
 * whether the EP doubler boost is owned. Init stores the EventScreenConfig, sets the doubler
 * visuals and subscribes the EP button, which opens the promo shop. Show fills in the rest through
 * updateUI. Reset and onObjectReleased register and unregister the back-button and click-catcher
 * handlers, and release also unsubscribes the EP button. Closing calls the config's closed
 * callback once, with false.
 */
using System;
using aldetor.config;
using aldetor.transaction.db;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using aldetor.util;

namespace aldetor.ui
{
    public class ChristmasEventEPScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;

        [Header("XPCirecle")]
        public Image XPCircle;
        /// <summary>
        /// The fill is mapped into the range from MinXPCircle to MaxXPCircle instead of 0 to 1, so
        /// the circle art can start and end partway round.
        /// </summary>
        public float MinXPCircle;
        public float MaxXPCircle;
        public LocalizableText XPText;
        public Image XPIcon;

        [Header("Reward")]
        public Image TokenImage;
        public LocalizableText RewardAmount;

        private EventScreenConfig config;

        // EP Doubler
        [Header("EP Doubler")]
        public GameObject EPDoublerActive;
        public GameObject EPDoublerInactive;
        public TutorialAwareButton EPButton;

        /// <summary>
        /// This reads config.EventConfig without a null check, so Init must have received an
        /// EventScreenConfig before Show.
        /// </summary>
        private void updateUI()
        {
            Image inactiveImage = EPDoublerInactive.GetComponent<Image>();
            if (inactiveImage != null)
            {
                // The doubler item supplies both sprites: its grey image for the not-owned state
                // and its small image for the owned state.
                inactiveImage.sprite = ItemManager.Instance.GetConfigByType(config.EventConfig.EPDoubler).GreyImage;
            }

            Image activeImage = EPDoublerActive.GetComponent<Image>();
            if (activeImage != null)
            {
                activeImage.sprite = ItemManager.Instance.GetConfigByType(config.EventConfig.EPDoubler).SmallImage;
            }

            ItemConfig tokenConfig = ItemManager.Instance.GetConfigByType(config.EventConfig.Token);
            if (tokenConfig && TokenImage)
            {
                TokenImage.sprite = tokenConfig.Image;
            }

            ItemConfig xpConfig = ItemManager.Instance.GetConfigByType(config.EventConfig.XPItem);
            if (xpConfig && XPIcon)
            {
                XPIcon.sprite = xpConfig.Image;
            }

            // Progress is the EP balance against the next reward's threshold; a paid reward spends
            // its EP, so the circle restarts at each reward tier.
            int bossReward = TransactionDBManager.Instance.Statistics.eventProgress.GetTakenBossRewardIdx(config.EventConfig.Id);
            EventReward reward = config.EventConfig.GetEventBossReward(bossReward);

            int balance = WalletManager.Instance.GetItemCount(config.EventConfig.XPItem);

            // With a threshold of 250 and a balance of 180, this shows 180 of 250.
            XPText.SetText(balance, reward.NeededTokens);
            // Only the first entry of the reward's list is shown as the reward amount.
            RewardAmount.SetText((reward.Rewards[0].Amount).DoubleToFormatedString(false));

            // A threshold of zero with no EP would divide zero by zero; the clamp below does not
            // cover a NaN result.
            float progress = (float)balance / reward.NeededTokens;

            progress = Mathf.Clamp01(progress);
            // With Min 0.1, Max 0.9 and progress 0.5, the fill is 0.1 + 0.5 × 0.8 = 0.5.
            XPCircle.fillAmount = MinXPCircle + progress * (MaxXPCircle - MinXPCircle);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.RemoveAllListeners();
            // This removes the subscription added in Init, so each Init needs a matching release
            // to avoid a duplicate handler.
            EPButton.Clicked -= onEPButton;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void onClickCatcher()
        {
            // The callback is cleared before it is invoked, so the back button and the click
            // catcher together cannot fire it twice.
            if (config != null && config.ClosedCallback != null)
            {
                System.Action<bool> callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback(false);
            }
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            config = _data as EventScreenConfig;

            // setup EP doubler UI:
            EPDoublerActive.SetActive(BoostManager.Instance.HasPremiumBoost(PermanentPremiumBoostType.ChristmasEPDoubler2017));
            // The two objects always have opposite visibility, driven by the same boost check.
            EPDoublerInactive.SetActive(!BoostManager.Instance.HasPremiumBoost(PermanentPremiumBoostType.ChristmasEPDoubler2017));

            EPButton.Clicked += onEPButton;
        }

        private void onEPButton(TutorialAwareButton _tutorialAwareButton)
        {
            // using "promo" category for this shop
            ShopHelper.Instance.OpenPromoShop(false, true, null);
        }

        public override void Show(bool _firstTime)
        {
            updateUI();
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
