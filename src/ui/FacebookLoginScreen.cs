/*
 * Shows the Facebook settings screen, whose content follows the login state. updateView toggles
 * the login, logout, picture and text objects and, when logged in but user data is missing,
 * subscribes to UserDataReceived to redraw once it arrives. The main button logs in or out: the
 * first successful login sets the FB_CONNECT key and shows a 25-crystal effect, while a failed
 * login pops the menu screen and restores normal time speed. The like button opens the page
 * through FacebookHelper, and the click catcher or back button fire the one-shot EndedCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.transaction;
using aldetor.ui;
using aldetor;

namespace aldetor.ui
{
public class FacebookLoginScreen : IScreen, IPoolingAware {

	public Button ClickCatcher;
    public Button Button;
    public Button LikeUsButton;

	public GameObject LoginFirst;
    public GameObject Login;
    public GameObject Logout;
    public Image ProfilePicture;
    public GameObject DefaultPicture;

    public GameObject SignedInText;
    public GameObject NotSignedInText;

    public GameObject LikeUsText;
    public GameObject VisitUsText;

    public Text UserName;

    public IScreen FBConflictScreen;

    private bool active = false;
    private Config config = null;


    //------------------------------------------------------------------------------
    public void onObjectReleased(GameObject _releasedObject)
    {
        // Drops a pending UserDataReceived subscription so a released screen is not redrawn.
        FacebookManager.Instance.UserDataReceived -= onUserData;
        active = false;

        // Reset
        Button.onClick.RemoveAllListeners();
        ClickCatcher.onClick.RemoveAllListeners();
        LikeUsButton.onClick.RemoveAllListeners();

        Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
    }

    //------------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Repeats the unsubscribe and unregister on destroy, in case the object is destroyed
        // without being released first.
        FacebookManager.Instance.UserDataReceived -= onUserData;
        Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
    }

    //------------------------------------------------------------------------------
    public void Reset()
    {
        active = true;
        Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
    }

    //-------------------------------------------------------------------------------------------------
    private void onBackButton()
    {
        onClickCatcher();
    }
    
    //------------------------------------------------------------------------------
    public override void Init(object _data)
    {
        config = _data as Config;
    }

    //------------------------------------------------------------------------------
    public override void Show(bool _firstTime)
    {
        updateView();

        Button.onClick.AddListener(onButtonClicked);
		ClickCatcher.onClick.AddListener(onClickCatcher);
        LikeUsButton.onClick.AddListener(onLikeButton);

    }

    //------------------------------------------------------------------------------
    private void onLikeButton()
    {
        FacebookHelper.Instance.OpenFacebokPage();
    }

    //------------------------------------------------------------------------------
    private void updateView()
    {
        bool loggedIn = FacebookManager.Instance.IsLoggedIn;

        // The FB_CONNECT key picks which of the two login prompts shows; it is set after the first
        // successful login, so LoginFirst shows until then.
        Login.SetActive(!loggedIn && TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
        LoginFirst.SetActive(!loggedIn && !TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));

        Logout.SetActive(loggedIn);
        DefaultPicture.SetActive(!loggedIn);
        // The picture stays hidden until user data is found available below.
        ProfilePicture.gameObject.SetActive(false);

        SignedInText.SetActive(loggedIn);
        NotSignedInText.SetActive(!loggedIn);

        // The FB_LIKED key swaps the like prompt for the visit prompt.
        LikeUsText.SetActive(!TutorialManager.Instance.ExistsTutorialKey("FB_LIKED"));
        VisitUsText.SetActive(TutorialManager.Instance.ExistsTutorialKey("FB_LIKED"));

        UserName.gameObject.SetActive(loggedIn);
        if (loggedIn)
        {
            if (FacebookManager.Instance.UserDataAvailable)
            {
                UserName.text = FacebookManager.Instance.UserName;
                ProfilePicture.sprite = FacebookManager.Instance.UserImage;
                ProfilePicture.gameObject.SetActive(true);
            }
            else
            {
                // When data is not ready, onUserData redraws the view once UserDataReceived fires.
                FacebookManager.Instance.UserDataReceived += onUserData;
            }
        }
    }

    //------------------------------------------------------------------------------
    private void onUserData()
    {
        // Unsubscribes before redrawing, so each subscription triggers only one redraw.
        FacebookManager.Instance.UserDataReceived -= onUserData;

        updateView();
    }

    //------------------------------------------------------------------------------
    private void onClickCatcher()
    {
        // Takes and clears the callback before calling it, so closing is reported at most once;
        // this callback takes no argument.
        if (config != null && config.EndedCallback != null)
        {
            Action callback = config.EndedCallback;
            config.EndedCallback = null;
            callback();
        }
    }
	
	//------------------------------------------------------------------------------
	private void onButtonClicked()
    { 
		if (!FacebookManager.Instance.IsLoggedIn)
        {
            // The callback checks IsLoggedIn itself because ConnectWithFacebook passes no result.
            FacebookHelper.Instance.ConnectWithFacebook(ScreenController.MenuInstance, delegate ()
            {
                if (FacebookManager.Instance.IsLoggedIn)
                {
                    // Reward for first time facebook connect
                    if (!TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"))
                    {
                        // The key is set before the reward is shown, so a later login does not
                        // reward again.
                        TutorialManager.Instance.SetTutorialKey("FB_CONNECT", true);

                        // Show premium currency
                        PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                        // The effect shows 25 crystals with an empty completion delegate and no
                        // follow-up callback.
                        rewardConfig.SetCrystals(25, delegate
                        {
                        });
                        ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, null);
                    }

                    updateView();
                }
                else
                {
                    // On a failed login the top menu screen is popped and time speed is set back
                    // to 1.
                    ScreenController.MenuInstance.PopScreen(null);

                    TimeManager.Instance.SetTimeFactor(1.0f);
                }

            });

        }
        else
        {
            // Logging out redraws at once, without waiting for any event.
            FacebookManager.Instance.LogOut();
            updateView();
        }
	}

    //---------------------------------------------------------------------------------------
    public override void FadeIn(Action _callback)
    {
        _callback();
    }

    //---------------------------------------------------------------------------------------
    public override void FadeOut(Action _callback)
    {
        _callback();
    }
    
    //---------------------------------------------------------------------------------------
    public override SerializableData Serialize()
    {
        SerializableData data = new SerializableData(1);
        return data;
    }

    //---------------------------------------------------------------------------------------
    public override void Deserialize(SerializableData _data)
    {
    }


    //---------------------------------------------------------------------------------------
    public class Config
    {
        /// <summary>
        /// Called once when the screen is dismissed, then cleared.
        /// </summary>
        public Action EndedCallback;
    }
}
}
