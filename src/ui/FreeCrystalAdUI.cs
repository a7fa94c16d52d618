/*
 * Shows a button that offers a rewarded ad for free crystals and tracks whether that ad has been
 * watched. OnReset hooks the button click and the ad helper's reward event and clears the watched
 * flag, and OnRelease (also run from OnDestroy) unhooks them. Update re-evaluates the button every
 * frame until the ad counts as watched. While the "FreeCrystals" ad is unavailable, a pooled
 * loading spinner sits on the button. Once the ad is watched, the button stays disabled until the
 * next OnReset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;

namespace aldetor.ui
{
	public class FreeCrystalAdUI : MonoBehaviour
	{
        public TutorialAwareButton Button;

        public GameObject WatchText;
        public GameObject ShineFX;
        public Prefetchable LoadingSpinner;

        /// <summary>
        /// Raised only from the ad helper's Rewarded event, not from the ShowAd completion
        /// callback.
        /// </summary>
        public event Action AdWatched;

        /// <summary>
        /// Once true, updateButtonState stops changing the button, so the watched look persists.
        /// </summary>
        private bool completed = false;

        /// <summary>
        /// Holds at most one pooled spinner; every path that releases it also sets it to null, so
        /// it is never returned to the pool twice.
        /// </summary>
        private GameObject loadingSpinnerObj;

        /// <summary>
        /// Adds handlers with +=, so each call must be paired with OnRelease or the handlers run
        /// more than once.
        /// </summary>
        public void OnReset()
        {
            Button.Clicked += onWatchButton;

            IronSrcHelper.Instance.Rewarded += onReward;

            completed = false;

            updateButtonState();
        }

        void OnDestroy()
        {
            OnRelease();
        }

        public void OnRelease()
        {
            Button.Clicked -= onWatchButton;

            IronSrcHelper.Instance.Rewarded -= onReward;

            if (loadingSpinnerObj != null)
            {
                PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                loadingSpinnerObj = null;
            }
        }

        private void onReward(string _placement)
        {
            // The reward event is shared by all placements, so only this placement counts here.
            if (_placement != "FreeCrystals")
                return;

            markAdWatched();

            if (AdWatched != null)
                AdWatched();
        }

        private void onWatchButton(TutorialAwareButton _tutorialAwareButton)
        {
            // A completed ad marks the button as watched but does not raise AdWatched; a skipped
            // ad (false) leaves the button as it was.
            IronSrcHelper.Instance.ShowAd("FreeCrystals", (bool _completed) => {

                if (_completed)
                {
                    markAdWatched();
                }
            });
        }

        private void markAdWatched()
        {
            completed = true;
            Button.Button.interactable = false;
            WatchText.SetActive(false);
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
                if (IronSrcHelper.Instance.IsAdAvailable("FreeCrystals"))
                {
                    // The ad is available, but the button still stays disabled while another ad is
                    // being watched.
                    Button.Button.interactable =!IronSrcHelper.Instance.IsWatching;
                    WatchText.SetActive(true);
                    ShineFX.SetActive(true);

                    if (loadingSpinnerObj != null)
                    {
                        PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                        loadingSpinnerObj = null;
                    }
                }
                else
                {
                    Button.Button.interactable = false;
                    WatchText.SetActive(false);
                    ShineFX.SetActive(false);

                    // Update runs this every frame, so the null check keeps it to a single
                    // spinner.
                    if (loadingSpinnerObj == null)
                    {
                        loadingSpinnerObj = PooledObjectManager.Instance.GetObject(LoadingSpinner);
                        loadingSpinnerObj.transform.SetParent(Button.transform, false);
                        // The spinner is parented with worldPositionStays false and centred on the
                        // button.
                        loadingSpinnerObj.transform.localPosition = Vector3.zero;
                    }
                }
            }
        }

        void Update()
        {
            updateButtonState();
        }
    }
}
