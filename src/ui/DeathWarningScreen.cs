using System;
using UnityEngine;
using aldetor.transaction;

namespace aldetor.ui
{
    /// <summary>
    /// Continue prompt after lethal damage in a boss fight. The player continues with a repair kit
    /// or by watching an ad, or gives up; the PlayerDiedScreen.Config that InGameTransitionManager
    /// builds reports true for continue and false for give up. The owner pops the screen.
    /// </summary>
    public class DeathWarningScreen : IScreen, IPoolingAware
    {
        public TutorialAwareButton RepairButton;
        public TutorialAwareButton WatchAdButton;
        public TutorialAwareButton GiveUpButton;

        /// <summary>
        /// Ad placement whose reward continues the fight.
        /// </summary>
        public string AdPlacementId;

        private PlayerDiedScreen.Config config;

        public void onObjectReleased(GameObject _releasedObject)
        {
            RepairButton.Clicked -= onRepairButton;
            WatchAdButton.Clicked -= onWatchAdButton;
            GiveUpButton.Clicked -= onGiveUpButton;
            IronSrcHelper.Instance.Rewarded -= onAdRewarded;
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// Every handler added here is removed in onObjectReleased, so a reused screen does not
        /// answer twice.
        /// </summary>
        public void Reset()
        {
            config = null;
            RepairButton.Clicked += onRepairButton;
            WatchAdButton.Clicked += onWatchAdButton;
            GiveUpButton.Clicked += onGiveUpButton;
            IronSrcHelper.Instance.Rewarded += onAdRewarded;
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        public override void Init(object _data)
        {
            config = _data as PlayerDiedScreen.Config;
        }

        public override void Show(bool _firstTime)
        {
            updateButtonState();
        }

        /// <summary>
        /// Polled every frame, because the kit count and the ad availability have no event here.
        /// </summary>
        private void Update()
        {
            updateButtonState();
        }

        private void updateButtonState()
        {
            RepairButton.Button.interactable = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.RepairKit) > 0;
            WatchAdButton.Button.interactable = IronSrcHelper.Instance.IsAdAvailable(AdPlacementId) && !IronSrcHelper.Instance.IsWatching;
        }

        /// <summary>
        /// Spends one repair kit; without a kit the transaction is refused and the prompt stays.
        /// </summary>
        private void onRepairButton(TutorialAwareButton _button)
        {
            UseRepairKitTransaction transaction = new UseRepairKitTransaction(true);
            if (TransactionDBManager.Instance.CanApply(transaction))
            {
                TransactionDBManager.Instance.ApplyTransaction(transaction);
                callEndedCallback(true);
            }
        }

        /// <summary>
        /// The completion callback is ignored; the reward arrives through the Rewarded event.
        /// </summary>
        private void onWatchAdButton(TutorialAwareButton _button)
        {
            IronSrcHelper.Instance.ShowAd(AdPlacementId, (bool _completed) =>
            {
            });
        }

        private void onAdRewarded(string _placement)
        {
            if (_placement == AdPlacementId)
            {
                callEndedCallback(true);
            }
        }

        private void onGiveUpButton(TutorialAwareButton _button)
        {
            callEndedCallback(false);
        }

        private void onBackButton()
        {
            callEndedCallback(false);
        }

        /// <summary>
        /// The callback is cleared before it runs, so the prompt answers at most once.
        /// </summary>
        private void callEndedCallback(bool _continue)
        {
            if (config != null && config.EndedCallback != null)
            {
                Action<bool> callback = config.EndedCallback;
                config.EndedCallback = null;
                callback(_continue);
            }
        }

        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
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
