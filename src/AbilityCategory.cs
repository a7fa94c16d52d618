/*
 * Distinguishes shield abilities from all others, as Other 0 and Shield 1.
 */
namespace aldetor {
    public enum AbilityCategory {
        Other = 0,
        Shield = 1
    }
}
