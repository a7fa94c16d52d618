/*
 * Kinds of tracked achievement. Values 0 to 20 run without gaps across kill, collection, upgrade,
 * ability-use and progression counters. None is 21 and comes last rather than at 0, so
 * default(AchievementType) is Enemies_Killed.
 */
namespace aldetor.config {
    public enum AchievementType {
        Enemies_Killed = 0,
        Bosses_Killed = 1,
        Collected_Credits = 2,
        Upgrade_MG = 3,
        Upgrade_Missile = 4,
        Upgrade_Hull = 5,
        Upgrade_Tech = 6,
        Reach_Sector = 7,
        Collected_Scrap = 8,
        Collected_Fragments = 9,

        Used_Bomb = 10,
        Used_Laser_Beam = 11,
        Used_Gatling = 12,
        Used_Deflect = 13,
        Used_Burst = 14,
        Used_IonStorm = 15,
        Used_Drones = 16,
        Used_Techs = 17,

        Dimension_Jumps = 18,
        Spent_Dark_Matter = 19,
        Chests_Opened = 20,
        
        None=21
    }
}
