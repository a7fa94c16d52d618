/*
 * Shows an event's bosses as a vertical map, marking each as completed, current or uncompleted
 * from the stored event progress, and also shows event energy and a progress-reset control. Init
 * stores the EventScreenConfig and rebuilds the map from pooled entries. Show subscribes the
 * attack, reset and progress buttons, and Reset registers the back-button and click-catcher
 * handlers; onObjectReleased, which OnDestroy also calls, undoes both and returns the entries to
 * the pool. Update refreshes the energy bar and reset countdown every frame. Closing through the
 * click catcher or the back button calls the config's closed callback once, with false.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ChristmasEventBossScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;

        public TutorialAwareButton AttackButton;
        public TutorialAwareButton ProgressButton;
        public Image EPIcon;

        [Header("Reset")]
        public TutorialAwareButton ResetButton;
        public LocalizableText ResetTimer;
        public Text ResetText;
        /// <summary>
        /// Pushed as an overlay with a YesNoWarningOverlay.Config to confirm a progress reset.
        /// </summary>
        public IScreen ResetWarning;

        [Header("Energy")]
        public LocalizableText EnergyCount;
        public ProgressBar EnergyProgress;

        [Header("Map")]
        public ScrollRect ScrollView;
        public Transform MissionContent;
        public Prefetchable MissionEntry;

        [Header("Energy Refill")]
        public IScreen NotEnoughEnergy;
        /// <summary>
        /// Used both as the price passed to the overlay and as the minimum crystal balance checked
        /// before refilling.
        /// </summary>
        public int RefillCrystals;
        /// <summary>
        /// Amount of event energy granted by a refill and shown in the purchase reward effect.
        /// </summary>
        public int RefillEnergy;

        [Header("Friends")]
        public IScreen FriendsScreen;

        /// <summary>
        /// Set by Init. updateResetUI and the button handlers read config.EventConfig without a
        /// null check, so Init must receive an EventScreenConfig before Update or any button can
        /// run.
        /// </summary>
        private EventScreenConfig config;
        /// <summary>
        /// Pooled entry objects currently parented under MissionContent. clearLevelEntries returns
        /// them to the pool before each rebuild.
        /// </summary>
        private List<GameObject> levelEntries = new List<GameObject>();

        /// <summary>
        /// Runs the same teardown as pool release so handlers registered with the Lifecycle
        /// singleton do not outlive this object.
        /// </summary>
        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            // RemoveAllListeners drops every listener on the click catcher, not only the one added
            // in Reset.
            ClickCatcher.onClick.RemoveAllListeners();
            AttackButton.Clicked -= onAttackButton;
            ResetButton.Clicked -= onResetButton;
            ProgressButton.Clicked -= onProgressButton;

            clearLevelEntries();
        }

        /// <summary>
        /// Paired with onObjectReleased. The scroll position starts at the bottom (0) until
        /// updateUI moves it to the current boss.
        /// </summary>
        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.AddListener(onClickCatcher);

            ScrollView.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so a second close, for example back button
        /// and click, cannot fire it twice.
        /// </summary>
        private void callClosedCallback(bool _val)
        {
            if (config != null && config.ClosedCallback != null)
            {
                System.Action<bool> callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback(_val);
            }
        }

        private void onClickCatcher()
        {
            callClosedCallback(false);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            // A null or differently typed argument leaves config null, and updateUI then skips the
            // map and refreshes only energy and reset state.
            config = _data as EventScreenConfig;
            updateUI();
        }

        private void clearLevelEntries()
        {
            for (int index = 0; index < levelEntries.Count; ++index)
            {
                GameObject obj = levelEntries[index];
                PooledObjectManager.Instance.ReleaseObject(obj);
            }
            levelEntries.Clear();
        }

        private void updateUI()
        {
            clearLevelEntries();

            if (config != null)
            {
                ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(config.EventConfig.XPItem);
                if (itemConfig && EPIcon)
                {
                    EPIcon.sprite = itemConfig.Image;
                }

                List<EventBossEntry> bosses = config.EventConfig.EventBossConfig.Bosses;
                // Progress is a 1-based boss number. With progress 3 and five bosses, entries 0
                // and 1 are completed, 2 is current, and 3 and 4 are uncompleted. A progress of 0
                // or beyond the list marks none as current.
                int eventProgress = TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(config.EventConfig.Id);

                bool isCurrent = false;

                for (int i = 0; i < bosses.Count; ++i)
                {
                    // Entries are taken from the pool on every rebuild. An object without a
                    // ChristmasEventBossEntryUI is still parented and tracked.
                    GameObject entryObject = PooledObjectManager.Instance.GetObject(MissionEntry);
                    ChristmasEventBossEntryUI entryUI = entryObject.GetComponent<ChristmasEventBossEntryUI>();
                    if (entryUI)
                    {
                        entryUI.SetData(i, bosses[i], config.EventConfig);

                        if (i + 1 < eventProgress)
                        {
                            entryUI.SetState(ChristmasEventBossEntryUI.State.Completed);
                        }
                        else if (i + 1 == eventProgress)
                        {
                            entryUI.SetState(ChristmasEventBossEntryUI.State.Current);
                            isCurrent = true;
                        }
                        else
                        {
                            entryUI.SetState(ChristmasEventBossEntryUI.State.Uncompleted);
                        }
                    }

                    entryObject.transform.SetParent(null, false);
                    entryObject.transform.SetParent(MissionContent, false);
                    // Each new entry becomes the first sibling, so boss 0 ends up at the bottom of
                    // the content and the last boss at the top, matching a normalized scroll
                    // position of 0 for the first boss.
                    entryObject.transform.SetAsFirstSibling();
                    levelEntries.Add(entryObject);
                }

                // Attacking is only possible when some boss is the current one.
                AttackButton.Button.interactable = isCurrent;

                // This maps the current boss onto the scroll range. Progress 3 of five bosses
                // gives (3-1)/(5-1) = 0.5, and progress 1 gives 0, the bottom.
                ScrollView.verticalNormalizedPosition = (eventProgress - 1f) / (bosses.Count - 1f);
            }

            updateEnergyUI();
            updateResetUI();
        }

        public override void Show(bool _firstTime)
        {
            // Each Show adds one subscription per button, and onObjectReleased removes one.
            AttackButton.Clicked += onAttackButton;
            ResetButton.Clicked += onResetButton;
            ProgressButton.Clicked += onProgressButton;
        }

        private void onResetButton(TutorialAwareButton _tutorialAwareButton)
        {
            // At progress 1 or below the player is still on the first boss, so there is nothing to
            // reset and no overlay is shown.
            if (TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(config.EventConfig.Id) <= 1)
            {
                return;
            }

            YesNoWarningOverlay.Config overlayConfig = new YesNoWarningOverlay.Config();

            overlayConfig.ClosedCallback = (bool _val) =>
            {
                // The overlay is popped whether the player confirmed or declined.
                ScreenController.PopOverlay();

                if (_val)
                {
                    DateTime now = DateTime.Now;

                    // reset at 0 o clock
                    DateTime dateTime = now.GetDayDateTime();
                    // The reset is stamped with the day date derived from the local time, not UTC.
                    ResetEventProgressTransaction transaction = new ResetEventProgressTransaction(config.EventConfig.Id, dateTime);

                    if (TransactionDBManager.Instance.CanApply(transaction))
                    {
                        TransactionDBManager.Instance.ApplyTransaction(transaction);
                    }

                    // The map is rebuilt even when CanApply rejected the transaction, so it always
                    // reflects the stored progress.
                    updateUI();
                }
            };

            ScreenController.PushOverlay(ResetWarning, overlayConfig);
        }

        private void onProgressButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (config != null && EventContext.Instance != null)
            {
                EventContext.Instance.OnEPButton(config.EventConfig.Id);
            }
        }

        private void onAttackButton(TutorialAwareButton _tutorialAwareButton)
        {
            // An attack needs at least 10 event energy. Below that, a refill offer replaces the
            // attack.
            if (TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(InventoryEnergy.EnergyTypes.EventEnergy, DateTime.UtcNow) < 10)
            {
                // This local shadows the config field, which is why the friends branch reads
                // this.config.
                NotEnoughEnergyOverlay.Config config = new NotEnoughEnergyOverlay.Config();

                config.Amount = RefillCrystals;

                config.ClosedCallback = (bool _val) =>
                {
                    ScreenController.PopOverlay();

                    // If the player confirms but has fewer crystals than RefillCrystals, the
                    // overlay just closes and nothing is applied.
                    if (_val && WalletManager.Instance.Crystals >= RefillCrystals)
                    {
                        RefillEnergyTransaction refillEnergyTransaction = new RefillEnergyTransaction(RefillCrystals, InventoryEnergy.EnergyTypes.EventEnergy, RefillEnergy, DateTime.UtcNow);
                        TransactionDBManager.Instance.ApplyTransaction(refillEnergyTransaction);

                        PremiumRewardScreen.Config premiumRewardConfig = ShopHelper.Instance.CreateRewardConfig();

                        premiumRewardConfig.Intro = PremiumRewardScreen.IntroType.Purchase;

                        // The crystal HUD decrease is reported from the reward effect's callback,
                        // after the refill transaction is already applied.
                        premiumRewardConfig.SetEventEnergy(RefillEnergy, () =>
                        {
                            WalletManager.Instance.NotifyCrystalsDecreased();
                        });

                        ShopHelper.Instance.ShowPremiumPurchasedFX(premiumRewardConfig, null);
                    }
                };

                ScreenController.PushOverlay(NotEnoughEnergy, config);
            }
            else
            {
                ChristmasEventBossFriendListScreen.Config config = new ChristmasEventBossFriendListScreen.Config();

                config.EventConfig = this.config.EventConfig;

                config.ClosedCallback = () =>
                {
                    // When the friends list closes, it pops itself off the screen stack.
                    ScreenController.PopScreen();
                };
                
                ScreenController.PushScreen(FriendsScreen, config);
            }
        }

        private void Update()
        {
            updateEnergyUI();
            updateResetUI();
        }

        private void updateEnergyUI()
        {
            // Energy is read with UTC time, while the reset UI uses local time.
            EnergyConfig eventEnergyConfig = ItemManager.Instance.GetConfigByType(InventoryEnergy.EnergyTypes.EventEnergy);

            DateTime currTime = DateTime.UtcNow;
            float energyCount = TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(InventoryEnergy.EnergyTypes.EventEnergy, currTime);

            // The whole part of the energy is shown as the count. 7.4 energy shows 7 out of the
            // configured maximum.
            EnergyCount.SetText(Mathf.FloorToInt(energyCount), eventEnergyConfig.Maximum);

            // The fractional part fills the bar: 7.4 gives 0.4 toward the next point. The bar is
            // hidden when no energy is being generated.
            float progress = energyCount - Mathf.FloorToInt(energyCount);
            EnergyProgress.SetProgress(progress, 0, SplineEasing.Linear);
            EnergyProgress.gameObject.SetActive(TransactionDBManager.Instance.Inventory.energy.IsGenerating(InventoryEnergy.EnergyTypes.EventEnergy, currTime));
        }

        private void updateResetUI()
        {
            // When a reset is allowed, the button is enabled with its label. Otherwise it is
            // disabled and a countdown to the next allowed reset is shown instead.
            if (TransactionDBManager.Instance.Statistics.eventProgress.CanResetProgress(config.EventConfig.Id, DateTime.Now))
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

                TimeSpan timeSpan = TransactionDBManager.Instance.Statistics.eventProgress.TimeToNextProgressReset(config.EventConfig.Id, DateTime.Now);

                ResetTimer.SetText(timeSpan.TimeSpanToCountdownString());
            }
        }

        /// <summary>
        /// Both fades finish immediately, so callers continue synchronously.
        /// </summary>
        public override void FadeIn(System.Action _callback)
        {
            _callback();
        }

        public override void FadeOut(System.Action _callback)
        {
            _callback();
        }

        /// <summary>
        /// No screen state is saved, and Deserialize ignores its input.
        /// </summary>
        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
