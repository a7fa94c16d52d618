/*
 * Options-menu panel for the Facebook account. It has a login button that switches between logging
 * in and logging out, a like button that opens the page, and views that show the signed-in user's
 * name and picture or a default placeholder. onShow subscribes the buttons once, guarded by
 * eventsRegistered, and then refreshes through updateUI; onHide unsubscribes them. Update polls
 * FacebookManager every frame, so a profile image that arrives after login still replaces the
 * placeholder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class OptionsFacebookUI : MenuSubUI
    {

        public Image UserImage;
        public GameObject DefaultImage;
        public GameObject SignedInGroup;
        public Text UserName;
        public GameObject NotSignedInGroup;

        public TutorialAwareButton LoginButton;
        public GameObject LoginText;
        public GameObject LogoutText;

        public TutorialAwareButton LikeButton;
        public GameObject LikeUsText;
        public GameObject VisitUsText;

        /// <summary>
        /// Keeps onShow from subscribing twice when it runs again without an onHide in between;
        /// onHide sets it back to false.
        /// </summary>
        private bool eventsRegistered;

        public override void onShow()
        {
            if (!eventsRegistered)
            {
                LoginButton.Clicked += onLoginButton;
                LikeButton.Clicked += onLikeButton;
                eventsRegistered = true;
                
            }
            updateUI();
        }

        public override void onHide()
        {
            LoginButton.Clicked -= onLoginButton;
            LikeButton.Clicked -= onLikeButton;
            eventsRegistered = false;
        }

        private void onLikeButton(TutorialAwareButton _tutorialAwareButton)
        {
            // Refreshes the panel after opening the page. The like/visit label follows whether the
            // FB_LIKED tutorial key exists at that moment.
            FacebookHelper.Instance.OpenFacebokPage(true);
            updateUI();
        }

        private void onLoginButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (FacebookManager.Instance.IsLoggedIn)
            {
                FacebookManager.Instance.LogOut();
                updateUI();
            }
            else
            {
                // Login needs the screen controller of the enclosing screen. ConnectWithFacebook
                // receives it along with a callback that refreshes this panel when the attempt
                // finishes.
                var parentScreen = gameObject.GetComponentInParent<IScreen>();
                FacebookHelper.Instance.ConnectWithFacebook(parentScreen.ScreenController, () =>
                {
                    updateUI();
                });
            }
        }

        private void updateUI()
        {
            if (FacebookManager.Instance.IsLoggedIn)
            {
                LoginText.SetActive(false);
                LogoutText.SetActive(true);
                // If the picture has not loaded yet, the placeholder is left as it is and Update
                // swaps the image in later.
                if (FacebookManager.Instance.UserImage != null)
                {
                    DefaultImage.SetActive(false);
                    UserImage.sprite = FacebookManager.Instance.UserImage;
                    UserImage.gameObject.SetActive(true);
                }

                SignedInGroup.SetActive(true);
                UserName.text = FacebookManager.Instance.UserName;
                NotSignedInGroup.SetActive(false);

            }

            else
            {
                LoginText.SetActive(true);
                LogoutText.SetActive(false);
                
                DefaultImage.SetActive(true);
                UserImage.gameObject.SetActive(false);

                SignedInGroup.SetActive(false);
                NotSignedInGroup.SetActive(true);
            }
            // Exactly one of the two labels is active: the like-us text until the FB_LIKED
            // tutorial key exists, and the visit-us text after that.
            LikeUsText.SetActive(!TutorialManager.Instance.ExistsTutorialKey("FB_LIKED"));
            VisitUsText.SetActive(TutorialManager.Instance.ExistsTutorialKey("FB_LIKED"));
        }

        private void Update()
        {
            // The image swap is retried only while the user image is hidden. The name, by
            // contrast, is rewritten every frame whether or not the player is logged in.
            if (UserImage.isActiveAndEnabled == false)
            {
                if (FacebookManager.Instance.IsLoggedIn)
                {
                    if (FacebookManager.Instance.UserImage != null)
                    {
                        DefaultImage.SetActive(false);
                        UserImage.sprite = FacebookManager.Instance.UserImage;
                        UserImage.gameObject.SetActive(true);
                    }
                }
            }
            UserName.text = FacebookManager.Instance.UserName;

        }
    }
}
