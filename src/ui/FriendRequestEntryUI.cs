/*
 * Shows one incoming friend request in the mailbox: sender name, highest sector and power come
 * from UserInfoManager, a profile picture is downloaded when the sender has an fbId, and a
 * countdown shows the time left before the request lapses. SetData fills the row and resets it to
 * the undecided state, and OnShow and OnHide attach and detach the button handlers, so both
 * SetData and OnShow must run before a click can act. Accept and Deny switch the row's visuals at
 * once and hand the answer to TransactionDBManager as a transaction. Update polls the image
 * download and refreshes the timer every frame.
 */
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class FriendRequestEntryUI : MailboxSubUI
    {
        /// <summary>
        /// Unknown shows both buttons; Accepted and Denied hide them and show their matching result
        /// object instead (see setMode).
        /// </summary>
        public enum Mode
        {
            Unknown,
            Accepted,
            Denied
        }

        public Image Image;
        public Sprite DefaultImage;
        public GameObject LoadingSpinner;

        public Text Name;
        public Text HighestSector;
        public Text Power;

        public TutorialAwareButton AccepButton;
        public TutorialAwareButton DenyButton;

        public GameObject AcceptedUI;
        public GameObject DeniedUI;

        public LocalizableText Timer;

        public IScreen MaxFriends;

        public event System.Action<FriendEntryUI> AcceptClicked;
        public event System.Action<FriendEntryUI> DenyClicked;

        /// <summary>
        /// Pending profile picture download, null when none is running; Update clears it once done,
        /// and SetData disposes an unfinished one so a late picture from an earlier request cannot
        /// land on a reused row.
        /// </summary>
        private WWW imageRequest;

        private string userId;
        public string UserId { get { return this.userId; } }

        private bool retrieveData = false;

        private MailboxManager.FriendRequest data;

        private Mode mode;

        public void SetData(MailboxManager.FriendRequest _data)
        {
            if (this.imageRequest != null)
            {
                this.imageRequest.Dispose();
                this.imageRequest = null;
            }

            this.data = _data;

            UserInfoManager.SearchUserEntry userEntry = UserInfoManager.Instance.GetUserInfo(this.data.sender);

            this.Name.text = userEntry.name;
            this.HighestSector.text = userEntry.highestSector.ToString();
            this.Power.text = userEntry.power.ToString();

            // Without an fbId the default sprite shows at once and the spinner stays hidden; with
            // one, the image stays hidden behind the spinner until Update sees the download
            // finish.
            if (!string.IsNullOrEmpty(userEntry.fbId) && this.imageRequest == null)
            {
                Image.gameObject.SetActive(false);
                LoadingSpinner.gameObject.SetActive(true);
                this.imageRequest = new WWW(FacebookManager.GetFBImageUrl(userEntry.fbId));
            }
            else
            {
                Image.sprite = this.DefaultImage;
                Image.gameObject.SetActive(true);
                LoadingSpinner.gameObject.SetActive(false);
            }

            // The countdown is set right away so the row does not wait for the first Update to
            // show it.
            this.updateTime();

            // A reused row starts undecided again, with both buttons visible.
            this.setMode(Mode.Unknown);
        }

        private void setMode(Mode _mode)
        {
            this.mode = _mode;

            this.AccepButton.gameObject.SetActive(this.mode == Mode.Unknown);
            this.DenyButton.gameObject.SetActive(this.mode == Mode.Unknown);

            this.AcceptedUI.SetActive(this.mode == Mode.Accepted);
            this.DeniedUI.SetActive(this.mode == Mode.Denied);
        }

        public override void OnShow()
        {
            this.Image.sprite = this.DefaultImage;
            this.AccepButton.Clicked += this.onAcceptButton;
            this.DenyButton.Clicked += this.onDenyButton;
        }

        public override void OnHide()
        {
            this.AccepButton.Clicked -= this.onAcceptButton;
            this.DenyButton.Clicked -= this.onDenyButton;
        }

        private void onAcceptButton(TutorialAwareButton _tutorialAwareButton)
        {
            // Outgoing requests count toward the cap as well: with 48 friends, 2 outgoing requests
            // and MaxFriends 50, the sum 50 reaches the limit, so the MaxFriends overlay is shown
            // and the row stays undecided.
            int currentTotalFriends = transaction.TransactionDBManager.Instance.Inventory.friends.FriendsCount +
                                      transaction.TransactionDBManager.Instance.Inventory.friends.OutgoingRequestCount;
            int maxFriends = aldetor.config.GlobalConfig.Instance.FriendsConfig.MaxFriends;
            if (currentTotalFriends >= maxFriends)
            {
                // When the row has no parent IScreen, no overlay is pushed and the click has no
                // effect.
                IScreen parentScreen = base.GetComponentInParent<IScreen>();
                if (parentScreen != null)
                {
                    GenericWarningOverlay.Config maxFriendsConfig = new GenericWarningOverlay.Config();
                    maxFriendsConfig.ClosedCallback = () =>
                    {
                        parentScreen.ScreenController.PopOverlay(null);
                    };
                    parentScreen.ScreenController.PushOverlay(this.MaxFriends, maxFriendsConfig);
                }
            }
            else
            {
                // The row shows Accepted before the transaction is applied, without waiting for
                // any result from it.
                this.setMode(Mode.Accepted);

                AcceptFriendInviteTransaction_v2 transaction = new AcceptFriendInviteTransaction_v2(this.data.sender, this.data.MessageId);
                TransactionDBManager.Instance.ApplyTransaction(transaction);
            }
        }

        private void onDenyButton(TutorialAwareButton _tutorialAwareButton)
        {
            this.setMode(Mode.Denied);

            DenyFriendInviteTransaction_v2 transaction = new DenyFriendInviteTransaction_v2(this.data.sender, this.data.MessageId);
            TransactionDBManager.Instance.ApplyTransaction(transaction);
        }

        private void updateTime()
        {
            // A request lapses seven days after its Timestamp: sent at server time T and viewed at
            // T plus 2 days, 5 days remain. After that the span is negative and goes to the
            // formatter as is.
            System.TimeSpan leftToLive = this.data.Timestamp.AddDays(7).Subtract(BrabeMexService.Instance.GetServerTime());

            this.Timer.text = util.GameUtil.TimeSpanToCountdownString(leftToLive);
        }

        void Update()
        {
            if (this.imageRequest != null && this.imageRequest.isDone)
            {
                Texture2D texture = this.imageRequest.texture;

                // When texture is null the spinner is still hidden, and Image keeps the sprite it
                // already has.
                if (texture != null)
                {
                    // The sprite covers the whole texture, with its pivot at the centre.
                    Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    this.Image.sprite = sprite;
                }

                this.LoadingSpinner.SetActive(false);
                Image.gameObject.SetActive(true);

                // Clearing the request ends the polling for this row.
                this.imageRequest = null;
            }

            this.updateTime();
        }
    }
}
