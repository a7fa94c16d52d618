/*
 * Opens shop screens and purchase-related overlays through the menu ScreenController, as a scene
 * singleton. Each shop opener starts a ShopStatistics context, pushes its screen with a close
 * callback, and fades the game time factor toward zero. The close callback ends the context; only
 * when no contexts remain open does it report the session to tracking and, if anything was bought,
 * request a priority save and push. It then pops the screen and calls TimeManager's pop handler.
 * Overlays (confirmations, warnings, purchase failure) pop themselves before passing the result to
 * the caller. GetWeakReferences exposes every screen reference held in the fields.
 */
using aldetor.config;
using aldetor.brabemex;
using aldetor.savegame;
using aldetor.tracking;
using aldetor.util;
using aldetor.statistics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace aldetor.ui
{
    public class ShopHelper : MonoBehaviour, IHasWeakReference
    {
        public enum ShopType
        {
            Booster,
            Premium,
            DarkMatter,
            None,
            Mineral,
        }

        public WeakPrefetchableReference BoosterShop;
        public WeakPrefetchableReference PremiumShop;
        public WeakPrefetchableReference DarkMatterShop;
        public WeakPrefetchableReference MineralShop;
        public WeakPrefetchableReference PromoScreen;
        public WeakPrefetchableReference PurchaseFailed;
        public WeakPrefetchableReference PremiumPurchaseFX;
        public WeakPrefetchableReference NotEnoughCrystals;
        public WeakPrefetchableReference NoMorePurchases;
        public WeakPrefetchableReference CrystalConfirm;

        public WeakPrefetchableReference DarkMatterConfirm;

        static private ShopHelper instance = null;

        static public ShopHelper Instance
        {
            get
            {
                return instance;
            }
        }

        void Awake()
        {
            // The first instance to wake wins; a later duplicate destroys its whole GameObject and
            // returns before it can overwrite instance.
            if (instance != null && instance.GetInstanceID() != this.GetInstanceID())
            {
                GameObject.Destroy(this.gameObject);
                return;
            }
            instance = this;
        }

        void OnDestroy()
        {
            // Only the registered instance clears the static, so destroying a rejected duplicate
            // leaves the live singleton in place.
            if (instance != null)
            {
                if (instance.GetInstanceID() == this.GetInstanceID())
                {
                    instance = null;
                }
            }
        }

        /// <summary>
        /// Each type maps to one opener; ShopType.None, or any value without a branch, opens
        /// nothing.
        /// </summary>
        public void OpenShop(ShopType _type, string _context)
        {
            if (_type == ShopType.Booster)
            {
                openBoosterShop(_context);
            }

            if (_type == ShopType.Premium)
            {
                openPremiumShop(_context);
            }

            if (_type == ShopType.DarkMatter)
            {
                openDarkMatterShop(_context);
            }

            if (_type == ShopType.Mineral)
            {
                openMineralShop(_context);
            }
        }

        private void openBoosterShop(string _context)
        {

            // OpenContext and CloseContext nest: if another shop is opened while this one is open,
            // ContextCount stays above zero until the outer one closes.
            ShopStatistics.Instance.OpenContext(_context);

            BoosterShopScreen.Config config = new BoosterShopScreen.Config();
            config.ClosedCallback = () =>
            {
                ShopStatistics.Instance.CloseContext();
                // Example: booster shop open (count 1), premium shop opened on top (count 2);
                // closing premium leaves 1, so nothing is tracked, and closing booster reaches 0
                // and calls TrackShop.
                if (ShopStatistics.Instance.ContextCount == 0)
                {
                    TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext, ShopStatistics.Instance.Purchases.Count > 0, ShopStatistics.Instance.WasPremiumPurchase, ShopStatistics.Instance.Purchases);

                    if (ShopStatistics.Instance.Purchases.Count > 0)
                    {
                        // A save and push are requested only when at least one purchase was
                        // recorded.
                        SaveGameManager.Instance.NotifyPrioritySave();
                        BrabeMexSavegameService.Instance.NotifyPriotiyPush();
                    }
                }
                // The screen is popped after the tracking step, and HandleMenuScreenPopEvent runs
                // after the pop call.
                ScreenController.MenuInstance.PopScreen(null);
                TimeManager.Instance.HandleMenuScreenPopEvent();

            };

            ScreenController.MenuInstance.PushScreen(BoosterShop, config);

            // Fades the time factor to 0 over 0.3 with cubic-out easing while the shop is open.
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }

        private void openPremiumShop(string _context)
        {
            ShopStatistics.Instance.OpenContext(_context);

            PremiumShopScreen.Config config = new PremiumShopScreen.Config();
            // Same close sequence as the booster shop; only the callback's name on the config
            // differs.
            config.EndedCallback = () =>
            {
                ShopStatistics.Instance.CloseContext();
                if (ShopStatistics.Instance.ContextCount == 0)
                {
                    TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext, ShopStatistics.Instance.Purchases.Count > 0, ShopStatistics.Instance.WasPremiumPurchase, ShopStatistics.Instance.Purchases);

                    if (ShopStatistics.Instance.Purchases.Count > 0)
                    {
                        SaveGameManager.Instance.NotifyPrioritySave();
                        BrabeMexSavegameService.Instance.NotifyPriotiyPush();
                    }
                }
                
                ScreenController.MenuInstance.PopScreen(null);
                TimeManager.Instance.HandleMenuScreenPopEvent();

            };

            ScreenController.MenuInstance.PushScreen(PremiumShop, config);
        
        
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }

        private void openDarkMatterShop(string _context)
        {

            ShopStatistics.Instance.OpenContext(_context);

            DarkMatterShopScreen.Config config = new DarkMatterShopScreen.Config();
            // Same close sequence as the other shops, here through the config's EndedCallback.
            config.EndedCallback = () =>
            {
                ShopStatistics.Instance.CloseContext();
                if (ShopStatistics.Instance.ContextCount == 0)
                {
                    TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext, ShopStatistics.Instance.Purchases.Count > 0, ShopStatistics.Instance.WasPremiumPurchase, ShopStatistics.Instance.Purchases);

                    if (ShopStatistics.Instance.Purchases.Count > 0)
                    {
                        SaveGameManager.Instance.NotifyPrioritySave();
                        BrabeMexSavegameService.Instance.NotifyPriotiyPush();
                    }

                }
                ScreenController.MenuInstance.PopScreen(null);
                TimeManager.Instance.HandleMenuScreenPopEvent();
            };

            ScreenController.MenuInstance.PushScreen(DarkMatterShop, config);
        
        
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }

        private void openMineralShop(string _context)
        {

            ShopStatistics.Instance.OpenContext(_context);

            MineralsShopScreen.Config config = new MineralsShopScreen.Config();
            // Same close sequence as the booster shop, through ClosedCallback.
            config.ClosedCallback = () =>
            {
                ShopStatistics.Instance.CloseContext();
                if (ShopStatistics.Instance.ContextCount == 0)
                {
                    TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext, ShopStatistics.Instance.Purchases.Count > 0, ShopStatistics.Instance.WasPremiumPurchase, ShopStatistics.Instance.Purchases);

                    if (ShopStatistics.Instance.Purchases.Count > 0)
                    {
                        SaveGameManager.Instance.NotifyPrioritySave();
                        BrabeMexSavegameService.Instance.NotifyPriotiyPush();
                    }

                }
                ScreenController.MenuInstance.PopScreen(null);
                TimeManager.Instance.HandleMenuScreenPopEvent();

            };


            ScreenController.MenuInstance.PushScreen(MineralShop, config);
        
        
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }

        public void OpenPromoShop(bool _closeOnToggle = false, bool _withoutFading = true, Action _callback = null)
        {
            // _closeOnToggle picks the banner tracking context: "sessionStart" when true,
            // "ingameBanner" otherwise.
            if (_closeOnToggle)
            {
                    TrackingContext.Instance.SetContext(TrackingContext.TrackingContextType.Banner, "sessionStart");
            }
            else
            {
                    TrackingContext.Instance.SetContext(TrackingContext.TrackingContextType.Banner, "ingameBanner");
            }

            // Promo purchases use the same context counting, under the fixed name "Promo".
            ShopStatistics.Instance.OpenContext("Promo");

            PromoScreen.Config config = new PromoScreen.Config();
            config.CloseOnToggle = _closeOnToggle;
            config.WithoutFading = _withoutFading;
            config.ClosedCallback = () =>
            {
                ShopStatistics.Instance.CloseContext();
                if (ShopStatistics.Instance.ContextCount == 0)
                {
                    TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext, ShopStatistics.Instance.Purchases.Count > 0, ShopStatistics.Instance.WasPremiumPurchase, ShopStatistics.Instance.Purchases);

                    if (ShopStatistics.Instance.Purchases.Count > 0)
                    {
                        SaveGameManager.Instance.NotifyPrioritySave();
                        BrabeMexSavegameService.Instance.NotifyPriotiyPush();
                    }
                }

                // Unlike the other shops, HandleMenuScreenPopEvent and the caller's optional
                // callback are handed to PopScreen as a delegate rather than run right after the
                // call.
                ScreenController.MenuInstance.PopScreen(delegate()
                {
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                    if (_callback != null)
                    {
                        _callback();
                    }
                });
            };
            ScreenController.MenuInstance.PushScreen(PromoScreen, config);
        
        
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }

        /// <summary>
        /// Gives the caller an empty reward config to fill before passing it to
        /// ShowPremiumPurchasedFX.
        /// </summary>
        public PremiumRewardScreen.Config CreateRewardConfig()
        {
            return new PremiumRewardScreen.Config();
        }

        public void ShowPremiumPurchasedFX(PremiumRewardScreen.Config _config, Action _callback = null)
        {
            // Overwrites any EndedCallback already set on the caller's config.
            _config.EndedCallback = () =>
            {
                ScreenController.UiFxOverlayInstance.PopScreen();
                if (_callback != null)
                {
                    _callback();
                }
            };

            // Pushed on the UI FX overlay controller, not the menu, and popped there when it ends.
            ScreenController.UiFxOverlayInstance.PushScreen(PremiumPurchaseFX, _config);
        }

        public void ShowNotEnoughCrystalls(double _missing)
        {
            NotEnoughCrystalsOverlay.Config config = new NotEnoughCrystalsOverlay.Config();
            config.NeededCrystals = _missing;
            config.EndedCallback = (bool _shop) =>
            {
                // The overlay is popped before the premium shop is opened, so it is gone before
                // the shop screen is pushed.
                ScreenController.MenuInstance.PopOverlay();
                if (_shop)
                {
                    // Opens the premium shop under the context "not_enough_crystalls", which
                    // starts its own statistics context.
                    openPremiumShop("not_enough_crystalls");
                }
            };
            ScreenController.MenuInstance.PushOverlay(NotEnoughCrystals, config);
        }

        public void ShowNoMorePurchases()
        {
            NoMorePurchasesOverlay.Config config = new NoMorePurchasesOverlay.Config();
            // The overlay's bool is ignored; ending always just pops the overlay.
            config.EndedCallback = (bool _shop) =>
            {
                ScreenController.MenuInstance.PopOverlay();
            };
            ScreenController.MenuInstance.PushOverlay(NoMorePurchases, config);
        }



        public void ShowPurchaseFailed(PurchaseFailureReason _reason, Action _callback = null)
        {
            PurchaseFailedScreen.Config config = new PurchaseFailedScreen.Config();
            config.Reason = _reason;
            // Pops before the optional callback runs; the screen clears this callback on first
            // use, so it fires once.
            config.CloseCallback = () =>
            {
                ScreenController.MenuInstance.PopOverlay();
                if (_callback != null)
                {
                    _callback();
                }
            };
            ScreenController.MenuInstance.PushOverlay(PurchaseFailed, config);

        }

        public void ShowCreditsConfirm(double _amount, double _cost, Action<bool> _callback)
        {
            ConfirmCrystalPurchaseUI.Config config = new ConfirmCrystalPurchaseUI.Config();
            // The two flags tell ConfirmCrystalPurchaseUI which case applies; ShowItemConfirm sets
            // both to false and supplies an image instead.
            config.Credits = true;
            config.DarkMatter = false;
            // The description is "x" followed by the amount as formatted by GameUtil.
            config.Description = "x" + GameUtil.DoubleToFormatedString(_amount);
            config.Title = "Credits";
            config.Cost = _cost;
            // The overlay is popped before the result is passed to the caller.
            config.EndedCallback = (bool _result) =>
            {
                ScreenController.MenuInstance.PopOverlay();
                _callback(_result);
            };
            ScreenController.MenuInstance.PushOverlay(CrystalConfirm, config);
        }

        public void ShowDarkMatterConfirm(double _amount, double _cost, Action<bool> _callback)
        {
            ConfirmCrystalPurchaseUI.Config config = new ConfirmCrystalPurchaseUI.Config();
            config.Credits = false;
            config.DarkMatter = true;
            config.Description = "x" + GameUtil.DoubleToFormatedString(_amount);
            config.Title = "Dark Matter";
            config.Cost = _cost;
            config.EndedCallback = (bool _result) =>
            {
                ScreenController.MenuInstance.PopOverlay();
                _callback(_result);
            };
            ScreenController.MenuInstance.PushOverlay(CrystalConfirm, config);
        }

        public void ShowItemConfirm(string _name, Sprite _image, double _amount, double _cost, Action<bool> _callback)
        {
            // Uses the same overlay as the credits and dark matter confirmations, with a
            // caller-supplied name and image and both currency flags off.
            ConfirmCrystalPurchaseUI.Config config = new ConfirmCrystalPurchaseUI.Config();

            config.Image = _image;
            config.Credits = false;
            config.DarkMatter = false;
            config.Description = "x" + GameUtil.DoubleToFormatedString(_amount);
            config.Title = _name;
            config.Cost = _cost;
            config.EndedCallback = (bool _result) =>
            {
                ScreenController.MenuInstance.PopOverlay();
                _callback(_result);
            };
            ScreenController.MenuInstance.PushOverlay(CrystalConfirm, config);
        }

        public void ShowDMBoostConfirm(string _name, Sprite _image, string _description , double _cost, Action<bool> _callback)
        {
            // Uses a separate overlay type and takes the description as given instead of building
            // it from an amount.
            ConfirmDarkMatterPurchaseUI.Config config = new ConfirmDarkMatterPurchaseUI.Config();

            config.Image = _image;
            config.Description = _description ;
            config.Title = _name;
            config.Cost = _cost;
            config.EndedCallback = (bool _result) =>
            {
                ScreenController.MenuInstance.PopOverlay();
                _callback(_result);
            };
            ScreenController.MenuInstance.PushOverlay(DarkMatterConfirm, config);
        }

        #region IHasWeakReference
        /// <summary>
        /// Lists each of the eleven screen reference fields; a reference field not added here is
        /// not returned.
        /// </summary>
        public List<IWeakReference> GetWeakReferences()
        {
            List<IWeakReference> references = new List<IWeakReference>();
            references.Add(BoosterShop);
            references.Add(DarkMatterShop);
            references.Add(PremiumShop);
            references.Add(PromoScreen);
            references.Add(MineralShop);
            references.Add(PremiumPurchaseFX);
            references.Add(NotEnoughCrystals);
            references.Add(NoMorePurchases);
            references.Add(CrystalConfirm);
            references.Add(DarkMatterConfirm);
            references.Add(PurchaseFailed);
            return references;
        }
        #endregion
    }
}
