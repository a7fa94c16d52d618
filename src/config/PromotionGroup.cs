/*
 * Promotion groups, with None at 0 and three named groups.
 */
namespace aldetor.config {
    public enum PromotionGroup {
        None = 0,
        StarterKit = 1,
        CrystalPromo = 2,
        DarkMatterPromo = 3
    }
}
