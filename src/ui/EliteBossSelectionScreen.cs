/*
 * Lists elite boss events. For each active event config with an assigned button prefab, it loads
 * the prefab, takes a pooled instance, wires it to the event and places it under the header, and
 * it shows a banner when no event banner was added. Static banners placed in the scene are wired
 * the same way. A click on any banner opens that event's boss screen if the event is still active,
 * and closing that screen pops it again. Reset adds the back-button and click-catcher handlers and
 * onObjectReleased removes them, and the release also returns the pooled banners and hides the
 * static ones.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.util;
using aldetor.transaction;
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.ui
{
    public class EliteBossSelectionScreen : IScreen, IPoolingAware
    {
        /// <summary>
        /// ClosedCallback runs when the screen is dismissed by tapping outside or pressing back.
        /// </summary>
        public class Config
        {
            public System.Action ClosedCallback;
        }
            
        public UnityEngine.UI.Button ClickCatcher;
        public Transform Content;
        public Transform Header;
        public List<MenuSubUI> StaticEvents = new List<MenuSubUI>();
        public GameObject NoEventsBanner;

        private Config config;
        private List<GameObject> eventBanners = new List<GameObject>();
        
        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            cleanBanners();

            for(int i = 0; i < StaticEvents.Count; i++)
            {
                EventEliteBossButtonUI s = StaticEvents[i].GetComponent<EventEliteBossButtonUI>();
                if(s != null)
                {
                    s.Clicked -= onEventBannerClicked;
                }
                
                // Each static banner is hidden on release, matching the onShow call that Show
                // makes for it.
                StaticEvents[i].onHide();
            }
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onclickCatcher);
        }

        private void onBackButton()
        {
            onclickCatcher();
        }
        
        private void onclickCatcher()
        {
            if (config != null && config.ClosedCallback != null)
            {
                // Cleared before the call, so the close runs only once for each config.
                Action callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback();
            }
        }
        
        public override void Init(System.Object _data)
        {
            config = _data as Config;
        }

        /// <summary>
        /// Cleans up first because Show can run again without a release in between. The static
        /// banners drop any earlier handler before a new one is added.
        /// </summary>
        public override void Show(bool _firstTime)
        {
            cleanBanners();

            var eventConfigs = EventConfigManager.Instance.EventConfigs;

            for (int i = 0; i < eventConfigs.Count; i++)
            {
                EventConfig econfig = eventConfigs[i];

                if (econfig.IsActive)
                {
                    WeakPrefetchableReference prefab = econfig.EventButton;

                    if (prefab.IsAssigned)
                    {
                        // Loads the prefab synchronously if needed, so that GetObject below has it
                        // at once.
                        AssetCache.Instance.EnsureSync(prefab);
                        // retrieve banner prefab
                        Prefetchable banner = AssetCache.Instance.GetObject<Prefetchable>(prefab);
                        // instantiate banner
                        GameObject instance = PooledObjectManager.Instance.GetObject(banner);
                        // initialize banner
                        EventEliteBossButtonUI s = instance.GetComponent<EventEliteBossButtonUI>();
                        if (s != null)
                        {
                            s.SetConfig(econfig);

                            s.Clicked += onEventBannerClicked;
                            s.onShow();
                        }
                        // reposition to content
                        int siblingIndex = Header.GetSiblingIndex();


                        // The banner is detached first and then parented under Content with its
                        // local values kept, and its scale is forced to one whatever it was
                        // before.
                        instance.transform.SetParent(null);
                        instance.transform.SetParent(Content, false);
                        instance.transform.localScale = Vector3.one;
                        instance.transform.SetSiblingIndex(siblingIndex + 1);
                        eventBanners.Add(instance);
                    }
                }
            }

            if (NoEventsBanner != null)
            {
                // Only event-config banners count here, so static banners never hide the
                // empty-list banner.
                NoEventsBanner.SetActive(eventBanners.Count == 0);
            }
            
            for (int i = 0; i < StaticEvents.Count; i++)
            {
                EventEliteBossButtonUI s = StaticEvents[i].GetComponent<EventEliteBossButtonUI>();
                if(s != null)
                {
                    // Removing before adding keeps a single subscription per static banner even
                    // when Show runs more than once.
                    s.Clicked -= onEventBannerClicked;
                    s.Clicked += onEventBannerClicked;
                }
                // onShow adds listeners too, so the earlier show is hidden first.
                StaticEvents[i].onHide();
                StaticEvents[i].onShow();
            }
        }

        private void cleanBanners()
        {
            for (int i = 0; i < eventBanners.Count; i++)
            {
                GameObject instance = eventBanners[i];
                EventEliteBossButtonUI eventEliteBossButtonUI = instance.GetComponent<EventEliteBossButtonUI>();
                if (eventEliteBossButtonUI != null)
                {
                    eventEliteBossButtonUI.Clicked -= onEventBannerClicked;
                    eventEliteBossButtonUI.onHide();
                }
                PooledObjectManager.Instance.ReleaseObject(instance);
            }
            eventBanners.Clear();
        }

        private void onEventBannerClicked(EventConfig _eventConfig)
        {
            EventScreenConfig eventScreenConfig = new EventScreenConfig();
            // A banner whose event has ended since it was shown opens nothing.
            if (_eventConfig.IsActive)
            {
                eventScreenConfig.EventConfig = _eventConfig;
                // Closing the event screen only pops it, which returns to this list.
                eventScreenConfig.ClosedCallback = (bool _val) =>
                {
                    ScreenController.MenuInstance.PopScreen(null);
                };
                ScreenController.MenuInstance.PushScreen(_eventConfig.EventBossScreen, eventScreenConfig);
            }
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
