/*
 * Keeps one scene-wide FacebookHelper reachable through Instance and gathers Facebook menu
 * actions: opening the settings popup while time fades to a stop, logging in with a completion
 * callback, and opening the page, with a one-time crystal reward. Awake keeps the first instance
 * and destroys later copies, and OnDestroy clears Instance only when the kept instance goes.
 * Opening the page picks a target by platform and by whether the app is installed; that check
 * queries Android's package manager and answers false on every other platform.
 */
using aldetor.transaction;
using aldetor.util;
using System;
using UnityEngine;

namespace aldetor.ui
{
    public class FacebookHelper : MonoBehaviour
    {

        /// <summary>
        /// Set by the first Awake and cleared only by that same object's OnDestroy.
        /// </summary>
        private static FacebookHelper instance = null;

        public IScreen FBConflictScreen;
        public IScreen FBSettingsScreen;
        public IScreen OutdatedClientScreen;

        // Properties
        public static FacebookHelper Instance
        {
            get
            {
                return instance;
            }
        }

        //---------------------------------------------------------------------------------------
        // Use this for initialization
        void Awake()
        {
            // A second copy destroys its own GameObject and leaves the existing instance in place.
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);

                // Return early, we already have an instance
                return;
            }

            instance = this;
        }


        //---------------------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Destroying a rejected copy must not clear the kept instance, hence the ID check.
            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }

        public void ShowFacebookPopup()
        {
            bool wasPaused = (TimeManager.Instance.TimeFactor < 0.5f);

            FacebookLoginScreen.Config config = new FacebookLoginScreen.Config();
            // When the login screen ends, the top menu screen is popped and TimeManager is told
            // that a menu screen was popped.
            config.EndedCallback = delegate ()
            {
                ScreenController.MenuInstance.PopScreen(null);    // remove the settings screen

                TimeManager.Instance.HandleMenuScreenPopEvent();
            };

            ScreenController.MenuInstance.PushScreen(FBSettingsScreen, config);

            // Fades the time factor to 0 over 0.3 with cubic ease-out while the popup is open.
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);

            
        }

        public void ConnectWithFacebook(ScreenController _screenController, System.Action _callback)
        {
            // The login result is ignored and _callback runs either way, so callers check the
            // login state themselves, as FacebookLoginScreen does.
            FacebookManager.Instance.LogIn(delegate (bool _result)
            {
                _callback();
            });
        }

        public void OpenFacebokPage(bool _withReward = true)
        {
            // The transaction carries the key, the amount 25 and a false flag; CanApply decides
            // whether this one-time reward is still open.
            OneTimeRewardTransaction t = new OneTimeRewardTransaction("FB_LIKED", 25.0, false);
            // CanApply is evaluated before _withReward, and either one being false skips the
            // reward and opens the page at once.
            if (TransactionDBManager.Instance.CanApply(t) && _withReward)
            {
                TransactionDBManager.Instance.ApplyTransaction(t);

                // Show premium currency
                PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                rewardConfig.SetCrystals(25, delegate
                {
                    WalletManager.Instance.NotifyCrystalsIncreased(25);
                });
                // Opening the page is passed as the callback of the reward effect instead of
                // running at once.
                ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, () => openFacebokPage_internal());
            }
            else
            {
                openFacebokPage_internal();
            }
        }

        /// <summary>
        /// Static entry point that opens the page without the reward path.
        /// </summary>
        public static void OpenFacebookPage()
        {
            openFacebokPage_internal();
        }

        static void openFacebokPage_internal()
        {
            // Because isAppInstalled_Ios returns false, iOS also takes the web fallback below, the
            // same as when the app is missing.
            if (isFBAppInstalled())
            {
                // Different string depending on ios and android
                if (Application.platform == RuntimePlatform.Android)
                {
                    Application.OpenURL("fb://page/100000000000000");
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    Application.OpenURL("fb://profile/100000000000000");
                }
                else
                {
                    Application.OpenURL("https://social.example/game-page");
                }
            }
            else
            {
                // Default fallback address
                Application.OpenURL("https://social.example/game-page");
            }

        }

        //---------------------------------------------------------------------------------------
        static bool isFBAppInstalled()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return isAppInnstalled_Android();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return isAppInstalled_Ios();
            }

            return false;
        }

        //---------------------------------------------------------------------------------------
		static bool isAppInstalled_Ios()
		{
            // is not available
		    return false;
        }

        //---------------------------------------------------------------------------------------
        static bool isAppInnstalled_Android()
        {
            // Use platform specific Java functionality to call a Java method
            AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // Gets the current activity from the Unity player class to reach its PackageManager.
            AndroidJavaObject ajo = ajc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = ajo.Call<AndroidJavaObject>("getPackageManager");
            // Flag 0 asks for the installed package list without extra package details.
            AndroidJavaObject jo = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
            int size = jo.Call<int>("size");
            // Linear scan that returns true at the first package whose name matches exactly, and
            // false once the list is exhausted.
            for (int i = 0; i < size; i++)
            {
                // Get packagename
                AndroidJavaObject jo2 = jo.Call<AndroidJavaObject>("get", i);
                string pname = jo2.Get<string>("packageName");

                // Check FB app id
                if (pname.CompareTo("com.facebook.katana") == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
