/*
 * Offers a rewarded ad for the "idleDoubler" placement. Update polls ad availability every frame.
 * When no ad is ready, the button is disabled and a pooled loading spinner sits on it; when one is
 * ready, the watch text and shine appear. A finished ad, reported either by the ShowAd callback or
 * by the Rewarded event, switches to the thank-you state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class IdleRewardAdUI : MonoBehaviour {
        public event System.Action AdWatched;
        
        public Button Button;
        public GameObject WatchText;
        public GameObject ShineFX;
        public GameObject ThankYouText;
        /// <summary>
        /// Meant to be used when ad is unavailable
        /// </summary>
        public Prefetchable LoadingSpinner;

        /// <summary>
        /// Once true, updateButtonState stops changing anything, so the disabled thank-you state
        /// set by markAdWatched stays.
        /// </summary>
        private bool completed;
        private GameObject loadingSpinnerObj;

        /// <summary>
        /// Each call adds a click listener and a Rewarded subscription, so it is paired with
        /// OnRelease, which removes both and returns the spinner to the pool.
        /// </summary>
        public void OnReset() {
            completed = false;
            ThankYouText.SetActive(false);
            Button.onClick.AddListener(onWatchButton);
            updateButtonState();
            IronSrcHelper.Instance.Rewarded += onReward;
        }

        private void OnDestroy() {
            Button.onClick.RemoveAllListeners();
            IronSrcHelper.Instance.Rewarded -= onReward;
        }

        public void OnRelease() {
            if (loadingSpinnerObj != null) {
                PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                loadingSpinnerObj = null;
            }

            Button.onClick.RemoveAllListeners();
            IronSrcHelper.Instance.Rewarded -= onReward;
        }

        private void onWatchButton() {
            // Both this completion callback and onReward lead to markAdWatched, but only onReward
            // raises AdWatched.
            IronSrcHelper.Instance.ShowAd("idleDoubler", (bool _completed) => {
                if (_completed) {
                    markAdWatched();
                }
            });
        }

        private void markAdWatched() {
            completed = true;
            updateButtonState();
            Button.interactable = false;
            WatchText.SetActive(false);
            ShineFX.SetActive(false);
            ThankYouText.SetActive(true);
            if (loadingSpinnerObj != null) {
                PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                loadingSpinnerObj = null;
            }
        }

        private void onReward(string _placement) {
            if (_placement == "idleDoubler") {
                // Unsubscribing first keeps a later reward for the same placement from raising
                // AdWatched again.
                IronSrcHelper.Instance.Rewarded -= onReward;
                markAdWatched();
                if (AdWatched != null) {
                    AdWatched();
                }
            }
        }

        private void updateButtonState() {
            if (!completed) {
                // lowercase and/or whitespaces in the placement ID make IsAdAvailable to fail
                var available = IronSrcHelper.Instance.IsAdAvailable("idleDoubler");
                if (!available) {
                    Button.interactable = false;
                    ShineFX.SetActive(false);
                    WatchText.SetActive(false);
                    // The spinner is taken from the pool only once and is kept under the button
                    // with local values, centred on it.
                    if (loadingSpinnerObj == null) {
                        loadingSpinnerObj = PooledObjectManager.Instance.GetObject(LoadingSpinner);
                        loadingSpinnerObj.transform.SetParent(Button.transform, false);
                        loadingSpinnerObj.transform.localPosition = Vector3.zero;
                    }
                } else {
                    // While an ad is being watched, the button stays disabled even though one is
                    // available.
                    Button.interactable = !IronSrcHelper.Instance.IsWatching;
                    ShineFX.SetActive(true);
                    WatchText.SetActive(true);
                    if (loadingSpinnerObj != null) {
                        PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                        loadingSpinnerObj = null;
                    }
                }
            }
        }

        private void Update() {
            updateButtonState();
        }
    }
}
