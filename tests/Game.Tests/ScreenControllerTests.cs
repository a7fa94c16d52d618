/*
 * Each test gets a fresh data folder, a Lifecycle and one ScreenController, then pushes, overlays
 * or queues screens built from hand-made prefabs. It drives them through button clicks and
 * Engine.Frame and checks the controller's stack count, current screen and overlay, and which tab
 * each screen shows. The prefab helpers build an inactive root carrying a Prefetchable with an id
 * and a Destroyable flag. They add the screen component and wire the fields it reads to child
 * objects.
 */
using aldetor;
using aldetor.conditions;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ScreenControllerTests
    {
        /// <summary>
        /// The single layer every test drives; xUnit builds a new class instance per test, so no
        /// stack carries over between tests.
        /// </summary>
        private readonly ScreenController menu;

        /// <summary>
        /// Runs before each test, so each test starts with an empty data folder and a new
        /// Lifecycle.
        /// </summary>
        public ScreenControllerTests()
        {
            GameRestart.FreshDataFolder();
            // The boot scene holds the Lifecycle (the screens register their back handlers there) and one
            // ScreenController per layer.
            new GameObject("Lifecycle").AddComponent<Lifecycle>();
            menu = new GameObject("MenuLayer").AddComponent<ScreenController>();
        }

        [Fact]
        public void PoppingAScreenShowsTheOneBelowWithTheTabItHad()
        {
            // Destroyable: the covered instance is destroyed, so the uncovered screen is a new instance and
            // its tab can only come from the data kept at Serialize.
            BoosterShopScreen shopPrefab = boosterShopPrefab(true);
            // The exit screen's prefab is not destroyable; only the shop's is.
            ExitGameScreen exitPrefab = exitGamePrefab();
            menu.PushScreen(shopPrefab, new BoosterShopScreen.Config());
            // A frame passes between the push and the tab click, as it would for a player.
            Engine.Frame();
            BoosterShopScreen shop = (BoosterShopScreen)menu.CurrentScreen;
            // Picks the items tab; the shop's default, as the queue test shows, is the ship-part
            // tab, so a restored items tab proves the choice was kept.
            shop.ItemsTabButton.Button.onClick.Invoke();

            // Ending the exit screen pops it, so the No click below brings the shop back.
            menu.PushScreen(exitPrefab, new ExitGameScreen.Config { EndedCallback = _yes => menu.PopScreen() });
            Assert.IsType<ExitGameScreen>(menu.CurrentScreen);
            // The push takes effect at once: the count goes from 1 to 2 before any frame runs.
            Assert.Equal(2, menu.ScreenCount);
            Engine.Frame();
            ((ExitGameScreen)menu.CurrentScreen).NoButton.onClick.Invoke();
            // The frame after the No click lets the pop finish, taking the count from 2 back to 1.
            Engine.Frame();

            BoosterShopScreen restored = Assert.IsType<BoosterShopScreen>(menu.CurrentScreen);
            Assert.NotSame(shop, restored);
            Assert.Equal(1, menu.ScreenCount);
            Assert.True(restored.gameObject.activeInHierarchy);
            Assert.True(restored.ItemsTab.gameObject.activeSelf);
            Assert.False(restored.ShipPartTab.gameObject.activeSelf);
            // The selected tab's button is left non-interactable; the other tab stays hidden.
            Assert.False(restored.ItemsTabButton.Button.interactable);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnOverlayPopsWithoutTouchingTheScreenStack()
        {
            menu.PushScreen(boosterShopPrefab(true), new BoosterShopScreen.Config());
            Engine.Frame();
            BoosterShopScreen shop = (BoosterShopScreen)menu.CurrentScreen;
            shop.ItemsTabButton.Button.onClick.Invoke();

            bool? answer = null;
            // The overlay's close callback pops the overlay and, through PopOverlay's
            // continuation, records the answer; a null answer would mean the continuation never
            // ran.
            menu.PushOverlay(yesNoPrefab(), new YesNoWarningOverlay.Config { ClosedCallback = _yes => menu.PopOverlay(() => answer = _yes) });
            YesNoWarningOverlay overlay = Assert.IsType<YesNoWarningOverlay>(menu.CurrentOverlay);
            // An overlay sits beside the stack: the shop stays the current screen.
            Assert.Same(shop, menu.CurrentScreen);
            Engine.Frame();
            overlay.YesButton.Button.onClick.Invoke();
            Engine.Frame();

            Assert.True(answer);
            Assert.Null(menu.CurrentOverlay);
            // The closed overlay's object is left inactive, and the shop is the same instance with
            // its items tab still shown.
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Same(shop, menu.CurrentScreen);
            Assert.Equal(1, menu.ScreenCount);
            Assert.True(shop.gameObject.activeInHierarchy);
            Assert.True(shop.ItemsTab.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AQueuedScreenAppearsWhenTheCurrentOneCloses()
        {
            menu.PushScreen(exitGamePrefab(), new ExitGameScreen.Config { EndedCallback = _yes => menu.PopScreen() });
            ExitGameScreen exit = (ExitGameScreen)menu.CurrentScreen;
            Engine.Frame();

            // A queued screen waits: the exit screen stays current and the count stays 1.
            menu.QueueScreen(boosterShopPrefab(false), new BoosterShopScreen.Config());
            Assert.Same(exit, menu.CurrentScreen);
            Assert.Equal(1, menu.ScreenCount);
            // No ends the exit screen, whose callback pops it; the queued shop then takes its
            // place.
            exit.NoButton.onClick.Invoke();
            Engine.Frame();

            BoosterShopScreen shop = Assert.IsType<BoosterShopScreen>(menu.CurrentScreen);
            // The count is still 1: the shop replaced the exit screen instead of stacking on it.
            Assert.Equal(1, menu.ScreenCount);
            Assert.False(exit.gameObject.activeSelf);
            Assert.True(shop.gameObject.activeInHierarchy);
            // No tab was clicked, so the ship-part tab is the one shown.
            Assert.True(shop.ShipPartTab.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        // The prefabs as the Player holds them: an inactive GameObject with the screen and a Prefetchable, the
        // fields the screen reads wired to child objects.
        private static BoosterShopScreen boosterShopPrefab(bool _destroyable)
        {
            GameObject root = prefabRoot("BoosterShopScreen", "screen-booster-shop", _destroyable);
            BoosterShopScreen screen = root.AddComponent<BoosterShopScreen>();
            screen.ClickCatcher = child<Button>(root, "ClickCatcher");
            screen.ItemsTabButton = tutorialButton(root, "ItemsTabButton");
            screen.ShipPartTabButton = tutorialButton(root, "ShipPartTabButton");
            screen.ItemsTab = tab(root, "ItemsTab");
            screen.ShipPartTab = tab(root, "ShipPartTab");
            return screen;
        }

        private static ExitGameScreen exitGamePrefab()
        {
            GameObject root = prefabRoot("ExitGameScreen", "screen-exit-game", false);
            ExitGameScreen screen = root.AddComponent<ExitGameScreen>();
            screen.YesButton = child<Button>(root, "YesButton");
            screen.NoButton = child<Button>(root, "NoButton");
            screen.ClickCatcher = child<Button>(root, "ClickCatcher");
            return screen;
        }

        private static YesNoWarningOverlay yesNoPrefab()
        {
            GameObject root = prefabRoot("YesNoWarningOverlay", "overlay-yes-no", false);
            YesNoWarningOverlay screen = root.AddComponent<YesNoWarningOverlay>();
            screen.ClickCatcher = child<Button>(root, "ClickCatcher");
            screen.YesButton = tutorialButton(root, "YesButton");
            screen.NoButton = tutorialButton(root, "NoButton");
            return screen;
        }

        /// <summary>
        /// The root is made inactive before its components are added, so Unity does not wake them
        /// on the prefab itself.
        /// </summary>
        private static GameObject prefabRoot(string _name, string _id, bool _destroyable)
        {
            GameObject root = new GameObject(_name);
            root.SetActive(false);
            Prefetchable prefetchable = root.AddComponent<Prefetchable>();
            prefetchable.Id = _id;
            prefetchable.Destroyable = _destroyable;
            return root;
        }

        private static T child<T>(GameObject _parent, string _name) where T : Component
        {
            GameObject go = new GameObject(_name);
            // Passing false keeps the child's local transform as created instead of preserving its
            // world position.
            go.transform.SetParent(_parent.transform, false);
            return go.AddComponent<T>();
        }

        private static TutorialAwareButton tutorialButton(GameObject _parent, string _name)
        {
            Button button = child<Button>(_parent, _name);
            button.gameObject.AddComponent<CanvasGroup>();
            // Each tutorial button gets a CanvasGroup beside it, and its Activation is given an
            // empty condition list rather than none.
            TutorialAwareButton tutorialButton = button.gameObject.AddComponent<TutorialAwareButton>();
            tutorialButton.Activation = new GameConditionList();
            return tutorialButton;
        }

        private static BoosterShopTabUI tab(GameObject _parent, string _name)
        {
            // Each tab has its own ClickCatcher child, separate from the screen's.
            BoosterShopTabUI tab = child<BoosterShopTabUI>(_parent, _name);
            tab.ClickCatcher = child<Button>(tab.gameObject, "ClickCatcher");
            return tab;
        }
    }
}
