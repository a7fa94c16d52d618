// The scenes that Lifecycle loads besides boot and main (idleReward, timeWarp, hangar, jumpeffect, eventBosses,
// syncDownScene), built in code as the scene files would hold them.
using System.Collections.Generic;
using aldetor;
using aldetor.ui;
using aldetor.util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class OtherScenes
    {
        private static Prefetchable loadingSpinner;
        private static Prefetchable shipPartEntry;
        private static Prefetchable shipColorEntry;

        public static void Register()
        {
            loadingSpinner = Build.Prefab<Prefetchable>("LoadingSpinner", "LoadingSpinner");
            shipPartEntry = partEntry();
            ShipColorEntryUI colorEntry = labels(Build.UiPrefab<ShipColorEntryUI>("ShipColorEntry"));
            colorEntry.Button.name = "ShipColor";
            shipColorEntry = colorEntry.GetComponent<Prefetchable>();
            // The time warp shows the idle reward screen too: IdleRewardScreen reads "USE_TIMEWARP" itself.
            SceneManager.Register("idleReward", Build.Scene(buildIdleReward));
            SceneManager.Register("timeWarp", Build.Scene(buildIdleReward));
            SceneManager.Register("hangar", Build.Scene(buildHangar));
            SceneManager.Register("jumpeffect", Build.Scene(buildJumpEffect));
            SceneManager.Register("eventBosses", Build.Scene(buildEventBosses));
            SceneManager.Register("syncDownScene", Build.Scene(buildSyncDown));
            gameMenuPlayer();
        }

        // The way into the hangar: the player panel of the game menu (GameMenuScreen) with its hangar button.
        private static void gameMenuPlayer()
        {
            GameMenuPlayerUI player = Build.Ui<GameMenuPlayerUI>("GameMenuPlayerUI", Build.Screen<GameMenuScreen>());
            GameMenuShip ship = Build.Prefab<GameMenuShip>("GameMenuShip", "GameMenuShip");
            ship.ShipContainer = Build.Obj("ShipContainer", ship).transform;
            ship.Camera = Build.Obj<Camera>("Camera", ship);
            player.Ship = ship.GetComponent<Prefetchable>();
            player.HangarLockedScreen = Build.Screen<HangarLockedScreen>();
            player.NoHangarDuringBossScreen = Build.Screen<HangarLockedScreen>("NoHangarDuringBossScreen");
            player.DeeplinkOverlay = Build.Screen<DeeplinkShareInviteOverlay>();
            labels(Build.Wire(player));
            // The version line with the count of transactions the server has not confirmed yet.
            Build.Wire(Build.Ui<GameMenuVersionUI>("GameMenuVersionUI", Build.Screen<GameMenuScreen>()));
        }

        // The offline (or time warp) reward: counts up, then the take button (or back) grants it and goes to the level.
        private static void buildIdleReward()
        {
            Scenes.camera();
            Scenes.screenControllers();
            IdleRewardScreen screen = Build.Obj<IdleRewardScreen>("IdleRewardScreen");
            screen.LoadingSpinner = loadingSpinner;
            labels(Build.Wire(screen));
            screen.adUI.LoadingSpinner = loadingSpinner;
        }

        // The hangar: the part list of the chosen type, the colours and the ship, turned by touch.
        private static void buildHangar()
        {
            Camera camera2D = Scenes.camera();
            Scenes.screenControllers();
            GameObject camera3D = Build.Obj("Camera3D");
            HangarShip ship = Build.Obj<HangarShip>("HangarShip");
            ship.Container = Build.Obj("Container", ship).transform;

            HangarMenu menu = Build.Obj<HangarMenu>("HangarMenu");
            menu.Ship = ship;
            menu.ShipPartEntry = shipPartEntry;
            menu.ColorSelection = Build.Ui<ColorSelectionUI>("ColorSelection", menu);
            menu.ColorSelection.ColorEntry = shipColorEntry;
            labels(Build.Wire(menu.ColorSelection));
            Build.Wire(menu);

            HangarTouch touch = Build.Obj<HangarTouch>("HangarTouch");
            touch.Ship = ship;
            touch.Camera3DTransform = camera3D;
            touch.Camera3D = Build.Add<Camera>(camera3D);
            touch.Camera2D = camera2D;
            Build.Wire(touch);

            HangarShipRenderHelper render = Build.Obj<HangarShipRenderHelper>("HangarShipRenderHelper");
            render.Camera = touch.Camera3D;
            Build.Wire(render);
        }

        // The jump to the next dimension: the ship is built, shown for a moment, and the level comes back.
        private static void buildJumpEffect()
        {
            Scenes.camera();
            Scenes.screenControllers();
            JumpEffectShip ship = Build.Obj<JumpEffectShip>("JumpEffectShip");
            ship.Container = Build.Obj("Container", ship).transform;
            Build.Obj<TimedSceneSwitch>("TimedSceneSwitch").Ship = ship;
        }

        // An event boss fight: the level's fighting parts, with EventLevelContext in place of LevelContext.
        private static void buildEventBosses()
        {
            Scenes.camera();
            Scenes.screenControllers();
            EventLevelContext level = Build.Obj<EventLevelContext>("EventLevelContext");
            Scenes.levelParts(out level.HyperDrive, out level.GameDBCtx, out level.ProgressUI);
            Scenes.transitionScreens();
            Build.Obj<ShopHelper>("ShopHelper").PremiumPurchaseFX = Build.ScreenRef<PremiumRewardScreen>();

            Build.Obj<TouchController>("TouchController");
            Build.Obj<InGameUIController>("InGameUIController");
            Build.Obj<HudParticleManager>("HudParticleManager");
            Build.Wire(Build.Obj<TutorialGrayOut>("TutorialGrayOut"));
            Build.Obj<CameraShake>("CameraShake");
        }

        // The download of the player's data from the server; then the game boots again.
        private static void buildSyncDown()
        {
            Scenes.camera();
            Scenes.screenControllers();
            SyncDownContext sync = Build.Obj<SyncDownContext>("SyncDownContext");
            sync.LoadingBar = Build.Wire(Build.Obj<LoadingBar>("LoadingBar"));
            sync.OutdatedClient = Build.Screen<OutdatedClientScreen>();
        }

        // A list entry of the hangar: a ship part with its five tier rows.
        private static Prefetchable partEntry()
        {
            ShipPartEntryUI entry = Build.UiPrefab<ShipPartEntryUI>("ShipPartEntry");
            for (int i = 0; i < entry.Modifiers.Length; i++)
            {
                entry.Modifiers[i] = Build.Wire(Build.Ui<ShipPartEntryModifierUI>("Modifier" + i, entry), 1);
            }
            entry.Button.name = "ShipPart";
            return labels(entry).GetComponent<Prefetchable>();
        }

        // The labels that show a value: their text is the value (the ##1## of the template).
        internal static T labels<T>(T root) where T : Component
        {
            foreach (LocalizableText label in root.GetComponentsInChildren<LocalizableText>(true))
            {
                label.LocalizedText.Texts = new[] { "##1##" };
            }
            return root;
        }
    }
}
