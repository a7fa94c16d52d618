/*
 * String comparisons for a condition: Equals 0 or NotEquals 1.
 */
namespace aldetor.conditions {
    public enum GameConditionStringComparator {
        Equals = 0,
        NotEquals = 1
    }
}
