/*
 * Friends management commands: invites, their outcomes and cancelled friendships, with Unknown at
 * 0.
 */
using aldetor.config;

namespace aldetor {
    public enum MQFriendsMgmtCmd {
        Unknown = 0,
        Invite = 1,
        InviteAborted = 2,
        InviteAccepted = 3,
        InviteDenied = 4,
        FriendshipCanceled = 5,
    };
}
