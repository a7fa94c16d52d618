/*
 * Routes notification scheduling and cancellation by runtime platform. On Android, both call
 * static methods of a Java helper class through AndroidJavaClass. On platforms other than Android
 * and iPhone, nothing is called. NotificationAllowed is the inverse of the settings flag that
 * disables notifications.
 */
using UnityEngine;

namespace aldetor.util
{
    public class NotificationUtil : MonoBehaviour
    {
        public static void RegisterForNoticiations()
        {
        }

        /// <summary>
        /// _seconds is the delay, passed through unchanged; _id reaches only the Android call.
        /// </summary>
        public static void ScheduleNotification(int _seconds, int _id, string _title, string _text)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                ScheduleNotification_Android(_seconds, _id, _title, _text);
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                ScheduleNotification_Ios(_seconds, _title, _text);
            }
        }

        private static void ScheduleNotification_Android(int _seconds, int _id, string _title, string _text)
        {
            // A new Java class proxy is made on every call, and the arguments go to the static
            // method as delay, id, title, text.
            AndroidJavaClass jc = new AndroidJavaClass("com.altavo.notifications.NotificationHelper");
            jc.CallStatic("ScheduleNotification", _seconds, _id, _title, _text);
        }
        
        private static void ScheduleNotification_Ios(int _seconds, string _title, string _text)
        {
        }

        public static bool NotificationAllowed
        {
            get { return !SettingsManager.DisabledNotifications; }
        }

        public static void CancelAllNotifications()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CancelAllNotifications_Android();
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                CancelAllNotifications_Ios();
            }
        }
        
        private static void CancelAllNotifications_Android()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.altavo.notifications.NotificationHelper");
            jc.CallStatic("CancelAllNotifications");
        }
        
        private static void CancelAllNotifications_Ios()
        {
        }
    }
}
