// Stand-in for the Facebook SDK (namespace Facebook.Unity) as the game's FacebookManager calls it: init, app activation,
// log in and out, the signed-in user, app events and user properties. There is no Facebook here: the player is never
// signed in unless a test gives the stand-in an account (StandInSetAccount) and the game then logs in; app events are
// recorded and printed, user properties accepted; nothing is sent.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        private static bool isInitialized;
        private static bool isLoggedIn;
        private static string accountToken;
        private static string accountUserId;
        private static string accountUserName;

        public static bool IsInitialized
        {
            get { return isInitialized; }
        }

        public static bool IsLoggedIn
        {
            get { return isLoggedIn; }
        }

        // The signed-in user's access token, id and name; null while not signed in.
        public static string AccessToken
        {
            get { return isLoggedIn ? accountToken : null; }
        }

        public static string UserId
        {
            get { return isLoggedIn ? accountUserId : null; }
        }

        public static string UserName
        {
            get { return isLoggedIn ? accountUserName : null; }
        }

        // Completes at once.
        public static void Init(Action onInitComplete)
        {
            isInitialized = true;
            onInitComplete();
        }

        public static void ActivateApp()
        {
        }

        // Answers at once: true (signed in) with the account a test has set, else false (the player cancelled).
        public static void LogIn(Action<bool> callback)
        {
            isLoggedIn = accountToken != null;
            callback(isLoggedIn);
        }

        public static void LogOut()
        {
            isLoggedIn = false;
        }

        // Not a Facebook member: the names of the logged app events, in order, for tests.
        public static readonly List<string> LoggedEvents = new List<string>();

        // Recorded and printed; nothing is sent.
        public static void LogAppEvent(string eventName, float? valueToSum, Dictionary<string, object> parameters)
        {
            LoggedEvents.Add(eventName);
            Console.WriteLine("Facebook stand-in: app event " + eventName);
        }

        public static void UpdateUserProperties(Dictionary<string, object> properties)
        {
        }

        // Not a Facebook member: the account a log-in signs in with (token null: no account, log-ins are cancelled).
        // Does not sign in by itself.
        public static void StandInSetAccount(string token, string userId, string userName)
        {
            accountToken = token;
            accountUserId = userId;
            accountUserName = userName;
        }

        // Not a Facebook member: back to the start (not initialized, not signed in, no account).
        public static void StandInReset()
        {
            isInitialized = false;
            isLoggedIn = false;
            accountToken = null;
            accountUserId = null;
            accountUserName = null;
        }
    }
}
