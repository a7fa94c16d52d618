/*
 * Shows one friend token gift in the mailbox: sender name, highest sector, power, token count and
 * the time left before the gift expires. SetData must run before OnShow, because OnShow reads the
 * sender from the stored data. OnShow starts the sender's Facebook picture download if the sender
 * has a Facebook id, and Update swaps in the picture when the download finishes. Update also
 * refreshes the countdown every frame. Taking a gift applies a transaction and sends HUD particles
 * out from the button.
 */
using UnityEngine;
using System;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
	public class FriendTokenGiftEntryUI : MailboxSubUI
	{
        public LocalizableText Name;
        public UnityEngine.UI.Text HighestSector;
        public UnityEngine.UI.Text Power;
        public UnityEngine.UI.Image Image;
        public Sprite DefaultImage;
        public GameObject LoadingSpinner;

        public LocalizableText Timer;
        public LocalizableText Count;

        public TutorialAwareButton Takebutton;
        public Prefetchable HudParticle;
        

        /// <summary>
        /// Non-null only while a picture download is pending; Update clears it once the download is
        /// done.
        /// </summary>
        private WWW imageRequest;
        private MailboxManager.FriendsTokenGift data;

        public void SetData( MailboxManager.FriendsTokenGift _data )
        {
            data = _data;

            UserInfoManager.SearchUserEntry userInfo = UserInfoManager.Instance.GetUserInfo(data.sender);

            Name.text = userInfo.name;
            HighestSector.text = userInfo.highestSector.ToString();
            Power.text = userInfo.power.ToString();
            Count.SetText(data.count);

            updateTime();
        }

        

        private void onTakeButton(TutorialAwareButton _tutorialAwareButton)
        {
            // Takes the whole count of the message in one transaction.
            TakeFriendGiftTransaction tr =  new TakeFriendGiftTransaction(data.MessageId, data.count);
            TransactionDBManager.Instance.ApplyTransaction(tr);

            //spawn particles
            int count = Mathf.Min(5, data.count);
            HudParticleManager.Instance.SpawnParticles(HudParticle, Takebutton.transform.position, count, HudPositionHelper.Type.GameMenuButton);
        }

        public override void OnShow()
        {
            // Disposes any earlier download so a re-shown entry starts fresh.
            if (imageRequest != null)
            {
                imageRequest.Dispose();
                imageRequest = null;
            }

            UserInfoManager.SearchUserEntry user = UserInfoManager.Instance.GetUserInfo(data.sender);

            if (!string.IsNullOrEmpty(user.fbId) && imageRequest == null)
            {
                Image.gameObject.SetActive(false);
                LoadingSpinner.gameObject.SetActive(true);

                imageRequest = new WWW(aldetor.FacebookManager.GetFBImageUrl(user.fbId));
            }
            else
            {
                // With no Facebook id, the default sprite is shown at once and no request is made.
                Image.sprite = DefaultImage;
                Image.gameObject.SetActive(true);
                LoadingSpinner.gameObject.SetActive(false);
            }

            // Removed again in OnHide, so each OnShow needs a matching OnHide.
            Takebutton.Clicked += onTakeButton;
        }

        public override void OnHide()
        {
            Takebutton.Clicked -= onTakeButton;
            imageRequest = null;
        }

        private void updateTime()
        {
            // Gifts expire seven days after their timestamp. For example, with the timestamp at
            // day 0 and server time at day 5.5, the countdown shows 1.5 days.
            DateTime expTime = data.Timestamp.AddDays(7);
            TimeSpan diff = expTime.Subtract(BrabeMexService.Instance.GetServerTime());

            Timer.text = GameUtil.TimeSpanToCountdownString(diff);
        }


        void Update()
        {
            // The button stays disabled while TransactionDBManager's MQMessages still holds this
            // message id.
            Takebutton.Button.interactable = !TransactionDBManager.Instance.MQMessages.Contains(this.data.MessageId);

            if (imageRequest != null && imageRequest.isDone)
            {
                Texture2D tex = imageRequest.texture;

                // If the download yields no texture, the previous sprite stays, but the spinner is
                // still hidden.
                if (tex != null)
                {
                    // The sprite covers the full texture with a centred pivot.
                    var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    Image.sprite = sprite;
                }
                LoadingSpinner.SetActive(false);
                Image.gameObject.SetActive(true);
                imageRequest = null;
            }

            //Update the time
            updateTime();
        }
    }
}
