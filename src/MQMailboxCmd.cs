/*
 * Mailbox commands; only FriendsTokenGift is defined besides Unknown.
 */
namespace aldetor {
    public enum MQMailboxCmd {
        Unknown = 0,
        FriendsTokenGift = 1,
    };
}
