/*
 * Entries on an event map: a boss or a reward box.
 */
namespace aldetor.config {
    public enum EventMapEntryTypes {
        Boss = 0,
        RewardBox = 1
    }
}
