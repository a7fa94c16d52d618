/*
 * Boolean test for a condition: isTrue 0 or isFalse 1.
 */
namespace aldetor.conditions {
    public enum GameConditionBooleanComparator {
        isTrue = 0,
        isFalse = 1,
    }
}
