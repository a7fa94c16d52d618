/*
 * Consumable item kinds: MedKit 0 and MissileStorm 1.
 */
namespace aldetor.items {
    public enum ItemType {
        MedKit = 0,
        MissileStorm = 1
    }
}
