/*
 * Shows one friend row for a given user id. When the user-info cache has an entry, it fills the
 * name, sector, power, last login and frame from it; otherwise it shows placeholders, and Update
 * retries the lookup every frame. When the cached entry has an image id, the profile picture is
 * fetched with a WWW request that Update polls and turns into a sprite. A per-user counter decides
 * whether the row is blocked: blocked rows ignore clicks, use the blocked frame, and show a
 * countdown in the last-login label. The parent subscribes to Clicked and calls OnShow and OnHide
 * to attach and detach the button handler.
 */
using System;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ChristmasEventBossFriendListEntryUI : MonoBehaviour
    {
        public Image Frame;
        public Sprite AvailableFrame;
        public Sprite BlockedFrame;
        public Text Name;
        public Text Power;
        public Text HighestSector;
        public LocalizableText LastLogin;
        public TutorialAwareButton Button;
        public Image ProfileImage;
        public Sprite DefaultSprite;
        public GameObject LoadingSpinner;
        public GameObject Highlight;

        private WWW imageRequest;
        private string userId;
        /// <summary>
        /// True while the row still waits for cached user info. Clicks are ignored during that
        /// time.
        /// </summary>
        private bool retrieveData = false;
        
        public event System.Action<string> Clicked;

        private bool isSelected;

        public string UserId
        {
            get
            {
                return userId;
            }
        }
        
        public void SetSelected(bool _val)
        {
            isSelected = _val;
            Highlight.SetActive(isSelected);
        }
        
        public void OnShow()
        {
            Button.Clicked += onButton;
        }

        private void onButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The counter is read with local time at the moment of the click, so a row that became
            // blocked after it was filled also refuses the click.
            bool isBlocked =  TransactionDBManager.Instance.Inventory.friends.friendsCounter.GetCount("useship_" + userId, DateTime.Now) > 0;
            if (null != Clicked && !retrieveData && !isBlocked)
            {
                Clicked(userId);
            }
        }

        public void OnHide()
        {
            Button.Clicked -= onButton;
            Frame.sprite = BlockedFrame;
        }

        /// <summary>
        /// Returns false and changes nothing when the cache has no entry. SetAutoRetrieveData then
        /// shows placeholders, and Update tries again later.
        /// </summary>
        private bool tryAutoFillData()
        {
            UserInfoManager.SearchUserEntry ce = UserInfoManager.Instance.GetUserInfo(userId);
            if (ce != null)
            {
                retrieveData = false;
                SetName(ce.name);
                SetHighestSector(ce.highestSector);
                SetPower(ce.power);
                SetLastLogin(ce.lastLogin);
                if (ce.fbId != null)
                {
                    SetFBId(ce.fbId);
                }
                else
                {
                    // Without an image id, any pending download is dropped, so a late reply cannot
                    // replace the default sprite.
                    if (imageRequest != null)
                    {
                        imageRequest.Dispose();
                        imageRequest = null;
                    }
                    ProfileImage.sprite = DefaultSprite;
                    ProfileImage.gameObject.SetActive(true);
                    LoadingSpinner.SetActive(false);
                }
                
                bool isBlocked =  TransactionDBManager.Instance.Inventory.friends.friendsCounter.GetCount("useship_" + userId, DateTime.Now) > 0;
                // Overrides the visibility that SetLastLogin just set. The label shows only on
                // blocked rows, where Update replaces the last-login age with a countdown.
                LastLogin.gameObject.SetActive(isBlocked);

                if(isBlocked)
                {
                    Frame.sprite = BlockedFrame;
                }
                else
                {
                    Frame.sprite = AvailableFrame;
                }
                
                return true;
            }
            return false;
        }

        public void SetAutoRetrieveData()
        {
            if (!tryAutoFillData())
            {
                retrieveData = true;
                Name.text = "???";
                HighestSector.text = "???";
                Power.text = "???";
                LastLogin.SetText("???");
                ProfileImage.gameObject.SetActive(false);
                LoadingSpinner.SetActive(true);
            }
        }
        
        /// <summary>
        /// Must be called before SetAutoRetrieveData, which looks the user up by this id.
        /// </summary>
        public void SetUserId(string _userId)
        {
            this.userId = _userId;
        }

        public void SetName(string _name)
        {
            Name.text = _name;
        }

        public void SetHighestSector(int _sector)
        {
            this.HighestSector.text = _sector.ToString();
        }

        public void SetPower(float _power)
        {
            // Rounds to one decimal: 12.34 becomes Round(123.4) = 123, then 12.3.
            float roundedPower = Mathf.Round(_power * 10f) / 10f;
            this.Power.text = roundedPower.ToString();
        }

        public void SetLastLogin(int _timestamp)
        {
            // A timestamp of zero or less hides the label. Otherwise the age against server time
            // shows in whole days from one day up and in whole hours below that: 30 hours is 1.25
            // days and shows as 1d, while 5.7 hours shows as 5h.
            if (_timestamp > 0)
            {
                this.LastLogin.gameObject.SetActive(true);
                DateTime dt = DateTimeUtil.FromUnixtime(_timestamp);
                TimeSpan difference = BrabeMexService.Instance.GetServerTime().Subtract(dt);

                if (difference.TotalDays >= 1)
                {
                    int roundedDays = (int)Math.Floor(difference.TotalDays);
                    this.LastLogin.SetText(roundedDays + "d");
                }
                else
                {
                    int roundedHours = (int)Math.Floor(difference.TotalHours);
                    this.LastLogin.SetText(roundedHours + "h");
                }
            }
            else
            {
                LastLogin.gameObject.SetActive(false);
            }
        }

        public void SetFBId(String _fbId)
        {
            // Disposing the running request first means only the image for the latest id can
            // arrive.
            if (imageRequest != null)
            {
                imageRequest.Dispose();
                imageRequest = null;
            }
            
            if (imageRequest == null)
            {
                ProfileImage.gameObject.SetActive(false);
                LoadingSpinner.gameObject.SetActive(true);
                imageRequest = new WWW(FacebookManager.GetFBImageUrl(_fbId));
            }
        }

        void Update()
        {
            if (imageRequest != null && imageRequest.isDone)
            {
                Texture2D texture = imageRequest.texture;
                if (texture != null)
                {
                    // The sprite covers the whole texture with its pivot at the centre. If the
                    // texture is null, the previous sprite stays, but the spinner is still hidden.
                    Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    ProfileImage.sprite = sprite;
                }
                LoadingSpinner.SetActive(false);
                ProfileImage.gameObject.SetActive(true);
                // Clearing the reference stops this block from running again on the next frame.
                imageRequest = null;
            }

            if (retrieveData && tryAutoFillData())
            {
                retrieveData = false;
            }

            // Runs every frame so the countdown keeps ticking. It counts down to one day after the
            // date that GetDayDateTime returns for now.
            if (!retrieveData && userId != null)
            {
                bool isBlocked =  TransactionDBManager.Instance.Inventory.friends.friendsCounter.GetCount("useship_" + userId, DateTime.Now) > 0;

                if (isBlocked)
                {
                    DateTime now = DateTime.Now;
                    DateTime midnight = DateTimeUtil.GetDayDateTime(now);
                    DateTime tomorrow = midnight.AddDays(1);
                    TimeSpan timeUntilTomorrow = tomorrow.Subtract(now);
                    LastLogin.SetText(GameUtil.TimeSpanToCountdownString(timeUntilTomorrow));
                }
            }
        }
    }
}
