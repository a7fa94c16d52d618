/*
 * Shows an overlay with one boss's name, EP value, image, stat icons and health bar, built from a
 * Config that Init stores and Show applies. Reset attaches the back button and the click catcher.
 * onObjectReleased detaches them, drops the action button handler and returns every pooled stat
 * icon. Pooled use therefore runs Reset, Init, Show and then release. Dismissing reports false to
 * the config's callback, while the action button, present only in the Current state, reports true.
 * Because the callback is cleared before it runs, it fires at most once per config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using aldetor.statemachine;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
    public class BossMapV2BossInfoOverlay : IScreen, IPoolingAware
    {
        /// <summary>
        /// Filled by the opener before the overlay is pushed. State decides which of the health
        /// bar, action button, locked view and defeated view are visible.
        /// </summary>
        public class Config
        {
            public int EP;
            /// <summary>
            /// Read as a 0..1 fill for the health bar. The map screen clamps it into that range
            /// before setting it.
            /// </summary>
            public float BossHealth;
            public string Name;
            public Sprite BossImage;
            public List<BossGroupInfo.BossGroupStats> Stats;
            public BossMapV2EntryUI.States State;
            
            /// <summary>
            /// Receives true from the action button and false from the click catcher or back
            /// button. It is set to null after its first call.
            /// </summary>
            public Action<bool> ClosedCallback;
        }
        
        public Button ClickCatcher;
        
        /// <summary>
        /// Slots that receive stat icons by position, so stat i goes into slot i.
        /// </summary>
        public List<RectTransform> StatsContent = new List<RectTransform>();
        
        public GameObject BossLockedUI;
        public GameObject BossDefeatedUI;
        
        public LocalizableText EPLabel;
        public Text NameLabel;
        public Image BossImage;
        public ProgressBar BossHealthBar;
        public TutorialAwareButton Button;
        
        [Header("Prefabs")] 
        public Prefetchable BombStat;
        public Prefetchable DronesStat;
        public Prefetchable GattlingStat;
        public Prefetchable LaserStat;
        public Prefetchable MissileStat;
        public Prefetchable ShieldStat;
        public Prefetchable SquadronStat;
        
        
        /// <summary>
        /// Pooled stat icons taken in Show, kept here so onObjectReleased can hand each one back to
        /// the pool.
        /// </summary>
        private List<GameObject> statObjects = new List<GameObject>();
        
        private Config config;
        
        /// <summary>
        /// Maps a stat to its prefab and takes an instance from the pool. A stat with no matching
        /// prefab returns null, and Show skips that slot.
        /// </summary>
        private GameObject getStatObject(BossGroupInfo.BossGroupStats _stat)
        {
            if (_stat == BossGroupInfo.BossGroupStats.Bomb)
            {
                return PooledObjectManager.Instance.GetObject(BombStat);
            }

            if (_stat == BossGroupInfo.BossGroupStats.Drones)
            {
                return PooledObjectManager.Instance.GetObject(DronesStat);
            }

            if (_stat == BossGroupInfo.BossGroupStats.Gattling)
            {
                return PooledObjectManager.Instance.GetObject(GattlingStat);
            }

            if (_stat == BossGroupInfo.BossGroupStats.Laser)
            {
                return PooledObjectManager.Instance.GetObject(LaserStat);
            }

            if (_stat == BossGroupInfo.BossGroupStats.Missile)
            {
                return PooledObjectManager.Instance.GetObject(MissileStat);
            }

            if (_stat == BossGroupInfo.BossGroupStats.Shield)
            {
                return PooledObjectManager.Instance.GetObject(ShieldStat);
            }

            if (_stat == BossGroupInfo.BossGroupStats.Squadron)
            {
                return PooledObjectManager.Instance.GetObject(SquadronStat);
            }

            return null;
        }

        /// <summary>
        /// Runs the same teardown as a pool release when the object is destroyed. The argument is
        /// not read, so null is fine.
        /// </summary>
        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        /// <summary>
        /// Undoes what Reset and Show attached, so a reused instance keeps no listeners from its
        /// previous use.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
         
            Button.Clicked -= onButtonClicked;

            // Each stat object is released once, and the list is emptied for the next Show.
            for (int i = 0; i < statObjects.Count; i++)
            {
                PooledObjectManager.Instance.ReleaseObject(statObjects[i]);
            }
            statObjects.Clear();
        }

        /// <summary>
        /// Pairs with the unregistration in onObjectReleased, so every Reset needs a later release.
        /// </summary>
        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        /// <summary>
        /// Clearing the callback before invoking it makes any second close path, such as the back
        /// button after the click catcher, do nothing. A null config or null callback also does
        /// nothing.
        /// </summary>
        private void callClosedCallback(bool _val)
        {
            if (config != null && config.ClosedCallback != null)
            {
                var callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback(_val);
            }
        }

        private void onClickCatcher()
        {
            Debug.Log("on click catcher");
            callClosedCallback(false);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            // Data of another type leaves config null, and Show then changes nothing.
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            if (config != null)
            {
                NameLabel.text = config.Name;
                EPLabel.SetText(config.EP);
                BossImage.sprite = config.BossImage;

                if (config.Stats != null)
                {
                    // Iterates over slots, not stats. With 4 slots and 6 stats only the first 4
                    // appear; with 4 slots and 2 stats, slots 2 and 3 stay empty.
                    for (int i = 0; i < StatsContent.Count; i++)
                    {
                        if (i < config.Stats.Count)
                        {
                            var statObject = getStatObject(config.Stats[i]);
                        
                            if (statObject != null)
                            {
                                // The icon is detached and then parented to slot i with
                                // worldPositionStays false, so it keeps its local position,
                                // rotation and scale rather than its world placement.
                                statObject.transform.SetParent(null, false);
                                statObject.transform.SetParent(StatsContent[i].transform, false);
                                statObjects.Add(statObject);
                            }
                        }
                    }
                }

                // Health is shown only for the boss that is currently being fought.
                if (config.State == BossMapV2EntryUI.States.Current)
                {
                    BossHealthBar.gameObject.SetActive(true);
                    
                    BossHealthBar.SetProgress(config.BossHealth);
                }
                else
                {
                    BossHealthBar.gameObject.SetActive(false);
                }

                // The action button is both visible and interactable only in the Current state.
                Button.Button.interactable = (config.State == BossMapV2EntryUI.States.Current);
                Button.gameObject.SetActive(config.State == BossMapV2EntryUI.States.Current);
                
                BossLockedUI.SetActive(config.State == BossMapV2EntryUI.States.Uncompleted);
                BossDefeatedUI.SetActive(config.State == BossMapV2EntryUI.States.Completed);
                
                // This handler is removed again in onObjectReleased.
                Button.Clicked += onButtonClicked;
            }
        }

        private void onButtonClicked(TutorialAwareButton _tutorialAwareButton)
        {
            callClosedCallback(true);
        }

        /// <summary>
        /// No animation runs: fading in and out complete at once, and no state is serialized.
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
