/*
 * Message queue categories: Unknown 0, friends management 1, mailbox 2.
 */
using aldetor.config;

namespace aldetor {
    public enum MQCategory {
        Unknown = 0,
        Friends_Mgmt = 1,
        Mailbox = 2
    };
}
