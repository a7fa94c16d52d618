/*
 * Weapon kinds, with None at 0 and five kinds from 1 to 5.
 */
namespace aldetor {
    public enum WeaponType {
        None = 0,
        Projectile = 1,
        Laser = 2,
        Bomb = 3,
        SelfDestruct = 4,
        Missile = 5
    }
}
