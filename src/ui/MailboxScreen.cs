/*
 * Shows the mailbox as a pooled screen that lists one entry per message from MailboxManager. Reset
 * hooks the back button, the click catcher and Take All, and onObjectReleased undoes those hooks
 * and returns every entry to the pool. Show and Take All both rebuild the list through updateUI,
 * which first tears down the old entries. Closing runs the caller's ClosedCallback at most once
 * and then marks the messages as seen. Take All applies one transaction per token gift and shows a
 * reward popup with the summed tokens.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using aldetor;
using aldetor.ui;
using aldetor.transaction;

namespace aldetor.ui
{
	public class MailboxScreen : IScreen, IPoolingAware
	{
		public class Config
		{
            /// <summary>
            /// Invoked once when the screen is dismissed, through either the click catcher or the
            /// back button.
            /// </summary>
            public Action ClosedCallback;
			
		}

		public Button ClickCatcher;
		
		public Transform Content;

        public TutorialAwareButton TakeAllButton;

        [Header("Prefabs")]
		public Prefetchable EmptyPlaceholder;
		public Prefetchable FriendTokenGift;
        public Prefetchable FriendRequest;
		

		private Config config;
		static Action vo;
		public void onObjectReleased(GameObject _releasedObject)
		{	
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			
			ClickCatcher.onClick.RemoveAllListeners();
            TakeAllButton.Clicked -= onTakeAll;

            cleanupMessageUIs();
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.AddListener(onClickCatcher);

            TakeAllButton.Clicked += onTakeAll;
		}

        private void onTakeAll(TutorialAwareButton _obj)
        {
            List<MailboxManager.MailboxObj> msgs = MailboxManager.Instance.Messages;

            int tokensTaken = 0;
            // For example, gifts of 3 and 4 tokens give tokensTaken 7, which is then shown in one
            // reward popup.
            if (msgs.Count > 0)
            {
                for (int x = 0; x < msgs.Count; x++)
                {
                    MailboxManager.MailboxObj msg = msgs[x];
                    // Uses an exact type match, so only messages whose runtime type is exactly
                    // FriendsTokenGift are taken.
                    if (msg.GetType() == typeof(MailboxManager.FriendsTokenGift))
                    {
                        MailboxManager.FriendsTokenGift data = msg as MailboxManager.FriendsTokenGift;
                        if (msgs != null)
                        {
                            TakeFriendGiftTransaction tr = new TakeFriendGiftTransaction(data.MessageId, data.count);
                            TransactionDBManager.Instance.ApplyTransaction(tr);

                            tokensTaken += data.count;
                        }
                    }
                }
            }

            if (tokensTaken > 0)
            {
                //show reward pop up
                PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig(); 
                rewardConfig.Intro = PremiumRewardScreen.IntroType.GenericReward;
                rewardConfig.SetItem(WalletManager.ConsumableItemType.Friend_Token, tokensTaken, () => { });

                ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, null);
            }

            // Rebuilds the list so it reflects the messages after the transactions.
            updateUI();
        }

        private void onClickCatcher()
		{
			if(config != null && config.ClosedCallback != null)
			{
				// Clears the callback before calling it, so a second click or back press does
				// nothing; messages are marked seen only on that first close.
				Action tmp = config.ClosedCallback;
				config.ClosedCallback = null;
                tmp();
                MailboxManager.Instance.MarkMessagesSeen();
            }
		}
		
		private void onBackButton()
		{
            onClickCatcher();
		}

		public override void Init(object _data)
		{
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
            updateUI();
		}

        private void updateUI()
        {
            // Clears the old entries first so a rebuild never duplicates rows.
            cleanupMessageUIs();

            List<MailboxManager.MailboxObj> msgs = MailboxManager.Instance.Messages;

            // Counts only token gifts, so it gates Take All. For example, two gifts and one
            // request give 2, while requests alone give 0 and disable the button.
            int msgCount = 0;
            if (msgs.Count > 0) {
                for (int x = 0; x < msgs.Count; x++)
                {
                    MailboxManager.MailboxObj msg = msgs[x];
                    // Exact type matches here too; messages of any other type get no row.
                    if (msg.GetType() == typeof(MailboxManager.FriendsTokenGift))
                    {
                        GameObject entryObj = PooledObjectManager.Instance.GetObject(FriendTokenGift);
                        entryObj.transform.SetParent(Content, false);
                        entryObj.transform.SetAsLastSibling();

                        FriendTokenGiftEntryUI entry = entryObj.GetComponent<FriendTokenGiftEntryUI>();

                        if (entry != null)
                        {
                            entry.SetData(msg as MailboxManager.FriendsTokenGift);
                            entry.OnShow();

                            // cleanupMessageUIs unsubscribes this again before the entry goes back
                            // to the pool.
                            entry.MessageProcessed += onMessageProcessed;
                        }

                        messageUis.Add(entryObj);

                        msgCount++;
                    } else if (msg.GetType() == typeof(MailboxManager.FriendRequest))
                    {
                        GameObject entryObj = PooledObjectManager.Instance.GetObject(FriendRequest);
                        entryObj.transform.SetParent(Content, false);
                        entryObj.transform.SetAsLastSibling();

                        FriendRequestEntryUI entry = entryObj.GetComponent<FriendRequestEntryUI>();

                        if (entry != null)
                        {
                            entry.SetData(msg as MailboxManager.FriendRequest);
                            entry.OnShow();

                            entry.MessageProcessed += onMessageProcessed;
                        }

                        messageUis.Add(entryObj);




                    }



                }
            } else
            {
                //Nothing here :-(
                GameObject entryObj = PooledObjectManager.Instance.GetObject(EmptyPlaceholder);
                entryObj.transform.SetParent(Content, false);
                entryObj.transform.SetAsLastSibling();
                messageUis.Add(entryObj);
            }

            TakeAllButton.Button.interactable = msgCount > 0;
        }


        /// <summary>
        /// Tracks every pooled object this screen placed under Content, including the placeholder,
        /// so they can all be released.
        /// </summary>
        private List<GameObject> messageUis = new List<GameObject>();
        private void cleanupMessageUIs()
        {
            for(int x = 0; x < messageUis.Count; x++)
            {
                GameObject uiObj = messageUis[x];
                MailboxSubUI entry = uiObj.GetComponent<MailboxSubUI>();

                // The placeholder may carry no MailboxSubUI; it is released without OnHide.
                if (entry != null)
                {
                    entry.OnHide();

                    entry.MessageProcessed -= onMessageProcessed;
                }

                PooledObjectManager.Instance.ReleaseObject(uiObj);
            }

            messageUis.Clear();
        }

        private void onMessageProcessed(string _msgId)
        {
        }


        /// <summary>
        /// No animation: the callback runs immediately, and FadeOut does the same.
        /// </summary>
        public override void FadeIn(Action _callback)
		{
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			return new global::aldetor.SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
