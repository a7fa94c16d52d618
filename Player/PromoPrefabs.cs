// What the promotions (Config/Promotions) name by path beside the starter pack: the HUD notifications that open the promo
// screen or a promotion's full-screen banner, the promo screen's banners (permanent boost, dark matter, discount crystals,
// Black Friday) and the full-screen one-time pack, each buy button named after its pack.
using aldetor;
using aldetor.config;
using aldetor.ui;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Builds the promotion UI prefabs and registers each under a Promotions/ path; it reads
    /// DataPrefabs.Spinner and DataPrefabs.Blank, so those must already be set when Register runs.
    /// </summary>
    public static class PromoPrefabs
    {
        /// <summary>
        /// Looks up a premium shop item config by asset name, e.g. item("OneTimePack") reads
        /// Config/Shop/Premium/OneTimePack.
        /// </summary>
        private static PremiumShopItemConfig item(string name)
        {
            return Resources.Load<PremiumShopItemConfig>("Config/Shop/Premium/" + name);
        }

        public static void Register()
        {
            notification("PromoNotification", PromoNotification.Target.PromoScreen);
            notification("OneTimePackNotification", PromoNotification.Target.FullScreen);
            // One purchase-failed screen is built here and handed to the four buy-flow panels
            // below; the Black Friday banner gets none.
            IScreen failed = Build.Screen<PurchaseFailedScreen>();

            PermanentBoostPack boost = Build.UiPrefab<PermanentBoostPack>("PermanentBoostPackBanner");
            boost.PremiumItem = item("CreditsDoubler");
            boost.Type = PermanentPremiumBoostType.CreditsDoubler;
            // Renaming the buy button gives it the object name that a `tap <objectName>` input
            // line selects.
            boost.BuyButton.name = "BuyPermanentBoostPack";
            boost.PurchaseFailed = failed;
            boost.LoadingSpinner = DataPrefabs.Spinner;
            boost.RewardImage = DataPrefabs.Blank;
            // The reward particle is taken from the first item config in Config/Items; with that
            // folder empty, the [0] index throws before this banner is registered.
            boost.RewardParticle = Resources.LoadAll<ItemConfig>("Config/Items")[0].HudParticle;
            register(boost);

            DarkMatterPack darkMatter = Build.UiPrefab<DarkMatterPack>("DarkMatterPackBanner");
            darkMatter.PremiumItem = item("DarkMatterPack");
            darkMatter.BuyButton.name = "BuyDarkMatterPack";
            darkMatter.PurchaseFailed = failed;
            darkMatter.LoadingSpinner = DataPrefabs.Spinner;
            DataPrefabs.template(darkMatter.DarkMatterAmount, "##1##");
            DataPrefabs.template(darkMatter.DarkMatterPackageCount, "##1## boosts");
            register(darkMatter);

            DiscountCrystalPack crystals = Build.UiPrefab<DiscountCrystalPack>("DiscountCrystalPackBanner");
            // The discounted item is what the pack offers, and the original item is set beside it
            // on the same banner.
            crystals.DiscountedPremiumItem = item("Crystals_3_Promo");
            crystals.OriginalPremiumItem = item("Crystals_3");
            crystals.BuyButton.name = "BuyDiscountCrystalPack";
            crystals.PurchaseFailed = failed;
            crystals.LoadingSpinner = DataPrefabs.Spinner;
            DataPrefabs.template(crystals.CrystalAmount, "##1##");
            register(crystals);

            BlackFridayPack blackFriday = Build.UiPrefab<BlackFridayPack>("BlackFridayPackBanner");
            // Only the button is named here; unlike the other banners, no shop item, spinner or
            // failure screen is set.
            blackFriday.Button.name = "BlackFridayPack";
            register(blackFriday);

            // The one-time pack is a panel of the full-screen banner, which shows and hides it.
            Build.ScreenRef<BigPromoScreen>();
            BigPromoScreen big = Build.Screen<BigPromoScreen>();
            // The pack is built as a child UI of the full-screen banner and is never passed to
            // register, so it has no Promotions/ path of its own.
            OneTimePremiumPack oneTime = Build.Wire(Build.Ui<OneTimePremiumPack>("OneTimePremiumPack", big));
            oneTime.PremiumItem = item("OneTimePack");
            oneTime.Promo = Resources.Load<PromotionConfig>("Config/Promotions/OneTimePremiumPack");
            oneTime.CloseAfterPurchase = true;
            oneTime.TrackingName = "onetimepack";
            oneTime.BuyButton.name = "BuyOneTimePack";
            oneTime.PurchaseFailed = failed;
            oneTime.LoadingSpinner = DataPrefabs.Spinner;
            big.SubUIs.Add(oneTime);
        }

        // A HUD notification of the promotions, its button named after it.
        private static void notification(string name, PromoNotification.Target target)
        {
            PromoNotification notification = Build.UiPrefab<PromoNotification>(name);
            Build.Add<CanvasGroup>(notification.gameObject);
            notification.TargetType = target;
            // The button takes the notification's own name, e.g. PromoNotification, so the object
            // name passed in also names the button that a tap selects.
            notification.Button.name = name;
            register(notification);
        }

        private static void register(Component banner)
        {
            // Stores the Prefetchable on the banner's object under Promotions/ plus the object's
            // name, so the path follows whatever name the prefab builder gave that object.
            Resources.Register("Promotions/" + banner.name, banner.GetComponent<Prefetchable>());
        }
    }
}
