/*
 * Names each ship ability with its family as the prefix, such as Bomb, Laser, Shield, Projectile,
 * Modifier or Passive. The values 0 to 19 run without gaps, but they are not grouped by family.
 */
namespace aldetor {
    public enum ShipAbilityType {
        Bomb_Bomb = 0,
        Laser_IonStorm = 1,
        Shield_Absorb = 2,
        Bomb_Burst = 3,
        Bomb_Seeker = 4,
        Bomb_Shredder = 5,
        Laser_Beam = 6,
        Laser_Gatling = 7,
        Laser_Collateral = 8,
        Shield_Deflect = 9,
        Shield_Fast = 10,
        Shield_Decoy = 11,
        Laser_Drones = 12,
        Projectile_Vampire_Blast = 13,
        Bomb_Nightmare_Pulse = 14,
        Bomb_Apocalypse_Canon = 15,
        Modifier_Crystalization_Device = 16,
        Shield_EMP_Shield = 17,
        Laser_Defragmenter = 18,
        Passive_Reset_Cooldown = 19
    }

}
