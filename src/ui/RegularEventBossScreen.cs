/*
 * Map screen for a regular event boss run. Init keeps the EventScreenConfig, passes the event
 * config to the EP doubler UI and the child EP button, then builds the list. updateUI swaps the
 * pooled rows for one per boss, sets each row's state from stored progress, enables Attack and
 * scrolls to the current boss. Attack opens the friend list when there are at least 10 event
 * energy, and otherwise opens the refill overlay. Reset asks through a warning overlay and then
 * applies a reset transaction. Energy and reset widgets refresh every frame.
 */
using System;
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class RegularEventBossScreen : IScreen, IPoolingAware {
        /// <summary>
        /// Used to close the current screen.
        /// </summary>
        public Button ClickCatcher;
        public TutorialAwareButton AttackButton;

        public EPDoublerUI EPDouberUI;

        [Header("Reset")]
        public TutorialAwareButton ResetButton;
        public LocalizableText ResetTimer;
        public Text ResetText;
        /// <summary>
        /// The screen that is shown when resetting is dangerous.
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
        /// Crystal price of one refill, and the event energy that refill grants.
        /// </summary>
        public int RefillCrystals;
        public int RefillEnergy;

        [Header("Friends")]
        public IScreen FriendsScreen;
        
        /// <summary>
        /// The window config.
        /// </summary>
        private EventScreenConfig config;

        /// <summary>
        /// Pooled row objects parented under MissionContent; clearLevelEntries returns them to the
        /// pool.
        /// </summary>
        private List<GameObject> levelEntries = new List<GameObject>();

        void OnDestroy() {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject) {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            AttackButton.Clicked -= onAttackButton;
            ResetButton.Clicked -= onResetButton;
            // The rows go back to the pool whenever the screen itself is released.
            clearLevelEntries();

            if(EPDouberUI != null) {
                EPDouberUI.onHide();
            }
        }

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
            // In a ScrollRect, a vertical normalized position of 0 is the bottom.
            ScrollView.verticalNormalizedPosition = 0f;
        }
        
        
        /// <summary>
        /// The callback is cleared before it runs, so repeated catcher or back presses close the
        /// screen at most once.
        /// </summary>
        private void callClosedCallback(bool _val) {
            if (config != null && config.ClosedCallback != null) {
                var tmp = config.ClosedCallback;
                config.ClosedCallback = null;
                tmp(_val);
            }
        }

        private void onClickCatcher() {
            callClosedCallback(false);
        }

        private void onBackButton() {
            onClickCatcher();
        }

        public override void Init(object _data) {
            config = _data as EventScreenConfig;

            // Unity's object-to-bool check treats a destroyed EPDouberUI as absent.
            if (config != null && EPDouberUI) EPDouberUI.SetConfig(config.EventConfig);
            // The screen's EP button (an EventBossButtonUI of type EPScreen) opens this event's EP screen.
            EventBossButtonUI epButton = GetComponentInChildren<EventBossButtonUI>(true);
            if (config != null && epButton != null) epButton.SetConfig(config.EventConfig);
            
            updateUI();
        }

        private void clearLevelEntries() {
            for (int i = 0; i < levelEntries.Count; i++) {
                GameObject entry = levelEntries[i];
                PooledObjectManager.Instance.ReleaseObject(entry);
            }
            
            levelEntries.Clear();
        }

        private void updateUI() {
            // Clearing first lets updateUI run again after a progress reset without stacking
            // duplicate rows.
            clearLevelEntries();

            if (config != null) {
                var list = config.EventConfig.EventBossConfig.Bosses;
                // Progress is the 1-based number of the current boss. With progress 3 and five
                // bosses, rows 0 and 1 are Completed, row 2 is Current, and rows 3 and 4 are
                // Uncompleted.
                var progress = TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(config.EventConfig.Id);

                bool progressFound = false;
                //Create a new prefab for each one and add it to the list.
                for (int i = 0; i < list.Count; i++) {
                    GameObject obj = PooledObjectManager.Instance.GetObject(MissionEntry);
                    var ui = obj.GetComponent<RegularEventBossEntryUI>();
                    if (ui) {
                        ui.SetData(i, list[i], config.EventConfig);
                        if (i+1 < progress) {
                            ui.SetState(RegularEventBossEntryUI.State.Completed);
                        } else if (i+1 == progress) {
                            ui.SetState(RegularEventBossEntryUI.State.Current);
                            // If progress is past the last boss, no row becomes Current,
                            // progressFound stays false and Attack is disabled.
                            progressFound = true;
                        } else {
                            ui.SetState(RegularEventBossEntryUI.State.Uncompleted);
                        }
                    }
                    obj.transform.SetParent(null, false);
                    obj.transform.SetParent(MissionContent, false);
                    // Each new row is moved to the front, so the first boss ends up as the last
                    // sibling.
                    obj.transform.SetAsFirstSibling();
                    levelEntries.Add(obj);
                }

                AttackButton.Button.interactable = progressFound;
                // Example: progress 3 of five bosses gives 2/4 = 0.5, and progress 1 gives 0, the
                // bottom.
                ScrollView.verticalNormalizedPosition = (progress - 1) / (float)(list.Count - 1);
            }

            // Both are also refreshed in Update; calling them here makes them correct from the
            // first frame.
            updateEnergyUI();
            updateResetUI();
        }

        public override void Show(bool _firstTime) {
            AttackButton.Clicked += onAttackButton;
            ResetButton.Clicked += onResetButton;

            if(EPDouberUI != null) {
                EPDouberUI.onShow();
            }
        }

        private void onResetButton(TutorialAwareButton _tutorialAwareButton) {
            //Reset is only allowed if the player played at least once.
            if (TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(config.EventConfig.Id) <= 1) return;

            var data = new YesNoWarningOverlay.Config();
            data.ClosedCallback = (_val) => {
                    ScreenController.PopOverlay();
                    if (_val) {
                        // Reset timing uses local time reduced to a day, while the energy checks
                        // use UTC.
                        var now = DateTime.Now;
                        var currDate = DateTimeUtil.GetDayDateTime(now);
                        var transaction = new ResetEventProgressTransaction(config.EventConfig.Id, currDate);
                        if (TransactionDBManager.Instance.CanApply(transaction)) {
                            TransactionDBManager.Instance.ApplyTransaction(transaction);
                        }
                        // The list is rebuilt after any confirmation, so it always shows the
                        // stored progress, even when CanApply refused the transaction.
                        updateUI();
                    }
            };
            ScreenController.PushOverlay(ResetWarning, data);
        }

        private void onAttackButton(TutorialAwareButton _tutorialAwareButton) {
            //Check if we have energy.
            if (TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(InventoryEnergy.EnergyTypes.EventEnergy,DateTime.UtcNow) < 10) {
                #region Show the "Not enough energy" screen.

                //The not enough energy overlay triggers a purchase of energy. 
                var data = new NotEnoughEnergyOverlay.Config();
                data.Amount = RefillCrystals;
                data.ClosedCallback = (_val) => {
                    ScreenController.PopOverlay();
                    if(_val) {
                        // The overlay returns true only when crystals cover its Amount, which is
                        // RefillCrystals, but the balance is checked again before spending. The
                        // transaction trades RefillCrystals for RefillEnergy event energy, and
                        // then the purchase effect is shown.
                        if (WalletManager.Instance.Crystals >= RefillCrystals) {
                            //Same reward and stuff you get from IAP.
                            var transaction = new RefillEnergyTransaction(RefillCrystals, InventoryEnergy.EnergyTypes.EventEnergy, RefillEnergy, DateTime.UtcNow);
                            TransactionDBManager.Instance.ApplyTransaction(transaction);
                            var data2 = ShopHelper.Instance.CreateRewardConfig();
                            data2.Intro = PremiumRewardScreen.IntroType.Purchase;
                            data2.SetEventEnergy(RefillEnergy,
                                () => { WalletManager.Instance.NotifyCrystalsDecreased(); });
                            ShopHelper.Instance.ShowPremiumPurchasedFX(data2);
                        }
                    }
                } ;
                ScreenController.PushOverlay(NotEnoughEnergy, data);
                #endregion
            } else {
                #region Show the friend list.
                //Display the friend stack list.
                var data2 = new ChristmasEventBossFriendListScreen.Config();
                data2.EventConfig = config.EventConfig;
                // The friend list receives the event config and pops itself off this screen's
                // controller when it closes.
                data2.ClosedCallback = () => {
                    ScreenController.PopScreen();
                };
                ScreenController.PushScreen(FriendsScreen, data2);
                #endregion
            }
        }

        void Update() {
            updateEnergyUI();
            updateResetUI();
        }

        private void updateEnergyUI() {
            // This local config is the energy item config and hides the screen's config field
            // inside this method.
            var config = ItemManager.Instance.GetConfigByType(InventoryEnergy.EnergyTypes.EventEnergy);
            var now = DateTime.UtcNow;
            var count = TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(InventoryEnergy.EnergyTypes.EventEnergy,now);
            EnergyCount.SetText(Mathf.FloorToInt(count), config.Maximum);
            // Energy can be fractional. Example: 12.4 shows 12 of Maximum and fills the bar to
            // 0.4; the bar is visible only while energy is generating.
            var frac = count - Mathf.FloorToInt(count);
            EnergyProgress.SetProgress(frac, 0, SplineEasing.Linear);
            EnergyProgress.gameObject.SetActive(TransactionDBManager.Instance.Inventory.energy.IsGenerating(
                InventoryEnergy.EnergyTypes.EventEnergy, now));
        }

        private void updateResetUI() {
            // This needs config to be set, because it reads config.EventConfig on every frame.
            // While a reset is not allowed, the button is disabled and the countdown to the next
            // allowed reset is shown.
            if(TransactionDBManager.Instance.Statistics.eventProgress.CanResetProgress(config.EventConfig.Id, DateTime.Now)) {

                ResetTimer.gameObject.SetActive(false);
                ResetText.gameObject.SetActive(true);
                ResetButton.Button.interactable = true;

            } else {
                ResetTimer.gameObject.SetActive(true);
                ResetText.gameObject.SetActive(false);
                ResetButton.Button.interactable = false;
                var timeSpan = TransactionDBManager.Instance.Statistics.eventProgress.TimeToNextProgressReset(config.EventConfig.Id, DateTime.Now);
                ResetTimer.SetText(GameUtil.TimeSpanToCountdownString(timeSpan));
            }
        }

        /// <summary>
        /// There is no fade animation; both callbacks run at once.
        /// </summary>
        public override void FadeIn(Action _callback) {
            _callback();
        }

        public override void FadeOut(Action _callback) {
            _callback();
        }

        /// <summary>
        /// Only the default data type is written and Deserialize ignores its input, so no screen
        /// state is restored.
        /// </summary>
        public override SerializableData Serialize() {
            return new SerializableData((int) DataTypes.DEFAULT);
        }

        public override void Deserialize(SerializableData _data) { }
    }
}
