using System;
using System.Threading;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The combat jobs as a person plays them in the Player: taps on the play field and on the buttons (Player.Person).
    public class CombatJobTests
    {
        // Taps on the play field, one a frame, until the condition holds.
        private static void touchUntil(Func<bool> condition, int maxFrames = 3000)
        {
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return condition();
            }, maxFrames);
        }

        private static int sector
        {
            get { return TransactionDBManager.Instance.Statistics.progress.CurrentSector; }
        }

        private static LevelContext.ContextState state
        {
            get { return LevelContext.Instance.State; }
        }

        private static bool showing<T>(ScreenController _controller)
        {
            return _controller.GetComponentInChildren<T>() != null;
        }

        [Fact]
        public void TapsKillASectorsEnemiesForCreditsThenTheNextSectorComesAndTheMachineGunFiresOnItsOwn()
        {
            PlayerBoot.FreshToLevel();
            touchUntil(() => sector == 2);
            Assert.True(TransactionDBManager.Instance.Statistics.kills.enemies >= 10);
            double credits = TransactionDBManager.Instance.Inventory.Currencies.Credits;
            Assert.True(credits > 0);
            CreditsUI hud = Array.Find(UnityEngine.Object.FindObjectsOfType<CreditsUI>(), c => c.Currency == WalletManager.Currency.Credits);
            FrameLoop.RunUntil(() => hud.CreditsLabel.text == Math.Floor(TransactionDBManager.Instance.Inventory.Currencies.Credits).ToString(), 300);

            // The machine gun, once bought in the upgrade menu, kills without taps.
            Player.Person.Do("tap UpgradeButton");
            Player.Person.Do("tap UpgradeButton 2");
            Player.Person.Do("tap CloseButton");
            Assert.Equal(1, ShipManager.Instance.GetLevel(ShipPropertyType.MachineGun));
            ulong kills = TransactionDBManager.Instance.Statistics.kills.enemies;
            FrameLoop.RunUntil(() => TransactionDBManager.Instance.Statistics.kills.enemies > kills, 1500);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ABossLostAndGivenUpComesBackOnTheFightButtonAndAWinPaysItsRewardWithTheBombAbility()
        {
            PlayerBoot.FreshToLevel();
            touchUntil(() => state == LevelContext.ContextState.BossFight);
            Assert.Equal(5, sector);

            // Without taps the boss wins: the death prompt; giving up ends the fight.
            FrameLoop.RunUntil(() => showing<DeathWarningScreen>(ScreenController.MenuInstance), 3000);
            Assert.True(showing<PlayerDiedScreen>(ScreenController.UiFxInstance));
            Player.Person.Do("wait 1");
            Player.Person.Do("tap GiveUpButton");
            FrameLoop.RunUntil(() => state == LevelContext.ContextState.LevelEnemies);
            Assert.True(LevelContext.Instance.LastBossFailed);
            Assert.Equal(5, sector);

            // The fight button brings the boss back; taps beat it.
            FrameLoop.RunUntil(() => LevelContext.Instance.ProgressUI.FightBossButton.gameObject.activeSelf);
            Player.Person.Do("wait 1");
            Player.Person.Do("tap FightBossButton");
            touchUntil(() => state == LevelContext.ContextState.BossWon || state == LevelContext.ContextState.JumpSector);
            FrameLoop.RunUntil(() => showing<PremiumRewardScreen>(ScreenController.UiFxOverlayInstance), 30);
            Assert.True(TransactionDBManager.Instance.Inventory.Currencies.CollectedDarkMatter > 0);
            Assert.Equal("ability-bomb-bomb", TransactionDBManager.Instance.ShipData.techs.GetAssignedTech(0));
            FrameLoop.RunUntil(() => sector == 6 && state == LevelContext.ContextState.LevelEnemies, 3000);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheBombInItsSlotHitsEveryEnemyCountsTheUseAndCoolsDown()
        {
            PlayerBoot.FreshToLevel();
            touchUntil(() => sector == 6 && state == LevelContext.ContextState.LevelEnemies && EnemyManager.Instance.GetAll().Count > 0, 6000);
            FrameLoop.RunUntil(() => EnemyManager.Instance.GetAll().Count == 3 && !TimeManager.CutsceneActive);
            ulong kills = TransactionDBManager.Instance.Statistics.kills.enemies;

            // `ability 0` presses the slot's ability as the in-combat button would (no such button class is in src).
            Player.Person.Do("ability 0");
            Assert.Equal(1UL, TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount("ability-bomb-bomb"));
            Player.Person.Do("ability 0");
            Assert.Equal(1UL, TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount("ability-bomb-bomb"));
            FrameLoop.RunUntil(() => TransactionDBManager.Instance.Statistics.kills.enemies >= kills + 3UL, 100);

            // The 30 s cooldown runs on game time, then the bomb can go again.
            FrameLoop.RunUntil(() => AbilityManager.Instance.IsAssignable(AbilityManager.Instance.GetAbilityInSlot(0)), 1200);
            Player.Person.Do("ability 0");
            Assert.Equal(2UL, TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount("ability-bomb-bomb"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheDeflectShieldTakesTheEnemyMissilesThatWouldHitTheShip()
        {
            PlayerBoot.FreshToLevel();
            // The shield unlocks after sector 10: put it into the first slot as the ability menu would then.
            AbilityManager.Instance.AssignAbility(0, PlayerShipConfigManager.Instance.GetAbilityConfigById("ability-shield-deflect"), false);
            FrameLoop.RunUntil(() => EnemyManager.Instance.GetAll().Count == 3 && !TimeManager.CutsceneActive);
            Destructible ship = PlayerShipHelper.PlayerShip.Destructible;
            Player.Person.Do("ability 0");
            float health = ship.HealthPercentage;
            // The missiles fired while the shield is on meet it; none is left to hit the ship once it is gone.
            FrameLoop.RunUntil(() => !UnityEngine.Object.FindObjectOfType<PlayerShieldUI>().Container.activeSelf, 1000);
            Player.Person.Do("wait 10");
            Assert.True(ship.HealthPercentage >= health);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ATapOnAFlyingChestOpensItsOfferAndTheWatchedAdPaysTheReward()
        {
            PlayerBoot.FreshToLevel();
            // A chest flies only while an ad is ready for it, from sector 3 on (Config/Global), the first within the
            // cooldown's variation (30 s of the clock); it crosses the middle of the field, where taps land.
            Player.Person.Do("ad ready");
            try
            {
                touchUntil(() => sector == 3 || UnityEngine.Object.FindObjectOfType<Chest>() != null);
                Assert.Equal(3, sector);
                FrameLoop.RunUntil(() =>
                {
                    Thread.Sleep(20);
                    return UnityEngine.Object.FindObjectOfType<Chest>() != null;
                }, 2000);
                touchUntil(() => ScreenController.MenuInstance.CurrentScreen is FlyingChestScreen, 600);

                // The offer's buttons take taps from the next frame on (TutorialAwareButton.Start), as a person sees it.
                Player.Person.Do("wait 1");
                Player.Person.Do("tap WatchButton");
                Assert.Equal("FlyingChest", IronSource.Agent.StandInShowingPlacement);
                Player.Person.Do("ad watched");
                Assert.True(TransactionDBManager.Instance.Statistics.chests.OpenedChests == 1);
                Assert.True(TransactionDBManager.Instance.Statistics.ads.chest == 1);
                FrameLoop.RunUntil(() => showing<PremiumRewardScreen>(ScreenController.UiFxOverlayInstance), 30);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                IronSource.Agent.StandInSetAdAvailable(false);
            }
        }

        [Fact]
        public void TheDimensionJumpFromTheDarkMatterShopResetsTheRunGrantsDarkMatterAndComesBackToTheLevel()
        {
            PlayerBoot.FreshToLevel();
            // Sector 22 opens the jump drive: taps, and the credits spent on missiles, machine gun and hull.
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 100");
                Player.Person.Do("tap UpgradeButton");
                foreach (int entry in new[] { 1, 1, 2, 4, 4 })
                {
                    Player.Person.Do("tap UpgradeButton " + entry);
                }
                Player.Person.Do("tap CloseButton");
                return TransactionDBManager.Instance.Statistics.progress.HighestSector >= 22;
            }, 200);
            double collected = TransactionDBManager.Instance.Inventory.Currencies.CollectedDarkMatter;
            int dimension = TransactionDBManager.Instance.Statistics.progress.Dimension;
            Assert.True(collected > 0);

            Player.Person.Do("tap ShopButton");
            Player.Person.Do("tap JumpButton");
            Assert.IsType<ConfirmDimensionJumpUI>(ScreenController.MenuInstance.CurrentScreen);
            Player.Person.Do("tap JumpButton");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.DimensionJump && SceneManager.GetActiveScene().name == "jumpeffect");
            Assert.Equal(dimension + 1, TransactionDBManager.Instance.Statistics.progress.Dimension);
            Assert.Equal(1, sector);
            Assert.Equal(0, TransactionDBManager.Instance.Inventory.Currencies.Credits);
            Assert.Equal(1, ShipManager.Instance.GetLevel(ShipPropertyType.Missile));
            Assert.Equal(collected, TransactionDBManager.Instance.Inventory.Currencies.DarkMatter);

            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && LevelContext.Instance != null && showing<PremiumRewardScreen>(ScreenController.UiFxOverlayInstance), 600);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
