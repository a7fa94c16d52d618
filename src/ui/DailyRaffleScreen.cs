/*
 * Pooled screen whose handlers are tied to its pool life: Reset subscribes the back key and the
 * take button, and onObjectReleased removes both. Show fills in the day number and reward text,
 * and enables the take button only while DailyRaffleManager reports a reward as available. A click
 * builds a RewardWithTransaction whose transaction is a deferred action, then hands it to a
 * PremiumRewardScreen config through ShopHelper. The effect's completion is onBackButton, so the
 * screen ends through the same once-only callback as the back key.
 */
using System;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// Daily raffle screen, pushed by LevelNotifications and GameMenuFriends. The back key ends it
    /// through the config's EndedCallback, once. It shows the reward of the day (the Nth reward of
    /// the raffle for the Nth reward taken this month); the take button shows it flying in, the
    /// DailyRewardTransaction is applied by the effect, and the screen ends.
    /// </summary>
    public class DailyRaffleScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action EndedCallback;
        }

        public DailyRaffleConfig Raffle;
        public Text Day;
        public Text Reward;
        public TutorialAwareButton TakeButton;

        private Config config;

        void OnDestroy()
        {
            // Removes the handlers also when the screen is destroyed while still subscribed.
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            // Pairs with Reset's +=; without this, a reused pooled screen would gain a second
            // handler per reuse and handle one click several times.
            TakeButton.Clicked -= onTakeButton;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            TakeButton.Clicked += onTakeButton;
        }

        /// <summary>
        /// Rewards taken this month, as DailyRewardTransaction counts them: none yet when the last
        /// one was taken in an earlier month.
        /// </summary>
        private int getDayIndex()
        {
            var stats = TransactionDBManager.Instance.Statistics.dailyRaffle;
            // Local date, e.g. on 14 March monthStart is 1 March: a CurrentMonth before that gives
            // index 0, while one on or after it gives RewardsTaken, so 3 taken shows day 4.
            DateTime monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            return DateTime.Compare(monthStart, stats.CurrentMonth) > 0 ? 0 : stats.RewardsTaken;
        }

        private DailyRaffleConfig.DailyRaffleReward getReward()
        {
            // Indexes the raffle's rewards directly, so an index past the end of Rewards throws.
            return Raffle.Rewards[getDayIndex()];
        }

        private void onTakeButton(TutorialAwareButton _tutorialAwareButton)
        {
            // Show sets the button's interactable state only once, so availability is checked
            // again when the button is clicked.
            if (!DailyRaffleManager.Instance.IsRewardAvailable)
            {
                return;
            }

            var reward = new DailyRaffleConfig.RewardWithTransaction();
            reward.Reward = getReward();
            // Only builds the action; nothing changes in the database until the effect invokes it.
            reward.Transaction = createTransaction(reward.Reward);
            // The day is tracked 1-based, the same number Show displays.
            tracking.TrackingUtility.TrackDailyReward(getDayIndex() + 1, reward.Reward.Type.ToString(), reward.Reward.Amount);

            PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
            rewardConfig.Intro = PremiumRewardScreen.IntroType.DailyRaffle;
            setReward(rewardConfig, reward);
            // onBackButton is the completion, so the screen ends once the effect finishes.
            ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, onBackButton);
        }

        /// <summary>
        /// Crystals are a currency reward, everything else a consumable item of the kind.
        /// </summary>
        private Action createTransaction(DailyRaffleConfig.DailyRaffleReward _reward)
        {
            // The closure captures the reward read at click time, so the transaction uses those
            // values even though it runs later.
            return () =>
            {
                DailyRewardTransaction transaction = new DailyRewardTransaction();
                if (_reward.Type == DailyRaffleConfig.DailyRaffleRewardType.Crystals)
                {
                    transaction.SetCrystalReward(_reward.Amount, true);
                }
                else
                {
                    // A kind without a mapping reaches the transaction as ConsumableItemType.None.
                    transaction.SetConsumableItem(getItemType(_reward.Type), _reward.Amount, true);
                }
                TransactionDBManager.Instance.ApplyTransaction(transaction);
            };
        }

        /// <summary>
        /// Crystals and Credits have no case and fall to None; createTransaction never passes
        /// Crystals here.
        /// </summary>
        private WalletManager.ConsumableItemType getItemType(DailyRaffleConfig.DailyRaffleRewardType _type)
        {
            switch (_type)
            {
                case DailyRaffleConfig.DailyRaffleRewardType.RepairKit: return WalletManager.ConsumableItemType.RepairKit;
                case DailyRaffleConfig.DailyRaffleRewardType.HyperDrive: return WalletManager.ConsumableItemType.HyperDrive_120sec;
                case DailyRaffleConfig.DailyRaffleRewardType.Scrap: return WalletManager.ConsumableItemType.Scrap;
                case DailyRaffleConfig.DailyRaffleRewardType.DoubleMGDamage: return WalletManager.ConsumableItemType.MG_Damage_x2_4h;
                case DailyRaffleConfig.DailyRaffleRewardType.DoubleCredits: return WalletManager.ConsumableItemType.Credits_x2_4h;
                case DailyRaffleConfig.DailyRaffleRewardType.BountyRush: return WalletManager.ConsumableItemType.BountyRush_x5;
                case DailyRaffleConfig.DailyRaffleRewardType.AdvancedToken: return WalletManager.ConsumableItemType.ShipToken_Advanced;
                case DailyRaffleConfig.DailyRaffleRewardType.EliteToken: return WalletManager.ConsumableItemType.ShipToken_Ultimate;
                case DailyRaffleConfig.DailyRaffleRewardType.TimeWarp: return WalletManager.ConsumableItemType.TimeWarp_4h;
                default: return WalletManager.ConsumableItemType.None;
            }
        }

        /// <summary>
        /// The effect of the reward's kind runs the transaction. DailyRewardTransaction has no
        /// credit reward, so a Credits entry gets no effect and is not taken.
        /// </summary>
        private void setReward(PremiumRewardScreen.Config _config, DailyRaffleConfig.RewardWithTransaction _reward)
        {
            double amount = _reward.Reward.Amount;
            switch (_reward.Reward.Type)
            {
                case DailyRaffleConfig.DailyRaffleRewardType.Crystals: _config.SetCrystals(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.RepairKit: _config.SetReapirKits(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.HyperDrive: _config.SetHyperDrive(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.Scrap: _config.SetScrap(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.DoubleMGDamage: _config.SetDoubleMGDamage(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.DoubleCredits: _config.SetDoubleCredits(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.BountyRush: _config.SetBountyRush(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.AdvancedToken: _config.SetAdvancedToken(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.EliteToken: _config.SetEliteToken(amount, _reward.Transaction); break;
                case DailyRaffleConfig.DailyRaffleRewardType.TimeWarp: _config.SetTimeWarp(amount, _reward.Transaction); break;
            }
        }

        /// <summary>
        /// The callback is cleared before it runs, so repeated back presses end the screen only
        /// once.
        /// </summary>
        private void onBackButton()
        {
            if (config != null && config.EndedCallback != null)
            {
                Action callback = config.EndedCallback;
                config.EndedCallback = null;
                callback();
            }
        }

        public override void Init(object _data)
        {
            // A non-Config argument leaves config null, and then neither the back key nor the
            // effect's completion ends the screen.
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            DailyRaffleConfig.DailyRaffleReward reward = getReward();
            // Same index that getReward uses, shown 1-based.
            Day.text = (getDayIndex() + 1).ToString();
            // Plain amount and enum name, e.g. "5 RepairKit".
            Reward.text = reward.Amount + " " + reward.Type;
            // Reflects availability only at the time Show runs.
            TakeButton.Button.interactable = DailyRaffleManager.Instance.IsRewardAvailable;
        }

        public override void FadeIn(Action _callback)
        {
            // No fade animation; completion is reported right away.
            _callback();
        }

        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            // Version 1 with no payload; the screen restores nothing, so Deserialize ignores its
            // data.
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
