/*
 * Main minerals shop screen: the shared shop list plus one banner for each active event that has
 * rewards and an assigned chest button. The instance is pooled: Reset registers the back button
 * and click catcher and shows the list, while onObjectReleased reverses all three and returns the
 * banners. OnDestroy also calls onObjectReleased. Show clears old banners before spawning new
 * ones, so showing the screen again does not stack copies. Closing by back button or click catcher
 * calls Config.ClosedCallback once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;
namespace aldetor.ui
{
    public class MineralsShopScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;
        public ConfirmableShopUI ShopList;
        public Transform Content;

        private Config config;
        /// <summary>
        /// Banners taken from the pool during Show; they must be hidden and released through
        /// cleanBanners before the list is cleared.
        /// </summary>
        private List<GameObject> eventChestBanner = new List<GameObject>();

        public class Config
        {
            public Action ClosedCallback;
        }

        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            cleanBanners();

            ShopList.onHide();

            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);

            ShopList.onShow();
        }

        private void onClickCatcher()
        {
            // The callback is cleared before it runs, so a second tap or back press after closing
            // does nothing.
            if(config != null && config.ClosedCallback != null)
            {
                Action closedCallback = config.ClosedCallback;
                config.ClosedCallback = null;
                closedCallback();
            }
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            // Any data that is not a Config leaves config null, and closing then does nothing.
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            cleanBanners();
            ReadOnlyCollection<EventConfig> eventConfigs = EventConfigManager.Instance.EventConfigs;
            for (int i = 0; i < eventConfigs.Count; i++)
            {
                EventConfig eventConfig = eventConfigs[i];
                // Events with no rewards are skipped whether or not they are active.
                if (eventConfig.Rewards == null)
                    continue;

                if (eventConfig.IsActive)
                {
                    // spawn new banner
                    WeakPrefetchableReference banner = eventConfig.ChestButton;
                    if (banner.IsAssigned)
                    {
                        // The asset is loaded synchronously so GetObject can return the banner
                        // prefab right away.
                        AssetCache.Instance.EnsureSync(banner);
                        Prefetchable prefetchable = AssetCache.Instance.GetObject<Prefetchable>(banner);
                        GameObject bannerObject = PooledObjectManager.Instance.GetObject(prefetchable);

                        EventChestBannerButton bannerUI = bannerObject.GetComponent<EventChestBannerButton>();
                        if (bannerUI != null)
                        {
                            bannerUI.SetConfig(eventConfig);
                            bannerUI.onShow();
                        }

                        // Detaching first and then parenting with worldPositionStays false resets
                        // any transform left over from the pool.
                        bannerObject.transform.SetParent(null);
                        bannerObject.transform.SetParent(Content, false);
                        bannerObject.transform.localScale = Vector3.one;
                        // Each banner is moved to the top of Content, above the shop list. Banners
                        // for events later in the list end up above earlier ones.
                        bannerObject.transform.SetAsFirstSibling();

                        eventChestBanner.Add(bannerObject);
                    }
                }
            }
        }

        /// <summary>
        /// Hides and returns every spawned banner to the pool, then empties the list; it is safe to
        /// call again when nothing was spawned.
        /// </summary>
        private void cleanBanners()
        {
            for (int i = 0; i < eventChestBanner.Count; i++)
            {
                GameObject banner = eventChestBanner[i];

                EventChestBannerButton bannerUI = banner.GetComponent<EventChestBannerButton>();
                if (bannerUI != null)
                {
                    bannerUI.onHide();
                }
                PooledObjectManager.Instance.ReleaseObject(banner);
            }

            eventChestBanner.Clear();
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
