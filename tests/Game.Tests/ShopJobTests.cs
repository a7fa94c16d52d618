/*
 * Drives the shops the way a person does, tapping named buttons through Player.Person and checking
 * what lands in the transaction database, the wallet and the transaction log. Each test starts
 * from a fresh level through PlayerBoot.FreshToLevel and then skips ahead with helpers that apply
 * transactions directly: playedTo completes sectors and gift applies a dev message carrying
 * currencies or items. Buying in these shops takes two taps on the same entry, the first selecting
 * it and the second buying it, and a purchase can leave a reward screen on the FX overlay that
 * takeRewards clicks away before the next step. The promotion tests restart the game on the same
 * data folder to pass through the idle reward into the promotions that come due at start.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using aldetor;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.ui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The shop jobs as a person plays them in the Player: taps on the buttons (Player.Person).
    public class ShopJobTests
    {
        // The sectors a person has already played: each one completed as the level completes a sector without a boss.
        private static void playedTo(int _sector)
        {
            // The loop ends only once HighestSector reaches _sector, so it relies on each applied
            // completion raising it by one; on a fresh level playedTo(22) applies about twenty-two
            // of them.
            while (TransactionDBManager.Instance.Statistics.progress.HighestSector < _sector)
            {
                // A new transaction each round, so every sector is its own log entry, as the level
                // would write it.
                CompleteSectorTransaction_v2 sector = new CompleteSectorTransaction_v2();
                sector.SetBoss(false);
                TransactionDBManager.Instance.ApplyTransaction(sector);
            }
        }

        // What a person earns over many sessions (crystals, keys, dark matter), given here as an operator's gift: a dev
        // message as the game applies it.
        private static void gift(Action<DevMsgTransaction_v3> _fill)
        {
            // The GUID gives every gift its own message id, so two gifts in one test are never
            // taken for the same message.
            DevMsgTransaction_v3 gift = new DevMsgTransaction_v3("gift-" + Guid.NewGuid().ToString("N"), true);
            // The caller fills the gift before it is applied, so everything it adds goes through
            // the one transaction.
            _fill(gift);
            TransactionDBManager.Instance.ApplyTransaction(gift);
        }

        private static bool showing<T>(ScreenController _controller)
        {
            return _controller.GetComponentInChildren<T>() != null;
        }

        private static List<TransactionV1> log
        {
            // Read afresh from the first entry on every use, so log[log.Count - 1] is always the
            // transaction applied last.
            get { return TransactionManager.Instance.ReadTransactions(0); }
        }

        private static int items(WalletManager.ConsumableItemType _type)
        {
            // Counts straight from the inventory in the database, which is what the purchase
            // transactions change.
            return TransactionDBManager.Instance.Inventory.Consumables.GetItemCount(_type);
        }

        // The reward screen played out: a tap skips each reward, until it has closed.
        private static void takeRewards()
        {
            // Each check taps once and runs 30 frames while a reward screen shows; with none
            // showing it returns at once without tapping, so it is harmless after a purchase that
            // shows nothing.
            FrameLoop.RunUntil(() =>
            {
                if (!showing<PremiumRewardScreen>(ScreenController.UiFxOverlayInstance))
                {
                    return true;
                }
                Player.Person.Do("tap ClickCatcher");
                Engine.RunFrames(30);
                return false;
            }, 100);
        }

        [Fact]
        public void TheBoosterShopSellsABundleForCreditsTwoTapsConvertsScrapToTokensAndDrawsPartsOneOrTenAtATime()
        {
            using BackendServer server = new BackendServer();
            PlayerBoot.FreshToLevel();
            // Touches the play field every frame, up to 6000 frames, so the level is fought
            // through to sector 10 and pays the credits the bundle needs.
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return TransactionDBManager.Instance.Statistics.progress.HighestSector >= 10;
            }, 6000);
            double credits = TransactionDBManager.Instance.Inventory.Currencies.Credits;
            // The scrap bundle below costs 1000 credits, so the test cannot go on with less.
            Assert.True(credits >= 1000);

            // The item tab: the first tap lifts the bundle, the second buys it.
            Player.Person.Do("tap BoosterShopButton");
            Assert.IsType<BoosterShopScreen>(ScreenController.MenuInstance.CurrentScreen);
            Player.Person.Do("tap ItemsTabButton");
            // The first tap only selects the bundle, so nothing has been bought yet.
            Player.Person.Do("tap Scrap_10");
            Assert.Equal(0, items(WalletManager.ConsumableItemType.Scrap));
            Player.Person.Do("tap Scrap_10");
            // Compared to three digits because Credits is a double.
            Assert.Equal(credits - 1000, TransactionDBManager.Instance.Inventory.Currencies.Credits, 3);
            Assert.Equal(10, items(WalletManager.ConsumableItemType.Scrap));
            Assert.IsType<BuyShopBundleTransaction>(log[log.Count - 1]);
            takeRewards();
            // The purchase closes the shop, which is why it is opened again from the HUD below.
            FrameLoop.RunUntil(() => !showing<BoosterShopScreen>(ScreenController.MenuInstance), 100);

            // The ship part tab: the scrap converter, then the advanced booster once and ten times.
            Player.Person.Do("tap BoosterShopButton");
            Player.Person.Do("tap ScrapConverter");
            Assert.IsType<ScrapConverterScreen>(ScreenController.MenuInstance.CurrentOverlay);
            // The ten scrap just bought become ten advanced tokens, leaving no scrap.
            Player.Person.Do("tap ConvertAdvanced");
            Assert.Equal(0, items(WalletManager.ConsumableItemType.Scrap));
            Assert.Equal(10, items(WalletManager.ConsumableItemType.ShipToken_Advanced));
            Player.Person.Do("tap ClickCatcher");
            Assert.Null(ScreenController.MenuInstance.CurrentOverlay);

            Player.Person.Do("tap AdvancedBooster1");
            // One draw spends one token, 10 down to 9.
            Assert.Equal(9, items(WalletManager.ConsumableItemType.ShipToken_Advanced));
            // The drawn part may be either of the two, so their counts are summed.
            Assert.Equal(1, ShipManager.Instance.GetCollectedFragments("Wing_Advanced") + ShipManager.Instance.GetCollectedFragments("Jet_Rare"));
            takeRewards();
            Player.Person.Do("tap AdvancedBooster10");
            Assert.Equal(0, items(WalletManager.ConsumableItemType.ShipToken_Advanced));
            // The ten-draw spends all nine remaining tokens and adds ten fragments, 1 + 10 = 11.
            Assert.Equal(11, ShipManager.Instance.GetCollectedFragments("Wing_Advanced") + ShipManager.Instance.GetCollectedFragments("Jet_Rare"));
            Assert.IsType<UseBoosterTransaction>(log[log.Count - 1]);
            takeRewards();
            // The two draws are one merged log entry, which the server's acknowledgement must count as two.
            server.WaitForSync();

            // Bundles for crystals and for dark matter.
            gift(g =>
            {
                // 100 crystals for the time warp bundle and 30 dark matter for the ultimate token
                // bundle.
                g.AddCrystals(100);
                g.AddDarkMatter(30);
            });
            Player.Person.Do("tap ItemsTabButton");
            Player.Person.Do("tap TimeWarp_4h");
            Player.Person.Do("tap TimeWarp_4h");
            // 100 crystals less the bundle's price leaves 20, so the 4h time warp costs 80
            // crystals.
            Assert.Equal(20, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Equal(1, items(WalletManager.ConsumableItemType.TimeWarp_4h));
            takeRewards();
            // Like the credit bundle, the crystal purchase closed the shop, so it is reopened
            // here.
            Player.Person.Do("tap BoosterShopButton");
            Player.Person.Do("tap ItemsTabButton");
            Player.Person.Do("tap ShipToken_Ultimate_1");
            Player.Person.Do("tap ShipToken_Ultimate_1");
            // All 30 gifted dark matter is spent on the one ultimate token.
            Assert.Equal(0, TransactionDBManager.Instance.Inventory.Currencies.DarkMatter);
            Assert.Equal(1, items(WalletManager.ConsumableItemType.ShipToken_Ultimate));
            takeRewards();
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheMineralShopOpensAKeyChestWithItsRewardAndSummaryScreensAndShowsNotEnoughKeysWithoutTheKey()
        {
            PlayerBoot.FreshToLevel();
            // Only the small chest's key is given, so the big chest below must refuse.
            gift(g => g.AddItem(WalletManager.ConsumableItemType.MineralKey_1, 1));
            Player.Person.Do("tap MineralShopButton");
            Assert.IsType<MineralsShopScreen>(ScreenController.MenuInstance.CurrentScreen);

            // The big chest takes the other key.
            Player.Person.Do("tap BigMineralChest");
            Assert.IsType<NotEnoughKeysOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            Player.Person.Do("tap CloseButton");
            Assert.Null(ScreenController.MenuInstance.CurrentOverlay);

            // Select, then buy, as in the booster shop.
            Player.Person.Do("tap SmallMineralChest");
            Player.Person.Do("tap SmallMineralChest");
            Assert.IsType<BuyMineralChestTransaction_v2>(log[log.Count - 1]);
            Assert.Equal(0, items(WalletManager.ConsumableItemType.MineralKey_1));
            // Ten dust of each kind would not be right to assume, so the three kinds are summed:
            // the chest pays 30 dust and 3 shards in all, of whichever minerals it rolls.
            Assert.Equal(30, items(WalletManager.ConsumableItemType.Radogen_Dust) + items(WalletManager.ConsumableItemType.Gradon_Dust) + items(WalletManager.ConsumableItemType.Berium_Dust));
            Assert.Equal(3, items(WalletManager.ConsumableItemType.Radogen_Shard) + items(WalletManager.ConsumableItemType.Gradon_Shard) + items(WalletManager.ConsumableItemType.Berium_Shard));
            Assert.IsType<ChestRewardScreen>(ScreenController.MenuInstance.CurrentScreen);

            // Taps open the chest and show each mineral; then the summary, whose take button closes both.
            FrameLoop.RunUntil(() =>
            {
                // Each tap is given 30 frames to play its animation before the next one; at most
                // 100 checks.
                Player.Person.Do("tap ClickCatcher");
                Engine.RunFrames(30);
                return ScreenController.MenuInstance.CurrentOverlay is ChestRewardSumaryScreen;
            }, 100);
            // The summary's take button closes both the summary and the reward screen.
            Player.Person.Do("tap TakeButton");
            FrameLoop.RunUntil(() => ScreenController.MenuInstance.CurrentScreen is MineralsShopScreen && ScreenController.MenuInstance.CurrentOverlay == null, 300);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheDarkMatterShopSellsAPermanentBoostThatBoostsTheMachineGunAndRefusesOneItCannotPay()
        {
            PlayerBoot.FreshToLevel();
            playedTo(22);
            gift(g => g.AddDarkMatter(10));
            // The boosted machine gun damage before the purchase, with 100 as base, to compare
            // against afterwards.
            double damage = BoostHelper.CalculateBoostedValue(100, BoostQueryType.MachineGunDamage);

            Player.Person.Do("tap ShopButton");
            Assert.IsType<DarkMatterShopScreen>(ScreenController.MenuInstance.CurrentScreen);
            Player.Person.Do("tap BuyBoost 1");
            Assert.IsType<BuyDarkMatterUpgradeTransaction>(log[log.Count - 1]);
            // 10 dark matter less 5 left means the boost cost 5.
            Assert.Equal(5, TransactionDBManager.Instance.Inventory.Currencies.DarkMatter);
            Assert.Equal(1, BoostManager.Instance.GetPermanentBoostCount(BoostType.MachineGunDamageInc, false));
            Assert.True(BoostHelper.CalculateBoostedValue(100, BoostQueryType.MachineGunDamage) > damage);

            // A second tap while the bought entry fades out, and the slot's next offer, costing more than is left: nothing
            // is bought.
            Player.Person.Do("tap BuyBoost 1");
            Engine.RunFrames(60);
            // Counted after the fade so that only the third tap, on the next and dearer offer, is
            // checked against the log.
            int logged = log.Count;
            Player.Person.Do("tap BuyBoost 1");
            // The dark matter check below covers both the tap during the fade and the tap on the
            // offer it cannot pay.
            Assert.Equal(logged, log.Count);
            Assert.Equal(5, TransactionDBManager.Instance.Inventory.Currencies.DarkMatter);

            Player.Person.Do("tap InfoButton");
            BoosterInfoScreen info = Assert.IsType<BoosterInfoScreen>(ScreenController.MenuInstance.CurrentScreen);
            // The info screen shows the one bought machine gun boost.
            Assert.Equal("x1", info.MgCount.text);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TooFewCrystalsLeadToThePremiumShopWhosePurchaseFailsWithTheStoreAsItIsAndCreditsNothing()
        {
            PlayerBoot.FreshToLevel();
            playedTo(10);
            Player.Person.Do("tap BoosterShopButton");
            Player.Person.Do("tap ItemsTabButton");
            Player.Person.Do("tap TimeWarp_4h");
            Player.Person.Do("tap TimeWarp_4h");
            // A fresh player has no crystals, so the second tap on the time warp shows the overlay
            // instead of buying.
            Assert.IsType<NotEnoughCrystalsOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            Assert.Equal(0, items(WalletManager.ConsumableItemType.TimeWarp_4h));

            Player.Person.Do("tap Button");
            Assert.IsType<PremiumShopScreen>(ScreenController.MenuInstance.CurrentScreen);
            // Counted before the store purchase, so any transaction it wrote would show as a
            // longer log.
            int logged = log.Count;
            Player.Person.Do("tap Crystals_1");
            FrameLoop.RunUntil(() => showing<PurchaseFailedScreen>(ScreenController.UiFxOverlayInstance), 100);
            Assert.Equal(0d, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Empty(TransactionDBManager.Instance.Statistics.shop.BuyedPremiumPackages);
            // A failed store purchase writes nothing to the log, unlike a delivered one whose
            // receipt check refuses.
            Assert.Equal(logged, log.Count);
            Player.Person.Do("tap Button");
            FrameLoop.RunUntil(() => !showing<PurchaseFailedScreen>(ScreenController.UiFxOverlayInstance), 100);
            Assert.IsType<PremiumShopScreen>(ScreenController.MenuInstance.CurrentScreen);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PromotionsComeWhenDueShowTheirPopupAfterTheIdleRewardAreNotShownAgainTodayAndEnd()
        {
            PlayerBoot.FreshToLevel();
            playedTo(16);

            // Started again: the idle reward, then the level, where the promotions that are due start.
            GameRestart.Restart();
            // The restart keeps the data folder, so the boot loads the progress to sector 16 just
            // saved.
            PlayerBoot.Start();
            // The idle reward comes before the level after a start on saved progress.
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.IdleReward && UnityEngine.Object.FindObjectOfType<IdleRewardScreen>() != null);
            // The crystal promotion lasts a day (Config/Promotions); two seconds here, so that its end comes within the test.
            PromotionManager.Instance.GetById("promo-crystals").Duration = 2;
            Engine.RunFrames(200);
            Player.Person.Do("tap TakeButton");
            FrameLoop.RunUntil(() => ScreenController.MenuInstance != null && ScreenController.MenuInstance.CurrentScreen is PromoScreen);
            // Both promotions due by sector 16 start together when the level comes back.
            Assert.Equal(2, log.FindAll(t => t is ActivatePromoTransaction).Count);
            Assert.Equal(2, PromotionManager.Instance.ActivePromotions.Count);
            Assert.NotNull(ScreenController.MenuInstance.CurrentScreen.GetComponentInChildren<StarterPack>());

            Player.Person.Do("tap NoMoreToday");
            Assert.IsType<MarkPromoPopupTransaction>(log[log.Count - 1]);
            // Marking the popup hides it for the rest of the day, while the promotions themselves
            // stay active.
            Assert.False(PromotionManager.Instance.CanShowPopupToday);
            FrameLoop.RunUntil(() => !(ScreenController.MenuInstance.CurrentScreen is PromoScreen), 100);

            // Real time, not frames: 2.5 seconds outlasts the shortened two-second duration.
            Thread.Sleep(2500);
            FrameLoop.RunUntil(() => log.Exists(t => t is DeactivatePromoTransaction), 100);
            // Only the crystal promotion's duration was shortened, so the starter kit is still
            // running.
            PromotionManager.PromotionState left = Assert.Single(PromotionManager.Instance.ActivePromotions);
            Assert.Equal("promo-starterkit", left.PromotionId);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ThePromotionsDueBySector22ShowTheirBannersWhoseButtonsGoToTheStoreAndTheOneTimePackOpensFromTheHud()
        {
            PlayerBoot.FreshToLevel();
            playedTo(22);
            GameRestart.Restart();
            PlayerBoot.Start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.IdleReward && UnityEngine.Object.FindObjectOfType<IdleRewardScreen>() != null);
            Engine.RunFrames(200);
            Player.Person.Do("tap TakeButton");
            FrameLoop.RunUntil(() => ScreenController.MenuInstance != null && ScreenController.MenuInstance.CurrentScreen is PromoScreen);

            // The packs of the promo screen (their buttons take taps from the next frame on): each asks the store, which
            // answers unpaid.
            Player.Person.Do("wait 1");
            // The failure screen is looked for on both controllers, since a pack's failure may
            // show on either.
            Func<bool> failed = () => showing<PurchaseFailedScreen>(ScreenController.UiFxOverlayInstance) || showing<PurchaseFailedScreen>(ScreenController.MenuInstance);
            foreach (string pack in new[] { "BuyDiscountCrystalPack", "BuyPermanentBoostPack" })
            {
                Player.Person.Do("tap " + pack);
                FrameLoop.RunUntil(failed, 100);
                Player.Person.Do("tap Button");
                FrameLoop.RunUntil(() => !failed(), 100);
            }
            // This pack has no store call; its button leads to the premium shop.
            Player.Person.Do("tap BlackFridayPack");
            Assert.IsType<PremiumShopScreen>(ScreenController.MenuInstance.CurrentScreen);
            Player.Person.Do("tap ClickCatcher");
            Player.Person.Do("tap CloseButton");
            // Closing the premium shop leaves no menu screen, so the HUD with its notifications
            // shows again.
            Assert.Null(ScreenController.MenuInstance.CurrentScreen);

            // The HUD shows one promotion notification at a time; the one-time pack's opens its full-screen banner.
            FrameLoop.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<PromoNotification>(), n => n.TargetType == PromoNotification.Target.FullScreen), 1000);
            Player.Person.Do("tap OneTimePackNotification");
            Assert.IsType<BigPromoScreen>(ScreenController.MenuInstance.CurrentScreen);
            // The banner's buy button takes taps from the next frame on, as on the promo screen.
            Player.Person.Do("wait 1");
            Player.Person.Do("tap BuyOneTimePack");
            FrameLoop.RunUntil(failed, 100);
            // None of the store attempts in the test credited a package.
            Assert.Empty(TransactionDBManager.Instance.Statistics.shop.BuyedPremiumPackages);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void WithTooLittleEnergyTheEventOffersARefillForCrystalsAndTheEnergyRegenerates()
        {
            PlayerBoot.FreshToLevel();
            playedTo(22);

            // The jump to the second dimension opens the events.
            Player.Person.Do("tap ShopButton");
            Player.Person.Do("tap JumpButton");
            Player.Person.Do("tap JumpButton");
            // The jump reloads the level, so the test waits for the level state in dimension 2 and
            // a new LevelContext.
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && GameProgressManager.Instance.Dimension == 2 && LevelContext.Instance != null);
            Engine.RunFrames(100);
            Player.Person.Do("tap EliteBossButton");
            Player.Person.Do("tap DarkMoon");
            RegularEventBossScreen screen = Assert.IsType<RegularEventBossScreen>(ScreenController.MenuInstance.CurrentScreen);
            // A player who has not fought yet has the full 20 event energy.
            Assert.Equal("20/20", screen.EnergyCount.text);

            // Two fights lost twenty minutes ago used the energy up; two points have come back since.
            EventBossDamageTransaction fights = new EventBossDamageTransaction("event-darkmoon");
            fights.SetEnergyUsage(InventoryEnergy.EnergyTypes.EventEnergy, 20, DateTime.UtcNow.AddMinutes(-20));
            TransactionDBManager.Instance.ApplyTransaction(fights);
            Engine.Frame();
            // The fights used all 20 points and twenty minutes gave two back, so the energy
            // regenerates one point per ten minutes.
            Assert.Equal("2/20", screen.EnergyCount.text);
            // The regeneration bar shows while the energy is below full.
            Assert.True(screen.EnergyProgress.gameObject.activeSelf);

            Player.Person.Do("tap AttackButton");
            Assert.IsType<NotEnoughEnergyOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            gift(g => g.AddCrystals(20));
            Player.Person.Do("tap BuyButton");
            Assert.IsType<RefillEnergyTransaction>(log[log.Count - 1]);
            // The refill cost all 20 gifted crystals.
            Assert.Equal(0d, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Engine.Frame();
            // The refill added ten points to the two that had regenerated, 2 + 10 = 12.
            Assert.Equal("12/20", screen.EnergyCount.text);
            takeRewards();

            Player.Person.Do("tap AttackButton");
            // With enough energy the attack opens the friend list for picking a ship before the
            // fight.
            Assert.IsType<ChristmasEventBossFriendListScreen>(ScreenController.MenuInstance.CurrentScreen);

            // The map event's screen shows the same energy (EnergyUI).
            Player.Person.Do("back");
            Player.Person.Do("back");
            Player.Person.Do("tap Supernova");
            Player.Person.Do("wait 1");
            // The same 12 points show here, so both events draw on one EventEnergy count.
            Assert.Equal("12/20", ScreenController.MenuInstance.CurrentScreen.GetComponentInChildren<EnergyUI>().EnergyCount.text);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
