/*
 * Runs the menu side of timed events: it opens event, boss-selection and event-XP screens from
 * button handlers and keeps one reminder notification per event in sync with event state. Each
 * opening handler pushes a screen or overlay on the shared menu ScreenController and fades game
 * time to zero over 0.3 seconds; the close callback it installs pops that screen and hands time
 * back to TimeManager. Update polls every event config each frame and adds or releases pooled
 * notification objects through the Notifications panel. The static Instance is set in Awake and
 * cleared only by the same object.
 */
using System;
using UnityEngine;

using aldetor.balancing;
using aldetor.config;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;

namespace aldetor {
    public class EventContext : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever EventContext ran Awake last; there is no duplicate check here, unlike
        /// EventLevelContext.
        /// </summary>
        private static EventContext instance;
        public IScreen EliteBossSelection;
        public NotificationsPanelUI Notifications;

        public static EventContext Instance {
            get { return instance; }
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            // Only the registered object clears the static, so destroying an older or extra copy
            // leaves a newer instance in place.
            if (instance != null && instance.GetInstanceID() == GetInstanceID()) {
                instance = null;
            }
        }

        void Start()
        {

        }

        /// <summary>
        /// An unknown id does nothing: no screen is pushed and time keeps running.
        /// </summary>
        public void OnEventButton(string _id) {

            EventConfig eventConfig = EventConfigManager.Instance.GetById(_id);
            if (eventConfig != null) {
                EventScreenConfig config = new EventScreenConfig();
                config.EventConfig = eventConfig;

                // Closing pops the screen and lets TimeManager decide how to restore time, instead
                // of forcing the factor back to 1 here.
                config.ClosedCallback = (_val) => {
                    ScreenController.MenuInstance.PopScreen();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                };

                ScreenController.MenuInstance.PushScreen(eventConfig.NotificationOverlay, config);

                TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
            }
        }

        public void OnBossButton(string _id, bool _openBossMap = false) {
            OnBossButtonWithCallback(_id, _openBossMap, null);
        }

        /// <summary>
        /// The selection screen is always pushed; with _openBossMap the event boss screen is pushed
        /// on top of it, so the player sees the boss map first and returns to selection when it
        /// closes. _callback can be invoked by each of the two close callbacks, with false from the
        /// selection screen and the boss screen's value from the other.
        /// </summary>
        public void OnBossButtonWithCallback(string _id, bool _openBossMap, Action<bool> _callback)
        {
            EliteBossSelectionScreen.Config config = new EliteBossSelectionScreen.Config();    
            config.ClosedCallback = () => {
                ScreenController.MenuInstance.PopScreen();

                // Time is restored only when this pop empties the menu stack; if another screen is
                // still open the game stays frozen.
                if (ScreenController.MenuInstance.ScreenCount == 0) {
                    TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
                }

                if (_callback != null) _callback(false);
            };

            ScreenController.MenuInstance.PushScreen(EliteBossSelection, config);

            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);

            if (_openBossMap) {
                EventConfig eventConfig = EventConfigManager.Instance.GetById(_id);
                if (eventConfig != null) {
                    EventScreenConfig escConfig = new EventScreenConfig();
                    escConfig.EventConfig = eventConfig;

                    escConfig.ClosedCallback = (_val) => {
                        ScreenController.MenuInstance.PopScreen();
                        TimeManager.Instance.HandleMenuScreenPopEvent();

                        if (_callback != null) _callback(_val);
                    };

                    ScreenController.MenuInstance.PushScreen(eventConfig.EventBossScreen, escConfig);

                    TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
                }
            }
        }

        /// <summary>
        /// Same flow as OnEventButton but on the overlay stack, so it is closed with PopOverlay
        /// rather than PopScreen.
        /// </summary>
        public void OnEPButton(string _id)
        {
            EventConfig eventConfig = EventConfigManager.Instance.GetById(_id);
            if (eventConfig != null) {
                EventScreenConfig config = new EventScreenConfig();
                config.EventConfig = eventConfig;

                config.ClosedCallback = (_val) => {
                    ScreenController.MenuInstance.PopOverlay();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                };

                ScreenController.MenuInstance.PushOverlay(eventConfig.EventXPScreen, config);

                TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
            }
        }

        void Update() {

            // Reminders are suppressed while an event level is loaded, detected by its singleton
            // existing.
            bool gameInEventLevel = EventLevelContext.Instance != null;

            //No reminders until dimension 2
            if (gameInEventLevel || GameProgressManager.Instance.Dimension <= 1) {
                return;
            }

            var eventConfigs = EventConfigManager.Instance.EventConfigs;

            for (int i = 0; i < eventConfigs.Count; ++i) {
                var eventConfig = eventConfigs[i];

                // Events with no notification prefab assigned never get a reminder.
                if (!eventConfig.NotificationButton.IsAssigned) {
                    continue;
                }

                bool isActive = eventConfig.IsActive;
                TimeSpan timeSinceLastFight = System.DateTime.UtcNow.Subtract(
                    TransactionDBManager.Instance.Statistics.eventProgress.GetLastFight(eventConfig.Id)
                );
                    
                // TimeSpan.Days counts whole days, so the reminder appears only after at least two
                // full days: 1 day 23 hours gives Days = 1 and is skipped, 2 days gives 2 and is
                // shown. The HasEventNotification check keeps a second reminder from being added
                // for the same event id.
                if (timeSinceLastFight.Days > 1 && !Notifications.HasEventNotification(eventConfig.Id) && isActive) {

                    // The asset is loaded synchronously before the cached Prefetchable is read,
                    // and the instance comes from the object pool.
                    AssetCache.Instance.EnsureSync(eventConfig.NotificationButton);
                    var prefetchable = AssetCache.Instance.GetObject<Prefetchable>(eventConfig.NotificationButton);
                    GameObject prefab = PooledObjectManager.Instance.GetObject(prefetchable);
                    
                    var notification = prefab.GetComponent<EventNotificationUI>();
                    notification.SetConfig(eventConfig);
                    
                    Notifications.AddEventNotificationUI(eventConfig.Id, notification);

                }
                    
                if (Notifications.HasEventNotification(eventConfig.Id)) {
                    var notification = Notifications.GetEventNotification(eventConfig.Id);
                    // A reminder that outlives its event is removed from the panel and its
                    // GameObject returned to the pool rather than destroyed.
                    if (!isActive) {
                        var eventNotification = Notifications.RemoveEventNotification(eventConfig.Id);
                        PooledObjectManager.Instance.ReleaseObject(eventNotification.gameObject);
                    }
                }
            }                
        }

    }
}
