/*
 * Base class for mailbox rows: the parent screen calls OnShow and OnHide, and subclasses report
 * handled messages through MessageProcessed.
 */
using UnityEngine;
using System;

namespace aldetor.ui
{
	public abstract class MailboxSubUI : MonoBehaviour
	{
        public event Action<string >MessageProcessed;

        public abstract void OnShow();
        public abstract void OnHide();

        protected void notifyMessageProcessed( string _msgId )
        {
            if (MessageProcessed != null)
                MessageProcessed(_msgId);
        }

    }
}
