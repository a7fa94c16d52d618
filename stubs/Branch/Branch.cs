// Stand-in for the Branch deep-link SDK's entry point: the session that hands the game the link it was opened with, and
// link sharing. There is no link service here: no link arrives unless a test hands one in (StandInOpenLink), and
// nothing is shared.
using System;
using System.Collections.Generic;

public class Branch
{
    private static Action<BranchUniversalObject, BranchLinkProperties, string> sessionCallback;
    private static BranchUniversalObject pendingObject;
    private static BranchLinkProperties pendingProperties;

    // The callback gets a link only when one is opened (see StandInOpenLink); without one it is not called.
    public static void initSession(Action<BranchUniversalObject, BranchLinkProperties, string> callback)
    {
        sessionCallback = callback;
        if (pendingObject != null)
        {
            deliver();
        }
    }

    // There is no share sheet: the request is printed and the callback answers at once with no parameters and an error.
    public static void shareLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string message,
        Action<Dictionary<string, object>, string> callback)
    {
        Console.WriteLine("Branch stand-in: shareLink " + universalObject.canonicalIdentifier + " (" + linkProperties.feature + "): not available");
        callback(null, "Sharing is not available");
    }

    // Not a Branch member: the app is opened with this link. It goes to the session callback at once, or, before
    // initSession, when the session starts (the link the app was launched with).
    public static void StandInOpenLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
    {
        pendingObject = universalObject;
        pendingProperties = linkProperties ?? new BranchLinkProperties();
        if (sessionCallback != null)
        {
            deliver();
        }
    }

    // Not a Branch member: forgets the session callback and any link not yet delivered.
    public static void StandInReset()
    {
        sessionCallback = null;
        pendingObject = null;
        pendingProperties = null;
    }

    private static void deliver()
    {
        BranchUniversalObject universalObject = pendingObject;
        BranchLinkProperties linkProperties = pendingProperties;
        pendingObject = null;
        pendingProperties = null;
        sessionCallback(universalObject, linkProperties, null);
    }
}
