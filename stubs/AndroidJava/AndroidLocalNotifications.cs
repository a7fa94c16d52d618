// Not a Unity type: the record kept by the stand-in for the game's Java notification helper
// (com.altavo.notifications.NotificationHelper). Nothing is shown; tests read what was scheduled and cancelled.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class AndroidLocalNotifications
    {
        public class Notification
        {
            public int Seconds;
            public int Id;
            public string Title;
            public string Text;
        }

        // Every ScheduleNotification call, in order.
        public static readonly List<Notification> Scheduled = new List<Notification>();

        // The notifications scheduled since the last CancelAllNotifications: what the device would still show.
        public static readonly List<Notification> Pending = new List<Notification>();

        // How often CancelAllNotifications was called.
        public static int CancelAllCount { get; private set; }

        public static void Reset()
        {
            Scheduled.Clear();
            Pending.Clear();
            CancelAllCount = 0;
        }

        internal static void Schedule(int seconds, int id, string title, string text)
        {
            Notification notification = new Notification();
            notification.Seconds = seconds;
            notification.Id = id;
            notification.Title = title;
            notification.Text = text;
            Scheduled.Add(notification);
            Pending.Add(notification);
        }

        internal static void CancelAll()
        {
            Pending.Clear();
            CancelAllCount++;
        }
    }
}
