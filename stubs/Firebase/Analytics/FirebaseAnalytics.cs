// Stand-in for Firebase Analytics' FirebaseAnalytics: accepts the events and records their names; nothing is sent.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        // Not a Firebase member: the names of the logged events, in order, for tests.
        public static readonly List<string> LoggedEvents = new List<string>();

        public static void LogEvent(string name)
        {
            LoggedEvents.Add(name);
        }
    }
}
