/*
 * Starts the Firebase SDK and logs an ad-view analytics event through a lazily created shared
 * instance. Initialize launches the asynchronous dependency check. Its continuation sets
 * isInitialized whatever the outcome, and sets isReady only when the dependencies report
 * Available. TrackAdViewed calls FirebaseAnalytics directly and does not consult either flag.
 */
using Firebase;
using Firebase.Analytics;
using UnityEngine;

namespace aldetor  
{
    public class FirebaseTrackingManager
    {
        private static FirebaseTrackingManager instance;
        public static FirebaseTrackingManager Instance
        {
            get
            {
                if (instance == null) {
                    instance = new FirebaseTrackingManager();
                }
                return instance;
            }
        }

        private bool isInitialized;
        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }

        private bool isReady;
        public bool IsReady
        {
            get
            {
                return isReady;
            }
        }

        public FirebaseTrackingManager() {

        }

        public void Initialize() {
            if (isInitialized == false) {
                // The continuation runs after the check completes, possibly on a thread other than
                // Unity's main thread. Until then isInitialized stays false, so a second
                // Initialize call before completion starts another check. Callers read IsReady
                // later rather than right after this returns.
                FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                    isInitialized = true;
                    var dependencyStatus = task.Result;
                    if (dependencyStatus == DependencyStatus.Available)
                    {
                        isReady = true;
                        Debug.Log("Firebase Initialized!");
                    }
                    else
                    {
                        Debug.LogError(System.String.Format(
                          "Could not resolve all Firebase dependencies: {0}", dependencyStatus));                        
                        isReady = false;
                    }
                });
            }
        }

        public void TrackAdViewed() {
            FirebaseAnalytics.LogEvent("adView");
        }
    }
}
