// Stand-in for the AppsFlyer attribution SDK: keys, the customer id, init and rich (in-app) events. There is no
// attribution service here: the calls are accepted and nothing is sent; no install data or link comes back.
using System.Collections.Generic;

public class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setCustomerUserID(string id)
    {
    }

    public static void setAppID(string appleAppId)
    {
    }

    public static void init(string devKey)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}
