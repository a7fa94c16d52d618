/*
 * Shows an event's boss map as a fixed list of entry widgets whose states come from the stored
 * event progress, scrolled to the current entry. Clicking an entry opens a boss info overlay or a
 * chest overlay built from the event map entry at that index. Their close callbacks lead on to an
 * energy refill offer, the friends screen or a refresh of the entries. A reset control, updated
 * every frame, asks for confirmation and then applies a progress reset transaction. Reset and
 * onObjectReleased attach and detach the input listeners, while Show rebuilds the entry
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using aldetor.balancing;
using aldetor.config;
using aldetor.statemachine;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;

namespace aldetor.ui
{
    public class BossMapV2Screen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;

        [Header("Reset")] 
        public TutorialAwareButton ResetButton;
        public LocalizableText ResetTimer;
        public Text ResetText;
        public IScreen ResetWarning;

        [Header("Energy Refill")] 
        public IScreen NotEnoughEnergy;
        /// <summary>
        /// RefillCrystals is the crystal price of one refill and is also the amount shown in the
        /// not-enough-energy overlay. RefillEnergy is the energy that refill grants.
        /// </summary>
        public int RefillCrystals;
        public int RefillEnergy;
        
        [Header("Friends")]
        public IScreen FriendsScreen;
        
        [Header("Chests")]
        public IScreen ChestInfoOverlay;
        
        [Header("Bosses")]
        public IScreen BossInfoOverlay;
        
        [Header("Content")]
        public ScrollRect ScrollRect;
        /// <summary>
        /// These heights turn the current entry's local y into a normalized scroll position, so
        /// they must match the real layout.
        /// </summary>
        public float ContentHeight;
        public float ViewportHeight;
        
        /// <summary>
        /// Entry i stands for event map entry i, and its index is also used to read its state back
        /// in onEntryClicked.
        /// </summary>
        public List<BossMapV2EntryUI> Entries = new List<BossMapV2EntryUI>();
   
        private EventScreenConfig config;
        
        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        /// <summary>
        /// Removes the back button, click catcher, reset button and entry handlers, so a reused
        /// instance starts without them.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
         
            ResetButton.Clicked -= onResetButton;
            
            cleanEntries();
        }


        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
            
            ResetButton.Clicked += onResetButton;
        }

        /// <summary>
        /// Reports false and clears the callback, so the screen is closed at most once per config.
        /// </summary>
        private void onClickCatcher()
        {
            if (config != null && config.ClosedCallback != null)
            {
                var callback = config.ClosedCallback;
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
            // The screen's EP button (an EventBossButtonUI of type EPScreen) opens this event's EP screen.
            EventBossButtonUI epButton = GetComponentInChildren<EventBossButtonUI>(true);
            if (config != null && epButton != null) epButton.SetConfig(config.EventConfig);
        }

        /// <summary>
        /// Cleaning first removes the handlers added by an earlier Show, so each entry ends up with
        /// exactly one.
        /// </summary>
        public override void Show(bool _firstTime)
        {
            cleanEntries();
            updateEntries();
        }
        
        /// <summary>
        /// Only detaches handlers; entry states stay as they are until the next updateEntries.
        /// </summary>
        private void cleanEntries()
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                Entries[i].Clicked -= onEntryClicked;
                Entries[i].onHide();
            }
        }
        
        /// <summary>
        /// Needs a non-null config, because progress is read for this event's Id.
        /// </summary>
        private void updateEntries()
        {
            var progress = TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(config.EventConfig.Id);

            bool hasCurrent = false;
            
            // A value of 1 is the top of ScrollRect's normalized range and is kept when no entry
            // matches the progress.
            float scrollPos = 1;
            
            for (int i = 0; i < Entries.Count; i++)
            {
                var entry = Entries[i];

                // Progress counts from 1. With progress 3, entries 0 and 1 are Completed, entry 2
                // is Current and entries from 3 on are Uncompleted. Progress 0 makes every entry
                // Uncompleted.
                if (i+1 < progress)
                {
                    entry.SetState(BossMapV2EntryUI.States.Completed);
                }
                else if (i+1 == progress)
                {
                    entry.SetState(BossMapV2EntryUI.States.Current);
                    hasCurrent = true;

                    // Treats the content as centred on zero. For example, ContentHeight 3000,
                    // ViewportHeight 1000 and y 500 give an offset of 500+1500-500 = 1500 and a
                    // position of 1500/2000 = 0.75.
                    var offset = entry.transform.localPosition.y + ContentHeight * 0.5f - ViewportHeight * 0.5f;

                    scrollPos = (offset) / (ContentHeight - ViewportHeight);
                }
                else
                {
                    entry.SetState(BossMapV2EntryUI.States.Uncompleted);
                }

                entry.SetIdx(i);
                entry.Clicked += onEntryClicked;
                entry.onShow();
            }

            // Clamping keeps entries near either end from pushing the position outside 0..1.
            scrollPos = Mathf.Clamp01(scrollPos);
            ScrollRect.verticalNormalizedPosition = scrollPos;
        }

        /// <summary>
        /// Either shows the reset text with an enabled button, or a countdown to the next allowed
        /// reset with the button disabled. Both checks use local time.
        /// </summary>
        private void updateResetUI()
        {
            var eventProgress = TransactionDBManager.Instance.Statistics.eventProgress;
            if (eventProgress.CanResetProgress(config.EventConfig.Id, DateTime.Now))
            {
                ResetTimer.gameObject.SetActive(false);
                ResetText.gameObject.SetActive(true);

                ResetButton.Button.interactable = true;
            }
            else
            {
                ResetTimer.gameObject.SetActive(true);
                ResetText.gameObject.SetActive(false);

                ResetButton.Button.interactable = false;
                
                var timeLeft = eventProgress.TimeToNextProgressReset(config.EventConfig.Id, DateTime.Now);
                ResetTimer.SetText(GameUtil.TimeSpanToCountdownString(timeLeft));
            }
        }
        
        /// <summary>
        /// The index selects both the event map entry and Entries[_idx]. Entry types other than
        /// Boss and RewardBox do nothing.
        /// </summary>
        private void onEntryClicked(int _idx)
        {
            if (config != null)
            {
                var eventMapCfg = config.EventConfig.EventMapConfig;
                if (eventMapCfg != null)
                {
                    var entry = eventMapCfg.GetEntry(_idx);
                
                    if (entry != null)
                    {
                        if (entry.Type == EventMapEntryTypes.Boss)
                        {
                            var screenConfig = new BossMapV2BossInfoOverlay.Config();
                        
                            float bossDmg = (float)TransactionDBManager.Instance.Statistics.eventProgress.GetBossDamage(config.EventConfig.Id);
                            float bossHealth = (float)SectorBalancing.Instance.GetBossHealth(entry.BossSector);
                        
                            // Gives the remaining fraction: health 1000 with 250 damage gives
                            // 0.75. Damage above health makes it negative, and it is clamped to 0
                            // below.
                            float healthRatio = (bossHealth - bossDmg) / bossHealth;
                        
                            // Loads the boss group synchronously so its image and stats can be
                            // read now. If the group or its BossGroupInfo is missing, the overlay
                            // shows no image or stats.
                            AssetCache.Instance.EnsureSync(entry.BossGroup);
                            var group = AssetCache.Instance.GetObject<aldetor.statemachine.CommandGroup>(entry.BossGroup);
                            if (group != null)
                            {
                                var bossInfo = group.gameObject.GetComponent<BossGroupInfo>();
                                if (bossInfo != null)
                                {
                                    screenConfig.BossImage = bossInfo.BossImage;
                                    screenConfig.Stats = bossInfo.GetStats();
                                }
                            }
                        
                            screenConfig.BossHealth = Mathf.Clamp01(healthRatio);
                            screenConfig.EP = entry.BossEP;
                            screenConfig.Name = entry.Name.LocalizedText;
                            
                            screenConfig.State = Entries[_idx].State;
                        
                            // False only closes the overlay. True checks the event energy in UTC,
                            // then either offers a refill or opens the friends screen.
                            screenConfig.ClosedCallback = (_success) =>
                            {
                                ScreenController.PopOverlay(null);

                                if (_success)
                                {
                                    var energyCount = TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(config.EventConfig.EnergyType, DateTime.UtcNow);
                                    // With less energy than the event requires, a refill is
                                    // offered instead of proceeding.
                                    if (energyCount < config.EventConfig.EnergyAmount)
                                    {
                                        var notEnoughEnergyConfig = new NotEnoughEnergyOverlay.Config();
                                        notEnoughEnergyConfig.Amount = RefillCrystals;
                                        
                                        notEnoughEnergyConfig.ClosedCallback = (_val) =>
                                        {
                                            ScreenController.PopOverlay(null);
                                    
                                            // The refill happens only when it is confirmed and the
                                            // wallet holds at least RefillCrystals; otherwise the
                                            // overlay just closes.
                                            if (_val && WalletManager.Instance.Crystals >= RefillCrystals)
                                            {
                                                var transaction = new RefillEnergyTransaction(RefillCrystals, config.EventConfig.EnergyType, RefillEnergy, DateTime.UtcNow);
                                                TransactionDBManager.Instance.ApplyTransaction(transaction);

                                                var rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                                                rewardConfig.Intro = PremiumRewardScreen.IntroType.Purchase;
                                        
                                                // The reward effect shows the granted energy for the
                                                // event's energy type, and the crystal decrease is
                                                // announced when the effect calls back.
                                                if (config.EventConfig.EnergyType == InventoryEnergy.EnergyTypes.EventEnergy)
                                                {
                                                    rewardConfig.SetEventEnergy(RefillEnergy, () =>
                                                    {
                                                        WalletManager.Instance.NotifyCrystalsDecreased();
                                                    });
                                                }
                                        
                                                if (config.EventConfig.EnergyType == InventoryEnergy.EnergyTypes.DailyEnergy)
                                                {
                                                    rewardConfig.SetDailyEnergy(RefillEnergy, () =>
                                                    {
                                                        WalletManager.Instance.NotifyCrystalsDecreased();
                                                    });
                                                }

                                                ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig);
                                            }
                                        };
                                 
                                        ScreenController.PushOverlay(NotEnoughEnergy, notEnoughEnergyConfig);
                                    }
                                    else
                                    {
                                        // With enough energy, the friend list screen for this
                                        // event opens and is popped again when it closes.
                                        var friendListConfig = new ChristmasEventBossFriendListScreen.Config();
                                        friendListConfig.EventConfig = this.config.EventConfig;
                                        friendListConfig.ClosedCallback = () =>
                                        {
                                            ScreenController.PopScreen(null);
                                        };
                                
                                        ScreenController.PushScreen(FriendsScreen, friendListConfig);
                                    }
                                }
                            };
                        
                            ScreenController.PushOverlay(BossInfoOverlay, screenConfig);
                        }
                        
                        if (entry.Type == EventMapEntryTypes.RewardBox)
                        {
                            var screenConfig = new BossMapV2ChestInfoOverlay.Config();
                            screenConfig.EventConfig = config.EventConfig;
                            // Progress read at click time is handed to the chest transaction.
                            screenConfig.EventProgress = TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(config.EventConfig.Id);
                            screenConfig.Idx = _idx;
                            screenConfig.State = Entries[_idx].State;
                            
                            // Whether or not the chest was taken, the entries are rebuilt so any
                            // change in progress shows.
                            screenConfig.ClosedCallback = (_taken) =>
                            {
                                ScreenController.PopOverlay(null);
                                
                                cleanEntries();
                                updateEntries();
                            };
                            
                            ScreenController.PushOverlay(ChestInfoOverlay, screenConfig);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With progress of 1 or less there is nothing to reset, so no dialog appears.
        /// </summary>
        private void onResetButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(config.EventConfig.Id) <= 1)
            {
                return;    
            }
            
            var confirmConfig = new YesNoWarningOverlay.Config();
            confirmConfig.ClosedCallback = (_val) =>
            {
                ScreenController.PopOverlay(null);
                
                if (_val)
                {
                    // The transaction uses GetDayDateTime of the local time and is applied only if
                    // CanApply accepts it. The entries are refreshed either way.
                    var dt = DateTime.Now;
                    var dt2 = dt.GetDayDateTime();

                    var transaction = new ResetEventProgressTransaction(config.EventConfig.Id, dt2);
                    if (TransactionDBManager.Instance.CanApply(transaction))
                    {
                        TransactionDBManager.Instance.ApplyTransaction(transaction);   
                    }

                    cleanEntries();
                    updateEntries();
                }
            };

            ScreenController.PushOverlay(ResetWarning, confirmConfig);
        }

        /// <summary>
        /// Runs every frame so the countdown and the button state follow the clock.
        /// </summary>
        private void Update()
        {
            updateResetUI();
        }

        /// <summary>
        /// Fades complete at once and no state is serialized.
        /// </summary>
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
