/*
 * Manages the notification strip. Each NotificationType gets at most one icon, cloned from its
 * template field into Content and tracked in activeNotifications. Event notifications are supplied
 * by callers and tracked by string id in a separate dictionary. Icon clicks go to
 * NotificationClicked listeners and are also sent as a NotificationEvent on the EventBus. Removing
 * a typed notification destroys its clone, whereas removing an event notification only detaches it
 * and hands it back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using aldetor.eventbus;

namespace aldetor.ui
{
    public class NotificationsPanelUI : MonoBehaviour
    {
        /// <summary>
        /// Values without a template branch in AddNotification, such as SilverMine1PopUp, never get
        /// an icon.
        /// </summary>
        public enum NotificationType
        {
            SyncNotification,
            AdminMessageNotification,
            FacebookNotification,
            InfoNotification,
            DailyRaffleNotification,
            TutorialNotification,
            FreeCrystalNotification,
            RaffleWheel,
            Mailbox,
            NewVersionDetected,
            SilverMine1PopUp,
        }

        public Transform Content;

        /// <summary>
        /// Templates that AddNotification clones; the templates themselves are never parented or
        /// tracked here.
        /// </summary>
        public NotificationIconUI SyncIcon;
        public NotificationIconUI AdminMsgIcon;
        public NotificationIconUI FacebookIcon;
        public NotificationIconUI InfoIcon;
        public NotificationIconUI DailyRaffleIcon;
        public NotificationIconUI RaffleWheelIcon;
        public NotificationIconUI TutorialIcon;
        public NotificationIconUI FreeCrystalIcon;
        public NotificationIconUI FreeCrystalIcon2;
        public NotificationIconUI Mailbox;
        public NotificationIconUI NewVersionIcon;

        public event System.Action<NotificationType> NotificationClicked;

        /// <summary>
        /// Holds only clones created by AddNotification, at most one per type; its keys are what
        /// NotificationActive reports.
        /// </summary>
        private Dictionary<NotificationType, NotificationIconUI> activeNotifications = new Dictionary<NotificationType, NotificationIconUI>();


        /// <summary>
        /// Event notification objects held by this panel while registered, keyed by a caller-chosen
        /// id.
        /// </summary>
        private Dictionary <string, EventNotificationUI> eventNotifications = new Dictionary<string, EventNotificationUI>();

        public bool NotificationActive(NotificationType _type)
        {
            return activeNotifications.ContainsKey(_type);
        }

        /// <summary>
        /// Does nothing if the type is already active. Otherwise the matching template is
        /// instantiated at the origin and then reparented with worldPositionStays false, so the
        /// layout under Content decides where it ends up.
        /// </summary>
        public void AddNotification(NotificationType _type, bool _animated = true)
        {
            if (!activeNotifications.ContainsKey(_type))
            {
                NotificationIconUI notificationUI = null;

                // The branches are separate ifs, but each tests a different value, so at most one
                // of them runs.
                if (_type == NotificationType.AdminMessageNotification)
                {
                    var newIcon = Object.Instantiate(AdminMsgIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.SyncNotification)
                {
                    var newIcon = Object.Instantiate(SyncIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.FacebookNotification)
                {
                    var newIcon = Object.Instantiate(FacebookIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.InfoNotification)
                {
                    var newIcon = Object.Instantiate(InfoIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.DailyRaffleNotification)
                {
                    var newIcon = Object.Instantiate(DailyRaffleIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.TutorialNotification)
                {
                    var newIcon = Object.Instantiate(TutorialIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.FreeCrystalNotification)
                {
                    // FreeCrystalNotification clones FreeCrystalIcon2, not FreeCrystalIcon.
                    var newIcon = Object.Instantiate(FreeCrystalIcon2.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.RaffleWheel)
                {
                    var newIcon = Object.Instantiate(RaffleWheelIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.Mailbox)
                {
                    var newIcon = Object.Instantiate(Mailbox.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                if (_type == NotificationType.NewVersionDetected)
                {
                    var newIcon = Object.Instantiate(NewVersionIcon.gameObject, Vector3.zero, Quaternion.identity);
                    notificationUI = newIcon.GetComponent<NotificationIconUI>();
                }

                // A type with no branch leaves notificationUI null, so nothing is recorded, and a
                // later call for that type tries again.
                if (notificationUI != null)
                {
                    notificationUI.transform.SetParent(Content, false);
                    notificationUI.Clicked += onNotificationClicked;

                    // Passing false stops and rewinds the clip, so the icon appears without
                    // animation.
                    notificationUI.SetAnimationState(_animated);

                    activeNotifications.Add(_type, notificationUI);
                }
            }
        }

        /// <summary>
        /// Ignored for inactive types, so a count set before AddNotification is lost.
        /// </summary>
        public void SetCount(NotificationType _type, int _count)
        {
            if (activeNotifications.ContainsKey(_type))
            {
                NotificationIconUI notificationUI = activeNotifications[_type];
                notificationUI.SetCount(_count);
            }
        }

        /// <summary>
        /// Listeners on NotificationClicked run before the EventBus message is sent.
        /// </summary>
        private void onNotificationClicked(NotificationType _notificationType)
        {
            if (NotificationClicked != null)
                NotificationClicked(_notificationType);

            NotificationEvent e = new NotificationEvent();
            e.Notification = _notificationType;

            EventBus.Instance.Send(e);
        }

        public void RemoveNotification(NotificationType _type)
        {
            if (activeNotifications.ContainsKey(_type))
            {
                NotificationIconUI notificationUI = activeNotifications[_type];
                // Only the clone is destroyed, and its click events end with it; the template
                // field stays for later AddNotification calls.
                Object.Destroy(notificationUI.gameObject);
                activeNotifications.Remove(_type);
            }
        }

        public bool HasEventNotification(string _id)
        {
            return eventNotifications.ContainsKey(_id);
        }

        /// <summary>
        /// A duplicate id is ignored and the object passed in is left unparented, so the caller
        /// keeps it. A new entry is placed first in Content, ahead of all existing children.
        /// </summary>
        public void AddEventNotificationUI(string _id, EventNotificationUI _uiObject)
        {
            if (!eventNotifications.ContainsKey(_id))
            {
                _uiObject.transform.SetParent(Content, false);
                _uiObject.transform.SetAsFirstSibling();
                eventNotifications.Add(_id, _uiObject);
            }
        }

        public EventNotificationUI GetEventNotification(string _id)
        {
            if (eventNotifications.ContainsKey(_id))
            {
                return eventNotifications[_id];
            }
            return null;
        }

        /// <summary>
        /// Detaches the object from Content without destroying it and returns it, or returns null
        /// for an unknown id; from then on the caller owns it.
        /// </summary>
        public EventNotificationUI RemoveEventNotification(string _id)
        {
            if (eventNotifications.ContainsKey(_id))
            {
                var btn =  eventNotifications[_id];
                btn.transform.SetParent(null);
                eventNotifications.Remove(_id);
                return btn;
            }

            return null;
        }
    }
}
