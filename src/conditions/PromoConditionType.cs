/*
 * Promotion facts a condition can test: count, time since the last promotion, latest promotion,
 * active state.
 */
namespace aldetor.conditions {
    public enum PromoConditionType {
        PromoCount = 0,
        SecondsSinceLastPromotion = 1,
        LatestPromotion = 2,
        IsActive = 3
    }
}
