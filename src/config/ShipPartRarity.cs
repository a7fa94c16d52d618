/*
 * Ship part rarities from Common 0 up to Unique 4.
 */
namespace aldetor.config {
    public enum ShipPartRarity {
        Common = 0,
        Advanced = 1,
        Rare = 2,
        Elite = 3,
        Unique = 4,
    }
}
