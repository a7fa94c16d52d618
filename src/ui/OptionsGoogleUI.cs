/*
 * Options-menu panel for Google Play Games on Android, with a sign-in/sign-out toggle, leaderboard
 * and achievement buttons, a pooled loading spinner shown during sign-in, and a debug status line.
 * On any other platform, Awake destroys the object. onShow subscribes the three buttons; onHide
 * unsubscribes them and returns the spinner to the pool. Update calls updateButtonState every
 * frame, and that method derives all button and label states from the plugin.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.gpsm;

namespace aldetor.ui
{
    public class OptionsGoogleUI : MenuSubUI
    {
        public TutorialAwareButton SignInButton;
        public GameObject SignInText;
        public GameObject SignOutText;
        public Prefetchable LoadingSpinner;
        public TutorialAwareButton LeaderboardButton;
        public TutorialAwareButton AchievementsButton;
        public Text DebugText;

        /// <summary>
        /// Holds the spinner borrowed from PooledObjectManager while a sign-in is in progress. It
        /// goes back through ReleaseObject, not Destroy, and is then set to null so the next
        /// sign-in borrows a new one.
        /// </summary>
        private GameObject loadingSpinnerObj;

        private void Awake()
        {
			if (Application.platform != RuntimePlatform.Android)
			{
            	Destroy(gameObject);
			}
        }

        public override void onShow()
        {
            SignInButton.Clicked += onSignInButton;
            LeaderboardButton.Clicked += onLeaderboardButton;
            AchievementsButton.Clicked += onAchievementsButton;
            updateButtonState();
        }
        public override void onHide()
        {
            SignInButton.Clicked -= onSignInButton;
            LeaderboardButton.Clicked -= onLeaderboardButton;
            AchievementsButton.Clicked -= onAchievementsButton;

            // Releasing here stops a spinner from staying borrowed when the panel hides in the
            // middle of a sign-in.
            if (loadingSpinnerObj != null)
            {
                PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
                loadingSpinnerObj = null;
            }
        }

        private void onAchievementsButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The order of the checks matters: Instance is only read after IsInstalled reports
            // that the plugin is available.
            if (GooglePlayPlugin.IsInstalled && GooglePlayPlugin.Instance.IsSignedIn == true)
	        {
	            GooglePlayPlugin.Instance.ShowAchievements();
	        }
        }

        private void onLeaderboardButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (GooglePlayPlugin.IsInstalled && GooglePlayPlugin.Instance.IsSignedIn == true)
	        {
	            GooglePlayPlugin.Instance.ShowLeaderboards();
	        }
        }

        /// <summary>
        /// There are three states, checked in order. Plugin not installed: sign-in is enabled and
        /// the rest disabled. Sign-in in progress: everything is disabled, both labels are hidden
        /// and the spinner is shown. Otherwise the panel shows the signed-in or signed-out layout.
        /// </summary>
        private void updateButtonState()
        {
			if (!GooglePlayPlugin.IsInstalled)
	        {
	            SignInButton.Button.interactable = true;

	            SignInText.SetActive(true);
	            SignOutText.SetActive(false);

	            LeaderboardButton.Button.interactable = false;
	            AchievementsButton.Button.interactable = false;
	        }
	        else if (GooglePlayPlugin.Instance.IsSigningIn)
	        {
	            SignInButton.Button.interactable = false;

	            SignInText.SetActive(false);
	            SignOutText.SetActive(false);

	            LeaderboardButton.Button.interactable = false;
	            AchievementsButton.Button.interactable = false;

	            // Because this runs every frame, the null check stops a new spinner from being
	            // borrowed on each frame of the sign-in.
	            if (loadingSpinnerObj == null)
	            {
	            	loadingSpinnerObj = PooledObjectManager.Instance.GetObject(LoadingSpinner);
    				loadingSpinnerObj.transform.SetParent(SignInButton.transform, false);
    				loadingSpinnerObj.transform.localPosition = Vector3.zero;
	            }

	        }
	        else
	        {
	            if (loadingSpinnerObj != null)
	            {
	                PooledObjectManager.Instance.ReleaseObject(loadingSpinnerObj);
	                loadingSpinnerObj = null;
	            }


	            if (GooglePlayPlugin.Instance.IsSignedIn)
	            {
	                SignInButton.Button.interactable = true;

                    SignInText.SetActive(false);
                    SignOutText.SetActive(true);

                    LeaderboardButton.Button.interactable = true;
                    AchievementsButton.Button.interactable = true;
	            }
	            else
	            {
	            	SignInButton.Button.interactable = true;

                    SignInText.SetActive(true);
                    SignOutText.SetActive(false);

                    LeaderboardButton.Button.interactable = false;
                    AchievementsButton.Button.interactable = false;
	            }
	        }

	        // The debug line is rebuilt every frame, separately from the branch above. When the
	        // plugin is missing, the line shows whether it can be installed; otherwise it shows
	        // the display name or that the player is signed out.
	        if (!GooglePlayPlugin.IsInstalled)
			{
				DebugText.text = "GPSM not working. Fixable = " + GooglePlayPlugin.CanBeInstalled;
			}
	        else
	        {
	            if (GooglePlayPlugin.Instance.IsSignedIn)
	            {
	                DebugText.text = "Signed in: " + GooglePlayPlugin.Instance.DisplayName;
	            }
	            else
	            {
	                DebugText.text = "Signed out.";	                
	            }
	        }
        }

        private void onSignInButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (!GooglePlayPlugin.IsInstalled && GooglePlayPlugin.CanBeInstalled)
            {
            }
            else if (GooglePlayPlugin.IsInstalled)
            {
                // A signed-in player is signed out; otherwise a sign-in starts. The spinner
                // appears on a later frame, once IsSigningIn reports true.
                if (GooglePlayPlugin.Instance.IsSignedIn)
                {
                    GooglePlayPlugin.Instance.SignOut();
                }
                else
                {
                    GooglePlayPlugin.Instance.SignIn();
                }
            }
        }

        private void Update()
        {
            updateButtonState();
        }

    } // class
} // namespace
