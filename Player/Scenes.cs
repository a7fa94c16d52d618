// What each scene of the game holds, built in code as the scene files would hold it.
using System;
using System.Collections.Generic;
using System.Reflection;
using aldetor;
using aldetor.ui;
using aldetor.util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Each scene is a builder method that Build.Scene wraps and SceneManager.Register keeps under
    /// the scene's name. Program.Register runs Prefabs.Register before this, so the shared prefabs
    /// read here, such as Prefabs.Explosion and Prefabs.BackgroundPlane, exist before any builder
    /// uses them.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            // The boot scene is registered under Program.BootScene, the name Program.Main loads
            // first. boot, clearScene and main are built here, and every other scene comes from
            // OtherScenes.Register.
            SceneManager.Register(Program.BootScene, Build.Scene(buildBoot));
            SceneManager.Register("clearScene", Build.Scene(() => Build.Obj<ClearScene>("ClearScene")));
            SceneManager.Register("main", Build.Scene(buildMain));
            OtherScenes.Register();
        }

        /// <summary>
        /// The boot scene holds a camera and the Lifecycle object with its exit and consent
        /// screens. It then adds the fader, the loading canvas, the screen canvases, the loading
        /// bar and a GameDBContext with its own sync error screen.
        /// </summary>
        private static void buildBoot()
        {
            camera();
            Lifecycle lifecycle = Build.Obj<Lifecycle>("Lifecycle");
            // Build.Screen<T>() is called again with the same type, and name where one is given,
            // further down in this file. Those later calls reach a screen that is already wired,
            // for example to set its text templates.
            lifecycle.ExitGameScreen = Build.Screen<ExitGameScreen>();
            DSGVOScreen consent = Build.Screen<DSGVOScreen>();
            // The privacy policy, the address that the options' privacy button (OptionsTeamUI) opens.
            consent.PolicyLinkDE = consent.PolicyLinkEN = "https://www.iubenda.com/privacy-policy/8037777";
            lifecycle.DSVGOScreen = consent;
            lifecycle.DSVGODeniedScreen = Build.Screen<DSGVODeclinedScreen>();

            Build.Wire(Build.Obj<CanvasFader>("CanvasFader"));
            Build.Wire(Build.Obj<LoadingCanvas>("LoadingCanvas"));
            screenControllers();
            Build.Wire(Build.Obj<LoadingBar>("LoadingBar"));
            // The main scene builds its own GameDBContext in levelParts. That is why this scene
            // also wires one, with the same error screen type.
            Build.Obj<GameDBContext>("GameDBContext").ServerError = Build.Screen<ServerSyncErrorScreen>();
        }

        /// <summary>
        /// The main scene is built in this order: camera, screen canvases, the level context and
        /// its fighting parts, the speed lines, the HUD and the transition screens. After those
        /// come the notifications, the shop and the contexts for achievements, events, chests,
        /// server features, links and rating.
        /// </summary>
        private static void buildMain()
        {
            camera();
            screenControllers();
            LevelContext level = Build.Obj<LevelContext>("LevelContext");
            // levelParts writes straight into the three fields of level through its out
            // parameters. The level context therefore holds the exact objects that levelParts
            // creates.
            levelParts(out level.HyperDrive, out level.GameDBCtx, out level.ProgressUI);
            // The speed lines of a hyper drive.
            Hyperspeed speedlines = Build.Obj<Hyperspeed>("Speedlines");
            // This is a second Hyperspeed besides the one levelParts builds, set to the SpeedLines
            // type. Both get one child Plane renderer and a FadeSpeed of 1.
            speedlines.Type = Hyperspeed.HyperSpeedType.SpeedLines;
            speedlines.Planes.Add(Build.Obj<MeshRenderer>("Plane", speedlines));
            speedlines.FadeSpeed = 1;

            mainMenu();
            // transitionScreens returns the manager with the boss intro and the death and respawn
            // screens already set. The main scene adds the escape screen, which is an
            // IncommingBossScreen under another name, and the premium purchase screen.
            InGameTransitionManager transitions = transitionScreens();
            transitions.BossEscaped = Build.Screen<IncommingBossScreen>("BossEscapedScreen");
            // The ad placement goes on the DeathWarningScreen, the screen type that
            // transitionScreens assigns to PlayerDied.
            Build.Screen<DeathWarningScreen>().AdPlacementId = "ContinueFight";
            transitions.PremiumPurchase = Build.Screen<PremiumPurchaseScreen>();
            // In these templates ##1## is the slot for the first value and ##2## for the second.
            // "##1##" alone shows just the value.
            DataPrefabs.template(Build.Screen<PremiumPurchaseScreen>().ItemAmount, "##1##");

            // A single panel is shared. LevelNotifications, BroadcastMessageManager and
            // EventContext all receive this same NotificationsPanelUI.
            NotificationsPanelUI notifications = Build.Wire(Build.Obj<NotificationsPanelUI>("NotificationsPanel"));
            DataPrefabs.NotificationIcons(notifications);
            // The promotions' notifications, one shown at a time.
            Build.Wire(Build.Obj<PromoNotificationsUI>("PromoNotificationsUI"));
            LevelNotifications levelNotifications = Build.Obj<LevelNotifications>("LevelNotifications");
            levelNotifications.Notifications = notifications;
            Build.Obj<BroadcastMessageManager>("BroadcastMessageManager").Notifications = notifications;
            levelNotifications.DevMessageScreen = Build.Screen<DevMessageScreen>();
            levelNotifications.FBConflictScreen = Build.Screen<FacebookConflictScreen>();
            // The second conflict screen has the same type as the first but a separate name,
            // GoogleConflictScreen. It is reached by that name again in the loop below.
            levelNotifications.GoogleConflictScreen = Build.Screen<FacebookConflictScreen>("GoogleConflictScreen");
            levelNotifications.NewSavegameScreen = Build.Screen<NewSavegameScreen>();
            DataPrefabs.template(Build.Screen<NewSavegameScreen>().CloudStateText, "Sector ##1##, dimension ##2##");
            // Both conflict screens get identical summaries for the local and the remote save,
            // each with a sector and a dimension.
            foreach (FacebookConflictScreen conflict in new[] { Build.Screen<FacebookConflictScreen>(), Build.Screen<FacebookConflictScreen>("GoogleConflictScreen") })
            {
                DataPrefabs.template(conflict.LocalUserData, "Sector ##1##, dimension ##2##");
                DataPrefabs.template(conflict.RemoteUserData, "Sector ##1##, dimension ##2##");
            }
            levelNotifications.FacebookIntroScreen = Build.Screen<FacebookIntroScreen>();
            levelNotifications.DailyRaffleScreen = Build.Screen<DailyRaffleScreen>();
            levelNotifications.RaffleWheelScreen = Build.Screen<WheelOfFortuneScreen>();
            levelNotifications.OutdatedClientScreen = Build.Screen<OutdatedClientScreen>();
            levelNotifications.FreeCrytsalsMultiAd = Build.Screen<FreeCrystalScreen>();
            // NewVersionDetected is an OutdatedClientScreen under the name NewVersionScreen. It is
            // kept apart from the unnamed OutdatedClientScreen, which is also given to
            // FacebookHelper.
            levelNotifications.NewVersionDetected = Build.Screen<OutdatedClientScreen>("NewVersionScreen");

            // The shop receives references from ScreenRef, which are the WeakPrefetchableReference
            // kind that TutorialPrefabs also uses. It does not get the screen objects themselves.
            ShopHelper shop = Build.Obj<ShopHelper>("ShopHelper");
            shop.BoosterShop = Build.ScreenRef<BoosterShopScreen>();
            shop.PremiumShop = Build.ScreenRef<PremiumShopScreen>();
            shop.DarkMatterShop = Build.ScreenRef<DarkMatterShopScreen>();
            shop.MineralShop = Build.ScreenRef<MineralsShopScreen>();
            shop.PromoScreen = Build.ScreenRef<PromoScreen>();
            shop.PurchaseFailed = Build.ScreenRef<PurchaseFailedScreen>();
            shop.PremiumPurchaseFX = Build.ScreenRef<PremiumRewardScreen>();
            // The reward screen's effect fields are filled by rewardEffects right after the shop
            // gets its reference to that screen.
            rewardEffects(Build.Screen<PremiumRewardScreen>());
            shop.NotEnoughCrystals = Build.ScreenRef<NotEnoughCrystalsOverlay>();
            DataPrefabs.template(Build.Screen<NotEnoughCrystalsOverlay>().Text, "##1## more crystals needed");
            shop.NoMorePurchases = Build.ScreenRef<NoMorePurchasesOverlay>();
            shop.CrystalConfirm = Build.ScreenRef<ConfirmCrystalPurchaseUI>();
            shop.DarkMatterConfirm = Build.ScreenRef<ConfirmDarkMatterPurchaseUI>();
            // Passing true to GetComponentsInChildren also returns labels on inactive children.
            // That way hidden labels show their value too.
            foreach (LocalizableText label in Build.Screen<ConfirmDimensionJumpUI>().GetComponentsInChildren<LocalizableText>(true))
            {
                // The jump confirmation's labels show their value (the ##1## of the template): dark matter, sector, bonus.
                label.LocalizedText.Texts = new[] { "##1##" };
            }

            Build.Obj<TouchController>("TouchController");
            Build.Obj<InGameUIController>("InGameUIController");
            // The achievement context gets the unlock screen as its notification.
            Build.Obj<AchievementContext>("AchievementContext").AchievementNotification = Build.Screen<AchievementUnlockedScreen>();
            EventContext events = Build.Obj<EventContext>("EventContext");
            events.EliteBossSelection = Build.Screen<EliteBossSelectionScreen>();
            events.Notifications = notifications;
            // The chest screen gets the shared spinner from DataPrefabs before FlyingChestContext
            // receives the screen.
            FlyingChestScreen chestScreen = Build.Screen<FlyingChestScreen>();
            chestScreen.LoadingSpinner = DataPrefabs.Spinner;
            Build.Obj<FlyingChestContext>("FlyingChestContext").ChestScreen = chestScreen;
            // The friends and mailbox screens are each paired with their own please-wait overlay.
            ServerFunctionalityContext server = Build.Obj<ServerFunctionalityContext>("ServerFunctionalityContext");
            server.FriendsScreen = Build.Screen<FriendListScreen>();
            server.FriendsLoadingOverlay = Build.Screen<PleaseWaitFriendsOverlay>();
            server.MailboxScreen = Build.Screen<MailboxScreen>();
            server.MailboxLoadingOverlay = Build.Screen<PleaseWaitMailboxOverlay>();
            Build.Obj<DeepLinkContext>("DeepLinkContext").InviteScreen = Build.Screen<DeepLinkInviteScreen>();
            Build.Obj<RatingPopupContext>("RatingPopupContext").RatingScreen = Build.Screen<RatingPopupScreen>();
            FacebookHelper facebook = Build.Obj<FacebookHelper>("FacebookHelper");
            facebook.FBConflictScreen = Build.Screen<FacebookConflictScreen>();
            facebook.FBSettingsScreen = Build.Screen<FacebookLoginScreen>();
            facebook.OutdatedClientScreen = Build.Screen<OutdatedClientScreen>();
            Build.Obj<HudParticleManager>("HudParticleManager");
            Build.Obj<BossEventHudUI>("BossEventHudUI");
            Build.Wire(Build.Obj<TutorialGrayOut>("TutorialGrayOut"));
            Build.Obj<CameraShake>("CameraShake");
        }

        // The HUD: the main menu buttons at the bottom and the top bar.
        private static void mainMenu()
        {
            // The main menu canvas is the object holding the CanvasScaler. A CanvasContext of type
            // MainMenu is added to that object.
            Build.Obj<CanvasScaler>("MainMenuCanvas").gameObject.AddComponent<CanvasContext>().Type = CanvasContextType.MainMenu;
            MainMenu menu = Build.Obj<MainMenu>("MainMenu");
            menu.GameMenu = Build.Screen<GameMenuScreen>();
            DataPrefabs.template(Build.Screen<GameMenuScreen>().CloudWarning.ProgressText, "##1##%");
            menu.UpgradeMenu = Build.Screen<UpgradeMenuScreen>();
            menu.UpgradeMenuWOHull = Build.Screen<UpgradeMenuScreen>("UpgradeMenuWOHullScreen");
            // One UpgradePropertyEntry UI prefab serves both upgrade menus, the one with the hull
            // and the one without. Both read the same Prefetchable from it.
            UpgradePropertyEntryUI entry = Build.UiPrefab<UpgradePropertyEntryUI>("UpgradePropertyEntry");
            // The level and the levels that the button buys; the unlock sector shows with the locked row.
            DataPrefabs.template(entry.LevelLabel, "Level ##1## (+##2##)");
            DataPrefabs.into(entry.LockedGroup, entry.UnlockText);
            DataPrefabs.template(entry.UnlockText, "Unlocks at sector ##1##");
            // The casts hold because UpgradeMenu and UpgradeMenuWOHull were just assigned
            // UpgradeMenuScreen objects. These lines must therefore stay after those assignments.
            Prefetchable upgradeEntry = entry.GetComponent<Prefetchable>();
            ((UpgradeMenuScreen)menu.UpgradeMenu).UpgradePropertyEntry = upgradeEntry;
            ((UpgradeMenuScreen)menu.UpgradeMenuWOHull).UpgradePropertyEntry = upgradeEntry;
            menu.AbilityMenu = Build.Screen<AbilityMenuScreen>();
            menu.ResearchScreen = Build.Screen<ResearchScreen>();
            menu.EliteBossScreen = Build.Screen<EliteBossSelectionScreen>();
            // menu.UpgradeButton is read only after Build.Wire(menu). There it receives the
            // tutorial id UPGRADE_BUTTON, which the welcome tutorial highlights and waits for.
            Build.Wire(menu);
            TutorialPrefabs.UpgradeButton(menu.UpgradeButton);

            TopHud hud = Build.Obj<TopHud>("TopHud");
            hud.MainMenu = menu;
            // The five warning overlays share one type, GenericWarningOverlay, and are told apart
            // only by their names.
            hud.EliteBossWarning = Build.Screen<GenericWarningOverlay>("EliteBossWarning");
            hud.ResearchWarning = Build.Screen<GenericWarningOverlay>("ResearchWarning");
            hud.MineralShopWarning = Build.Screen<GenericWarningOverlay>("MineralShopWarning");
            hud.DDriveWarning = Build.Screen<GenericWarningOverlay>("DDriveWarning");
            hud.BoosterWarning = Build.Screen<GenericWarningOverlay>("BoosterWarning");
            Build.Wire(hud);
            Build.Obj<InventoryButton>("InventoryButton").InventoryScreen = Build.Screen<InventoryScreen>();
            DataPrefabs.ActiveItems(Build.Obj<ActiveItemsUI>("ActiveItemsUI"));
            // One CreditsUI is created under the top bar for every value of
            // WalletManager.Currency. Each is named after its value plus "UI", so adding a
            // currency adds a balance label.
            foreach (WalletManager.Currency currency in Enum.GetValues(typeof(WalletManager.Currency)))
            {
                // The balances in the top bar: the label (CreditsLabel) of each currency.
                Build.Wire(Build.Obj<CreditsUI>(currency + "UI", hud)).Currency = currency;
            }
            // The ship's shield bar, shown while a shield ability is on.
            Build.Wire(Build.Ui<PlayerShieldUI>("PlayerShieldUI", hud));
            // The frame counter (with its Text), which removes itself unless ClientInfoConfig.ShowDebugUI is set.
            Build.Ui<aldetor.debug.FpsDisplay>("FpsDisplay", hud);
        }

        // The effects that the reward screen shows (boss rewards, purchases ...): pooled UI prefabs, each of the kind the
        // screen reads from that field, with the HUD particle they send flying.
        private static void rewardEffects(PremiumRewardScreen screen)
        {
            // A single HudParticle prefab is shared by every effect that has a Particle field.
            Prefetchable particle = Build.UiPrefab<HudParticle>("HudParticle").GetComponent<Prefetchable>();
            // GetFields() lists public fields, and only those typed Prefetchable get an effect.
            // The field name picks the effect type from rewardKinds, with BossRewardGenericItemFX
            // for names not listed. For example, a field named Crystals gets a
            // BossRewardCrystalsFX prefab called "CrystalsFX", while an unlisted field gets a
            // generic item effect with its own name plus "FX".
            foreach (FieldInfo f in typeof(PremiumRewardScreen).GetFields())
            {
                if (f.FieldType == typeof(Prefetchable))
                {
                    Type kind = rewardKinds.TryGetValue(f.Name, out Type k) ? k : typeof(BossRewardGenericItemFX);
                    Component fx = Build.UiPrefab(kind, f.Name + "FX");
                    // GetField finds only a public field named Particle. For effect types without
                    // one, the null-conditional skips the assignment.
                    kind.GetField("Particle")?.SetValue(fx, particle);
                    // The amount (or name) the effect shows; the EP circle's points against those needed.
                    OtherScenes.labels(fx);
                    if (fx is BossRewardEPCircleFX circle)
                    {
                        DataPrefabs.template(circle.XPText, "##1##/##2##");
                    }
                    // The screen's field receives the effect's Prefetchable component, not the
                    // effect component itself.
                    f.SetValue(screen, fx.GetComponent<Prefetchable>());
                }
            }
        }

        /// <summary>
        /// Keys are matched exactly against field names, so a renamed field falls back to the
        /// generic item effect. Six names share PurchaseSucceededFX.
        /// </summary>
        private static readonly Dictionary<string, Type> rewardKinds = new Dictionary<string, Type>
        {
            { "PurchaseSucceeded", typeof(PurchaseSucceededFX) }, { "DailyRaffle", typeof(PurchaseSucceededFX) },
            { "BossDefeated", typeof(PurchaseSucceededFX) }, { "IdleLoot", typeof(PurchaseSucceededFX) },
            { "DimensionJump", typeof(PurchaseSucceededFX) }, { "GenericReward", typeof(PurchaseSucceededFX) },
            { "Crystals", typeof(BossRewardCrystalsFX) }, { "Credits", typeof(BossRewardCreditsFX) },
            { "DarkMatter", typeof(BossRewardDarkMatterFX) }, { "Ability", typeof(BossRewardUnlockAbilityFX) },
            { "ShipPart", typeof(BossRewardShipPartFX) }, { "EventToken", typeof(BossRewardGenericTokenFX) },
            { "Scrap", typeof(BossRewardScrapFX) }, { "EPCircle", typeof(BossRewardEPCircleFX) },
            { "Speedup", typeof(BossRewardGenericSpeedupFX) },
        };

        // The fighting parts of a level scene: hyper drive, server sync, progress, the scrolling background and hyper speed.
        internal static void levelParts(out HyperDriveContext hyperDrive, out GameDBContext gameDB, out GameProgressUI progress)
        {
            // Both the credit particles and the only explosion in the list use Prefabs.Explosion.
            hyperDrive = Build.Obj<HyperDriveContext>("HyperDriveContext");
            hyperDrive.CreditParticles = Prefabs.Explosion;
            hyperDrive.Explosions = new List<Prefetchable> { Prefabs.Explosion };
            gameDB = Build.Obj<GameDBContext>("GameDBContext");
            gameDB.ServerError = Build.Screen<ServerSyncErrorScreen>();
            progress = Build.Wire(Build.Obj<GameProgressUI>("GameProgressUI"));
            DataPrefabs.template(progress.SectorLabel, "##1##");
            // The scrolling background takes the shared plane prefab from Prefabs.
            Build.Obj<LevelBackgroundManager>("LevelBackgroundManager").ScrollingBackgroundPlane = Prefabs.BackgroundPlane;
            Hyperspeed hyperspeed = Build.Obj<Hyperspeed>("Hyperspeed");
            hyperspeed.Planes.Add(Build.Obj<MeshRenderer>("Plane", hyperspeed));
            hyperspeed.FadeSpeed = 1;
        }

        // The boss intro and the death and respawn screens of a level scene.
        internal static InGameTransitionManager transitionScreens()
        {
            // This method is internal so that other scene builders can reuse it. buildMain adds
            // further screens to the manager it returns.
            InGameTransitionManager transitions = Build.Obj<InGameTransitionManager>("InGameTransitionManager");
            transitions.BossIntroduction = Build.Screen<IncommingBossScreen>();
            transitions.PlayerDiedFX = Build.Screen<PlayerDiedScreen>();
            transitions.PlayerDied = Build.Screen<DeathWarningScreen>();
            transitions.PlayerRespawn = Build.Screen<PlayerRespawnScreen>();
            return transitions;
        }

        /// <summary>
        /// Both boot and main call this, so each scene gets its own camera and EventSystem. The
        /// returned Camera is not used by the builders in this file.
        /// </summary>
        internal static Camera camera()
        {
            GameObject camera = Build.Obj("Main Camera");
            // Unity's Camera.main looks cameras up by the MainCamera tag.
            camera.tag = "MainCamera";
            // Looking down on the level plane (y = 0): the ship near the bottom of the screen, enemies ahead (+z).
            camera.transform.position = new Vector3(0, 40, 12);
            // A 90° turn about x points the camera's view straight down along −y.
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            Build.Obj<EventSystem>("EventSystem");
            return camera.AddComponent<Camera>();
        }

        // One canvas per UI layer, each with its ScreenController.
        internal static void screenControllers()
        {
            // The four layers become canvases named after the type plus "Canvas", for example
            // MenuCanvas and TutorialCanvas. Each canvas gets a RectTransform before its
            // ScreenController is added.
            foreach (ScreenController.ScreenType type in new[] { ScreenController.ScreenType.Menu, ScreenController.ScreenType.UiFx, ScreenController.ScreenType.UiFxOverlay, ScreenController.ScreenType.Tutorial })
            {
                GameObject canvas = Build.Obj(type + "Canvas");
                canvas.AddComponent<RectTransform>();
                Build.Add<ScreenController>(canvas).Type = type;
            }
        }
    }
}
