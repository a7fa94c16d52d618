/*
 * Sector progress values a condition can check, from enemies left to the current dimension.
 */
namespace aldetor.conditions {
    public enum SectorConditionType {
        EnemiesLeft = 0,
        CurrentSector = 1,
        HighestSector = 2,
        Ascensions = 3,
        BossRepairs = 4,
        EnemiesKilledInSector = 5,
        CurrentDimension = 6,
    }
}
