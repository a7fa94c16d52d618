/*
 * Wallet quantities a condition can compare: currencies, repair kits, inventory, purchase counts
 * and seconds since the last purchase.
 */
namespace aldetor.conditions {
    public enum WalletConditionType {
        Credits = 0,
        Diamonds = 1,
        DarkMatter = 2,
        PremiumPurchaseCount = 3,
        SecondsSinceLastPurchase = 4,
        RepairKits = 5,
        Scrap = 6,
        StarterPackagePurchaseCount = 7,
        InventoryCount = 8
    }
}
