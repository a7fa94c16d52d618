/*
 * Tutorial checks: whether a key exists, or whether time has passed.
 */
namespace aldetor.conditions {
    public enum TutorialConditionType {
        KeyExists = 0,
        TimePassed = 1
    }
}
