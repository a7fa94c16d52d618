/*
 * Shows one user row in the friends UI: name, highest sector, power, time since last login and a
 * profile picture, plus the action buttons that fit its Mode. Data is either pushed through the
 * Set* methods or, after SetUserId and SetAutoRetrieveData, pulled from UserInfoManager. In the
 * pulled case Update polls each frame until the info is cached, then fills the row and raises
 * DataUpdated. The picture comes from a WWW request that Update also polls and turns into a
 * sprite. Button clicks are forwarded as events carrying this entry, and they only reach listeners
 * between onShow and onHide, which must be called in pairs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.brabemex;
using aldetor.util;
using aldetor.transaction;

namespace aldetor.ui
{
    public class FriendEntryUI : MenuSubUI
    {
        #region datamembers

        /// <summary>
        /// Chooses which action buttons SetMode shows and whether Update keeps the gift button
        /// state fresh.
        /// </summary>
        public enum Mode
        {
            Invite,
            Friend,
            FriendDelete,
            IncomingInvite,
            OutgoingInvite
        }

        public event Action<FriendEntryUI> AddClicked;
        public event Action<FriendEntryUI> RemoveClicked;
        public event Action<FriendEntryUI> AcceptClicked;
        public event Action<FriendEntryUI> DenyClicked;
        public event Action<FriendEntryUI> GiftClicked;

        /// <summary>
        /// Raised from Update once data that was missing when SetAutoRetrieveData ran has been
        /// filled in.
        /// </summary>
        public event Action<FriendEntryUI> DataUpdated;

        public Image Image = default(Image);
        public Sprite DefaultImage = default(Sprite);
        public GameObject LoadingSpinner = default(GameObject);
        public Text Name = default(Text);
        public Text HighestSector = default(Text);
        public Text Power = default(Text);
        public LocalizableText LastLogin = default(LocalizableText);
        public TutorialAwareButton AddButton = default(TutorialAwareButton);
        public TutorialAwareButton RemoveButton = default(TutorialAwareButton);
        public TutorialAwareButton AccepButton = default(TutorialAwareButton);
        public TutorialAwareButton DenyButton = default(TutorialAwareButton);
        public TutorialAwareButton GiftButton = default(TutorialAwareButton);

        public Vector3 GiftButtonPosition { get { return GiftButton.transform.position; } }

        /// <summary>
        /// Pending picture download. Update polls it, and it is disposed when a newer request
        /// replaces it.
        /// </summary>
        private WWW imageRequest = null;
        private string userId = null;
        private Mode mode = Mode.Invite;
        /// <summary>
        /// True while SetAutoRetrieveData is waiting for UserInfoManager to have this user's info.
        /// </summary>
        private bool retrieveData = false;
        #endregion

        public string UserId {  get { return userId; } }

        /// <summary>
        /// Invite shows Add; FriendDelete and OutgoingInvite show Remove; IncomingInvite shows
        /// Accept and Deny; Friend shows Gift. Every other button is hidden.
        /// </summary>
        public void SetMode(Mode _mode)
        {
            mode = _mode;
            AddButton.gameObject.SetActive(mode == Mode.Invite);
            RemoveButton.gameObject.SetActive(mode == Mode.FriendDelete || mode == Mode.OutgoingInvite);
            AccepButton.gameObject.SetActive(mode == Mode.IncomingInvite);
            DenyButton.gameObject.SetActive(mode == Mode.IncomingInvite);
            GiftButton.gameObject.SetActive(mode == Mode.Friend);
        }

        /// <summary>
        /// Copies cached info for userId into the row and starts its picture download, or shows
        /// DefaultImage at once when there is no fbId. Returns false and changes nothing while the
        /// cache has no entry.
        /// </summary>
        private bool tryAutoFillData()
        {
            var resultData = UserInfoManager.Instance.GetUserInfo(userId);
            if(resultData != null)
            {
                retrieveData = false;
                SetName(resultData.name);
                SetHighestSector(resultData.highestSector);
                SetPower(resultData.power);
                SetLastLogin(resultData.lastLogin);

                // Drops any download still running, so it is no longer polled and cannot replace
                // the picture set below.
                if (imageRequest != null)
                {
                    imageRequest.Dispose();
                    imageRequest = null;
                }

                if (resultData.fbId != null)
                {
                    SetFBId(resultData.fbId);
                }
                else
                {
                    Image.sprite = DefaultImage;
                    Image.gameObject.SetActive(true);
                    LoadingSpinner.SetActive(false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the row now if possible. Otherwise it shows ??? placeholders and the spinner and
        /// leaves Update to retry. SetUserId must have been called first.
        /// </summary>
        public void SetAutoRetrieveData()
        {
            if (!tryAutoFillData())
            {
                retrieveData = true;

                Name.text = "???";
                HighestSector.text = "???";
                Power.text = "???";

                LastLogin.SetText("???");

                Image.gameObject.SetActive(false);
                LoadingSpinner.SetActive(true);
            }
        }

        public void SetUserId(string _userId)
        {
            userId = _userId;
        }

        public void SetName(string _name)
        {
            Name.text = _name;
        }

        public void SetHighestSector(int _sector)
        {
            HighestSector.text = _sector.ToString();
        }

        public void SetPower(float _power)
        {
            // Rounds to one decimal: 12.34 becomes 123.4, rounds to 123, and prints as 12.3.
            Power.text = (Mathf.Round(_power * 10f) / 10f).ToString();
        }

        public void SetLastLogin(int _timestamp)
        {
            // A timestamp of zero or less hides the label.
            if(_timestamp > 0)
            {
                LastLogin.gameObject.SetActive(true);
                var lastLogin = DateTimeUtil.FromUnixtime(_timestamp);

                // Age is measured against server time, not the device clock. Whole days are shown
                // once at least a day has passed, otherwise whole hours, both rounded down: 30
                // hours gives 1d and 50 minutes gives 0h.
                TimeSpan ts = BrabeMexService.Instance.GetServerTime().Subtract(lastLogin);
                if(ts.TotalDays >= 1)
                {
                    var daysAgo = (int)Math.Floor(ts.TotalDays);
                    LastLogin.SetText(daysAgo + "d");
                }
                else
                {
                    var hoursAgo = (int)Math.Floor(ts.TotalHours);
                    LastLogin.SetText(hoursAgo + "h");
                }
            }
            else
            {
                LastLogin.gameObject.SetActive(false);
            }
        }

        public void SetFBId(string _fbId)
        {
            // Only one download is kept, so a new id cancels the previous one.
            if (imageRequest != null)
            {
                imageRequest.Dispose();
                imageRequest = null;
            }

            if (imageRequest == null)
            {
                // The spinner replaces the picture until Update sees the request finish.
                Image.gameObject.SetActive(false);
                LoadingSpinner.gameObject.SetActive(true);

                imageRequest = new WWW(FacebookManager.GetFBImageUrl(_fbId));
            }
        }

        public override void onShow()
        {
            // Resets any picture left from an earlier use of this row.
            Image.sprite = DefaultImage;
            AddButton.Clicked += onAddButton;
            RemoveButton.Clicked += onRemoveButton;
            AccepButton.Clicked += onAcceptButton;
            DenyButton.Clicked += onDenyButton;
            GiftButton.Clicked += onGiftButton;
            LoadingSpinner.SetActive(false);
        }

        public override void onHide()
        {
            AddButton.Clicked -= onAddButton;
            RemoveButton.Clicked -= onRemoveButton;
            AccepButton.Clicked -= onAcceptButton;
            DenyButton.Clicked -= onDenyButton;
            GiftButton.Clicked -= onGiftButton;
        }

        /// <summary>
        /// Each click handler passes this entry, so one listener can serve many rows and read
        /// UserId from it.
        /// </summary>
        private void onGiftButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (GiftClicked != null)
            {
                GiftClicked(this);
            }
        }

        private void onAddButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (AddClicked != null)
            {
                AddClicked(this);
            }
        }

        private void onRemoveButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (RemoveClicked != null)
            {
                RemoveClicked(this);
            }
        }

        private void onAcceptButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (AcceptClicked != null)
            {
                AcceptClicked(this);
            }
        }

        private void onDenyButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (DenyClicked != null)
            {
                DenyClicked(this);
            }
        }

        void Update()
        {
            if(imageRequest != null && imageRequest.isDone)
            {
                // If the download gave no texture, the current sprite is kept. The spinner is
                // still hidden and the request cleared, so it is not polled again.
                var texture = imageRequest.texture;
                if(texture != null)
                {
                    var spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
                    Image.sprite = spr;
                }
                LoadingSpinner.SetActive(false);
                Image.gameObject.SetActive(true);
                imageRequest = null;
            }

            // tryAutoFillData already clears retrieveData on success, so DataUpdated fires once
            // per successful fill.
            if(retrieveData && tryAutoFillData())
            {
                retrieveData = false;

                if (DataUpdated != null)
                {
                    DataUpdated(this);
                }
            }

            // Recomputed every frame: the gift button is only clickable while the friends counter
            // for the key gift_ plus this user id reports zero or less at the current local time.
            if(mode == Mode.Friend && !string.IsNullOrEmpty(userId))
            {
                GiftButton.Button.interactable = TransactionDBManager.Instance.Inventory.friends.friendsCounter.GetCount("gift_" + userId, DateTime.Now) <= 0;
            }
        }
    }
}
