/*
 * Kinds of game condition, numbered 1 to 22 without gaps. No member has the value 0, so
 * default(GameConditionType) is an unnamed value.
 */
namespace aldetor.conditions {
    public enum GameConditionType {
        Tutorial = 1,
        Sector = 2,
        Wallet = 3,
        Objective = 4,
        Ship = 5,
        InstantBoost = 6,
        ABGroup = 7,
        Ability = 8,
        Enemy = 9,
        Variable = 10,
        Promotion = 11,
        Boss = 12,
        RewardState = 13,
        Or = 14,
        Notification = 15,
        LevelContext = 16,
        Button = 17,
        Screen = 18,
        Lifecycle = 19,
        DarkMatterBoost = 20,
        Time = 21,
        Event = 22
    }
}
