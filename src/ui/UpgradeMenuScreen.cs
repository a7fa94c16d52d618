/*
 * A pooled upgrade screen that lists one entry per ship property and owns the shared
 * upgrade-multiplier selector. Reset subscribes the close, back and click-catcher inputs once;
 * release from the pool and destruction undo this. Show rebuilds the entries, then steps the
 * multiplier down until it names an affordable amount. Every close path funnels into a single-use
 * CloseCallback taken from the Config given to Init. FadeIn and FadeOut either fade time or zoom
 * the camera, depending on settings and feature toggles.
 */
using aldetor.config;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class UpgradeMenuScreen : IScreen, IPoolingAware, IPrefetchRequired
    {
        [Header("Layout")]
        public Transform Content;
        public TutorialAwareButton ClickCatcher;
        public TutorialAwareButton CloseButton;
        public UpgradeMultiplierSelection Multiplicator;
        public PulsingWarning Warning;
        public Highlight WarningHighlight;

        [Header("Prefabs")]
        public Prefetchable UpgradePropertyEntry;

        private readonly List<GameObject> currentContent = new List<GameObject>();
        /// <summary>
        /// Set by Init with an "as" cast, so any other data leaves this null and closing does
        /// nothing.
        /// </summary>
        private Config config;

        /// <summary>
        /// Guards Reset against attaching handlers twice when the pooled screen is reused. The
        /// release and destroy paths clear it so the next Reset re-subscribes.
        /// </summary>
        private bool registeredToEvents = false;

        void Start()
        {
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            // Previous entries are released first, so showing again does not stack duplicates.
            CleanupItems();

            AddEntry(ShipPropertyType.Missile);
            AddEntry(ShipPropertyType.MachineGun);
            AddEntry(ShipPropertyType.Abilities);
            if (FeatureToggles.HasHull)
            {
                AddEntry(ShipPropertyType.Hull);
            }

            // Only adjusts the selection when at least one single upgrade is affordable. The
            // checks cascade: with Factor100 selected and 100 unaffordable, it drops to Factor10.
            // The second check then sees Factor10 and can drop again to Factor1. Max and an
            // unaffordable single upgrade leave the choice untouched.
            if (canUpgradeTimes(1))
            {
                if (Multiplicator.Factor == UpgradeMultiplierSelection.MultiplierType.Factor100 && !canUpgradeTimes(100))
                {
                    Multiplicator.SetFactor(UpgradeMultiplierSelection.MultiplierType.Factor10);
                }
                if (Multiplicator.Factor == UpgradeMultiplierSelection.MultiplierType.Factor10 && !canUpgradeTimes(10))
                {
                    Multiplicator.SetFactor(UpgradeMultiplierSelection.MultiplierType.Factor1);
                }
            }
        }

        /// <summary>
        /// Returns true if any unlocked property can take _times upgrades for the current credits.
        /// For example, 500 credits and a Missile cost of 450 for 10 levels gives true. Hull counts
        /// only when its feature toggle is on.
        /// </summary>
        private bool canUpgradeTimes(int _times)
        {
            ShipManager shipMgr = ShipManager.Instance;
            double curWallet = WalletManager.Instance.Credits;
            if (shipMgr.IsShipPropertyUnlocked(ShipPropertyType.Missile))
            {
                if (shipMgr.GetShipPropertyUpgradeCost(ShipPropertyType.Missile, _times) <= curWallet)
                {
                    return true;
                }
            }

            if (shipMgr.IsShipPropertyUnlocked(ShipPropertyType.MachineGun))
            {
                if (shipMgr.GetShipPropertyUpgradeCost(ShipPropertyType.MachineGun, _times) <= curWallet)
                {
                    return true;
                }
            }

            if (shipMgr.IsShipPropertyUnlocked(ShipPropertyType.Abilities))
            {
                if (shipMgr.GetShipPropertyUpgradeCost(ShipPropertyType.Abilities, _times) <= curWallet)
                {
                    return true;
                }
            }

            if (FeatureToggles.HasHull)
            {
                if (shipMgr.IsShipPropertyUnlocked(ShipPropertyType.Hull))
                {
                    if (shipMgr.GetShipPropertyUpgradeCost(ShipPropertyType.Hull, _times) <= curWallet)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Pool release mirrors OnDestroy and also returns the entries to the pool.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            if (ClickCatcher != null)
            {
                ClickCatcher.Clicked -= onClickCatcher;
            }
            CloseButton.Clicked -= onCloseButton;
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            registeredToEvents = false;

            CleanupItems();
        }

        void OnDestroy()
        {
            if (ClickCatcher != null)
            {
                ClickCatcher.Clicked -= onClickCatcher;
            }
            CloseButton.Clicked -= onCloseButton;
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            registeredToEvents = false;
        }

        /// <summary>
        /// Called when the screen comes into use; the flag keeps the subscriptions from doubling.
        /// </summary>
        public void Reset()
        {
            if (!registeredToEvents)
            {
                registeredToEvents = true;
                CloseButton.Clicked += onCloseButton;
                Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
                if (ClickCatcher != null)
                {
                    ClickCatcher.Clicked += onClickCatcher;
                }
            }
        }
        private void onClickCatcher(TutorialAwareButton _tutorialAwareButton)
        {
            // A click outside the panel closes the screen just like the close button.
            onCloseButton(_tutorialAwareButton);
        }

        private void onBackButton()
        {
            // The back button passes null because no button is involved; onCloseButton does not
            // read its argument.
            onCloseButton(null);
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so a second close from another input runs
        /// nothing until Init supplies a new Config.
        /// </summary>
        private void onCloseButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (config != null && config.CloseCallback != null)
            {
                Action callback = config.CloseCallback;
                config.CloseCallback = null;
                callback.Invoke();
            }
        }

        /// <summary>
        /// Each entry is unsubscribed before release, so a pooled entry reused elsewhere cannot
        /// call back into this screen.
        /// </summary>
        private void CleanupItems()
        {
            for (int i = 0; i < currentContent.Count; ++i)
            {
                UpgradePropertyEntryUI upgradeEntryUI = currentContent[i].GetComponent<UpgradePropertyEntryUI>();
                if (upgradeEntryUI)
                {
                    upgradeEntryUI.Clicked -= onUpgradeEntryClicked;
                }
                PooledObjectManager.Instance.ReleaseObject(currentContent[i]);
            }
            currentContent.Clear();
        }

        private void AddEntry(ShipPropertyType _type)
        {
            GameObject menuEntryGO = PooledObjectManager.Instance.GetObject(UpgradePropertyEntry);
            menuEntryGO.transform.SetParent(null, false);
            // Passing false keeps the entry's local position, rotation and scale under Content.
            menuEntryGO.transform.SetParent(Content, false);
            UpgradePropertyEntryUI menuEntry = menuEntryGO.GetComponent<UpgradePropertyEntryUI>();
            menuEntry.SetUpgradeType(_type);
            // All entries share one multiplier selector, so one choice applies to every property.
            menuEntry.SetMultiplicatorSelector(Multiplicator);
            menuEntry.Clicked += onUpgradeEntryClicked;
            currentContent.Add(menuEntry.gameObject);
        }

        /// <summary>
        /// Reacts only when an entry reports false. Outside an event level it pulses the warning,
        /// and it also highlights the warning once the crystal-UI tutorial key exists.
        /// </summary>
        private void onUpgradeEntryClicked(bool _b)
        {
            if (!_b)
            {
                bool inEvent = EventLevelContext.Instance != null;
                if (!inEvent)
                {
                    if (Warning != null)
                    {
                        Warning.Pulse();
                    }
                    if (TutorialManager.Instance.ExistsTutorialKey("ENABLED_CRYSTAL_UI") && WarningHighlight != null)
                    {
                        WarningHighlight.SetHighlight(true);
                    }
                }
            }
        }

        public PrefetchInfo[] RequiredPrefetchables
        {
            get
            {
                // Four instances cover the most entries Show creates: three properties plus Hull.
                return new PrefetchInfo[] { new PrefetchInfo { Prefab = UpgradePropertyEntry, Count = 4 } };
            }
        }

        /// <summary>
        /// Does nothing to time unless menus pause the game. With the toggle on, the camera zooms
        /// in instead of fading time. The callback runs at once, not after the fade.
        /// </summary>
        public override void FadeIn(Action _callback)
        {
            if (SettingsManager.PauseGameInMenu)
            {
                if (FeatureToggles.DontPauseInUpgradeMenu)
                {
                    if (CameraMover.Instance != null)
                    {
                        CameraMover.Instance.ZoomIn();
                    }
                }
                else
                {
                    TimeManager.Instance.FadeTimeFactor(0f, 0.3f, util.SplineEasing.CubicOut);
                }
            }
            _callback();
        }

        public override void FadeOut(Action _callback)
        {
            // Time is faded back to 1 on every close, whatever pause setting was used on entry.
            TimeManager.Instance.FadeTimeFactor(1f, 0.3f, util.SplineEasing.CubicOut);
            if (FeatureToggles.DontPauseInUpgradeMenu && CameraMover.Instance != null)
            {
                CameraMover.Instance.ZoomOut();
            }
            _callback();
        }

        /// <summary>
        /// The screen carries no state to save, and Deserialize reads nothing back.
        /// </summary>
        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {

        }

        public class Config
        {
            public Action CloseCallback;
        }
    }
}
