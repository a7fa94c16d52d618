/*
 * Ship part slots, numbered 0 to 5 in declaration order.
 */
namespace aldetor.config {
    public enum ShipPartType {
        Cockpit = 0,
        Jet = 1,
        Wing = 2,
        Trail = 3,
        MG = 4,
        Missile = 5
    }
}
