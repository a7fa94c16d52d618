/*
 * Numeric comparisons from less (0) to greater (4); the values after less are implicit.
 */
namespace aldetor.conditions {
    public enum GameConditionNumericComparator {
        less = 0,
        lessOrEqual,
        equals,
        greaterOrEqual,
        greater
    }
}
