/*
 * Presents a flying chest and reports once, through Config.ClosedCallback, whether the player
 * earned it by watching a rewarded ad. Init fills the icon, texts and gold or silver decoration
 * and wires the buttons. Reset registers the back button and the ad reward event, and
 * onObjectReleased removes all of these handlers. Each frame, the watch button is either enabled
 * or replaced by a pooled loading spinner, depending on ad availability. The callback receives
 * true only from the Rewarded event for the "FlyingChest" placement; the close and back buttons
 * send false.
 */
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class FlyingChestScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public FlyingChestRarity Rarity;

            public Sprite ItemImage;
            public string Header;
            public string Description;

            /// <summary>
            /// Invoked at most once per config, since callClosedCallback clears it before calling.
            /// </summary>
            public Action<bool> ClosedCallback;
        }

        public Image Icon;

        [Header("Silver Chest")]
        public GameObject SilverText;

        [Header("Gold Chest")]
        public GameObject GoldText;
        public GameObject GoldFrame;

        [Header("UI")]
        public Text Header;
        public Text Description;
        public TutorialAwareButton CloseButton;
        public TutorialAwareButton WatchButton;
        public GameObject WatchText;
        public GameObject ShineFX;
        public Prefetchable LoadingSpinner;
        
        private Config config;

        /// <summary>
        /// Set once the ad was watched, which stops updateButtonState from re-enabling the watch
        /// button; Reset clears it.
        /// </summary>
        bool completed = false;

        /// <summary>
        /// Spinner taken from the pool while no ad is available, and released as soon as one is or
        /// the ad is watched.
        /// </summary>
        private GameObject loadingSpinnerObj;

        void OnDestroy()
        {
            // Also unhooks the handlers when the object is destroyed outside the pool.
            onObjectReleased(null);
        }

        #region IPoolingAware
        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            IronSrcHelper.Instance.Rewarded -= onReward;
            CloseButton.Clicked -= onCloseButton;
            WatchButton.Clicked -= onWatchButton;
        }
        #endregion

        #region IScreen implementation

        public void Reset()
        {
            // Pairs with onObjectReleased: Rewarded events reach this screen only between Reset
            // and release.
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

            IronSrcHelper.Instance.Rewarded += onReward;
            completed = false;
        }

        private void callClosedCallback(bool _val)
        {
            if (config != null)
            {
                if (config.ClosedCallback != null)
                {
                    // Cleared before invoking, so a close after the reward, or a second reward
                    // event, does nothing.
                    var cb = config.ClosedCallback;
                    config.ClosedCallback = null;
                    cb(_val);
                }
            }
        }

        public override void Init(object _data)
        {
            config = _data as Config;
            if (config != null)
            {
                Icon.sprite = config.ItemImage;
                Description.text = config.Description;
                Header.text = config.Header;

                // A rarity other than Silver or Gold leaves the decorations as they were.
                if (config.Rarity == FlyingChestRarity.Silver)
                {
                    GoldFrame.SetActive(false);
                    GoldText.SetActive(false);
                    SilverText.SetActive(true);
                }
                else if (config.Rarity == FlyingChestRarity.Gold)
                {
                    GoldFrame.SetActive(true);
                    GoldText.SetActive(true);
                    SilverText.SetActive(false);
                }
            }

            // Each Init adds handlers that only onObjectReleased removes, so Init must not run
            // twice without a release in between.
            CloseButton.Clicked += onCloseButton;
            WatchButton.Clicked += onWatchButton;
            
            updateButtonState();
        }

        private void onBackButton()
        {
            onCloseButton(null);
        }

        private void onWatchButton(TutorialAwareButton _tutorialAwareButton)
        {
            // A completed ad only disables the watch button here; the true result is sent from
            // onReward.
            IronSrcHelper.Instance.ShowAd("FlyingChest", (bool _completed) => {
                if (_completed)
                {
                    markAdWatched();
                }
            });
        }

        private void onCloseButton(TutorialAwareButton _tutorialAwareButton)
        {
            callClosedCallback(false);
        }

        private void onReward(string _placement)
        {
            if (_placement == "FlyingChest")
            {
                markAdWatched();
                callClosedCallback(true);
            }
        }

        private void markAdWatched()
        {
            completed = true;
            WatchButton.Button.interactable = false;
            WatchText.gameObject.SetActive(false);
            ShineFX.SetActive(false);
            if (loadingSpinnerObj != null) 
            {
                PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                loadingSpinnerObj = null;
            }
        }

        private void updateButtonState()
        {
            if (!completed)
            {
                if (IronSrcHelper.Instance.IsAdAvailable("FlyingChest"))
                {
                    // The button stays disabled while an ad is already playing, so a second one
                    // cannot be started.
                    WatchButton.Button.interactable = !IronSrcHelper.Instance.IsWatching;
                    WatchText.gameObject.SetActive(true);
                    ShineFX.SetActive(true);

                    if (loadingSpinnerObj != null) 
                    {
                        PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                        loadingSpinnerObj = null;
                    }
                }
                else
                {
                    WatchButton.Button.interactable = false;
                    WatchText.gameObject.SetActive(false);
                    ShineFX.SetActive(false);

                    if (loadingSpinnerObj == null) 
                    {
                        // Parented to the watch button without keeping its world position, then
                        // centred on it.
                        loadingSpinnerObj = PooledObjectManager.Instance.GetObject(LoadingSpinner);
                        loadingSpinnerObj.transform.SetParent(WatchButton.transform, false);
                        loadingSpinnerObj.transform.localPosition = Vector3.zero;
                    }
                }
            }
        }

        void Update()
        {
            updateButtonState();
        }

        public override void Show(bool _firstTime)
        {
        }

        /// <summary>
        /// Both fades complete at once by calling the callback synchronously.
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
            // No screen state is saved, and Deserialize ignores the data.
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
        #endregion
    }
}
