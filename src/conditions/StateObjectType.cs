namespace aldetor.conditions {
    /// <summary>
    /// Type tags that the conditions write first in Serialize. GameConditionList reads that tag
    /// back as a GameConditionType, so every value equals the GameConditionType of the same
    /// condition.
    /// </summary>
    public enum StateObjectType {
        TutorialCondition = 1,
        SectorCondition = 2,
        WalletCondition = 3,
        ObjectiveCondition = 4,
        ShipCondition = 5,
        PromoCondition = 11,
        RewardStateCondition = 13,
        OrCondition = 14,
        NotificationCondition = 15,
        ScreenCondition = 18,
        TimeCondition = 21
    }
}
