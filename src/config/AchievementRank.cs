/*
 * Achievement ranks from None at 0 up to GoldUltimate at 10, with three steps per metal.
 */
namespace aldetor.config {
    public enum AchievementRank {
        None = 0,
        Bronce1 = 1,
        Bronce2 = 2,
        Bronce3 = 3,
        Silver1 = 4,
        Silver2 = 5,
        Silver3 = 6,
        Gold1 = 7,
        Gold2 = 8,
        Gold3 = 9,
        GoldUltimate = 10
    }
}
