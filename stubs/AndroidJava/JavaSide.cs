// Not a Unity type: the Java side behind the AndroidJavaClass/AndroidJavaObject stand-ins, for the Java plugins the
// game names. The local notification helper records what it is asked (AndroidLocalNotifications); there is no install
// referrer; Google Play answers not installed, not connected and not signed in; AppLovin purchase tracking is accepted;
// UnityPlayer.currentActivity is an object. Any other class, method or field answers its default value (an object
// result is an empty object, whose own calls answer defaults too) and is logged.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Routes each call by joining the class and member name into one key and matching it against
    /// the plugin members it knows; every miss goes to unknown, which picks its answer from the
    /// type the caller expects.
    /// </summary>
    internal static class JavaSide
    {
        private const string NotificationHelper = "com.altavo.notifications.NotificationHelper";
        private const string InstallReferrerUtil = "com.altavo.branchsupport.InstallReferrerUtil";
        private const string UnityPlayer = "com.unity3d.player.UnityPlayer";
        private const string GooglePlayPlugin = "com.aldetorgames.gplaysupport.GooglePlayPlugin";
        private const string GPlayUtil = "com.aldetorgames.gplaysupport.GPlayUtil";
        private const string AppLovinTracking = "com.aldetorgames.branchsupport.AppLovinTracking";

        private static readonly AndroidJavaObject currentActivity = new AndroidJavaObject("android.app.Activity");
        private static readonly AndroidJavaObject googlePlayPlugin = new AndroidJavaObject(GooglePlayPlugin);

        internal static object CallStatic(string className, string methodName, object[] args, Type returnType)
        {
            switch (className + "." + methodName)
            {
                case NotificationHelper + ".ScheduleNotification":
                    AndroidLocalNotifications.Schedule(Convert.ToInt32(args[0]), Convert.ToInt32(args[1]), (string)args[2], (string)args[3]);
                    return null;
                case NotificationHelper + ".CancelAllNotifications":
                    AndroidLocalNotifications.CancelAll();
                    return null;
                case InstallReferrerUtil + ".HasReferrer":
                    return false;
                case InstallReferrerUtil + ".GetReferrer":
                    return null;
                case GooglePlayPlugin + ".GetInstance":
                    return googlePlayPlugin;
                case GPlayUtil + ".IsGooglePlayInstalled":
                case GPlayUtil + ".CanGooglePlayBeInstalled":
                    return false;
                case GPlayUtil + ".FixGooglePlay":
                case AppLovinTracking + ".TrackPurchase":
                    return null;
            }
            return unknown(className + "." + methodName + "(" + string.Join(", ", args) + ")", returnType);
        }

        internal static object GetStatic(string className, string fieldName, Type fieldType)
        {
            if (className == UnityPlayer && fieldName == "currentActivity")
            {
                return currentActivity;
            }
            return unknown(className + "." + fieldName, fieldType);
        }

        internal static object Call(AndroidJavaObject target, string methodName, object[] args, Type returnType)
        {
            if (target.javaClass == GooglePlayPlugin)
            {
                switch (methodName)
                {
                    case "IsConnected":
                    case "IsConnecting":
                    case "IsSignedIn":
                    case "IsSigningIn":
                        return false;
                    case "GetIdToken":
                    case "GetName":
                        return null;
                    case "SetUnityReceiverObject":
                    case "SetWebClientId":
                    case "Connect":
                    case "SignIn":
                    case "SignInSilent":
                    case "SignOut":
                    case "SubmitLeaderboard":
                    case "ShowLeaderboards":
                    case "UnlockAchievement":
                    case "ShowAchievements":
                        return null;
                }
            }
            return unknown(target.javaClass + "." + methodName + "(" + string.Join(", ", args) + ")", returnType);
        }

        internal static object Get(AndroidJavaObject target, string fieldName, Type fieldType)
        {
            return unknown(target.javaClass + "." + fieldName, fieldType);
        }

        /// <summary>
        /// A missing Java class, method or field is only logged here and answered with a default,
        /// unlike Unity, which throws AndroidJavaException for a Java member it cannot find.
        /// </summary>
        private static object unknown(string member, Type type)
        {
            Debug.Log("AndroidJava stand-in: no Java side for " + member + ", answering the default value");
            if (type == typeof(void))
            {
                return null;
            }
            if (type == typeof(AndroidJavaObject))
            {
                return new AndroidJavaObject("<object from " + member + ">");
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
