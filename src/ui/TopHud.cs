/*
 * Keeps the top HUD's buttons in step with game progress and inventory. Start wires each button's
 * click handler and subscribes to singleton manager events, then runs the refresh handlers once,
 * because those events only fire on later changes. Each gated button has a lock test. Clicking an
 * unlocked button opens a shop or menu. Clicking a locked one pushes that button's warning overlay
 * and fades time to zero; the overlay's close callback pops it and hands control back to
 * TimeManager. Badges come from mail, achievements and new ship parts (settings), chest keys
 * (mineral shop), and a per-frame research poll.
 */
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.ui
{
    public class TopHud : MonoBehaviour
    {
        public TopHudButton SettingsButton;
        public GameObject SettingsHighlight;
        public GameObject SettingsBadge;

        public MainMenu MainMenu;

        public TopHudButton EliteBossButton;
        /// <summary>
        /// Each IScreen warning is pushed as an overlay only when its matching button is clicked
        /// while locked.
        /// </summary>
        public IScreen EliteBossWarning;

        public TopHudButton ResearchButton;
        public IScreen ResearchWarning;

        public TopHudButton MineralShopButton;
        public IScreen MineralShopWarning;

        public TopHudButton ShopButton;
        public IScreen DDriveWarning;

        public TopHudButton BoosterShopButton;
        public IScreen BoosterWarning;

        /// <summary>
        /// Handlers are attached before the initial refresh calls, so an event raised during setup
        /// is not lost.
        /// </summary>
        void Start()
        {
            //Setting Button
            SettingsButton.Button.Clicked += onSettingsButton;

            ShopButton.Button.Clicked += onShopButton;

            BoosterShopButton.Button.Clicked += onBoosterShopButton;

            EliteBossButton.Button.Clicked += onEliteBossButton;

            ResearchButton.Button.Clicked += onResearchButton;

            MineralShopButton.Button.Clicked += onMineralShopButton;

            // These singleton subscriptions are paired with removals in OnDestroy so events stop
            // reaching this HUD after it is gone.
            AchievementContext.Instance.AchievementUnlocked += checkSettingsBadge;
            ShipManager.Instance.ShipFragmentsChanged += onShipFragmentsChnaged;
            MailboxManager.Instance.NewMessagesReceived += onNewMailboxMessage;
            GameProgressManager.Instance.SectorChanged += onSectorChanged;

            WalletManager.Instance.InventoryChanged += onInventoryChanged;

            updateSettingsHighlight();
            checkSettingsBadge();

            // The initial refresh: TopHudButton.SetState always redraws on its first call, so
            // every gated button gets its correct look here even if its value is false.
            onSectorChanged();
            onInventoryChanged();

            // This runs after the badge and highlight checks, so the settings button always starts
            // in its active look.
            SettingsHighlight.SetActive(false);
            SettingsButton.SetState(true);
        }

        void OnDestroy()
        {
            SettingsButton.Button.Clicked -= onSettingsButton;
            ShopButton.Button.Clicked -= onShopButton;
            BoosterShopButton.Button.Clicked -= onBoosterShopButton;
            EliteBossButton.Button.Clicked -= onEliteBossButton;
            ResearchButton.Button.Clicked -= onResearchButton;

            // Unity's object truthiness skips this when the achievement context is already
            // destroyed or missing during teardown.
            if (AchievementContext.Instance)
            {
                AchievementContext.Instance.AchievementUnlocked -= checkSettingsBadge;
            }
            ShipManager.Instance.ShipFragmentsChanged -= onShipFragmentsChnaged;
            MailboxManager.Instance.NewMessagesReceived -= onNewMailboxMessage;
            GameProgressManager.Instance.SectorChanged -= onSectorChanged;

            WalletManager.Instance.InventoryChanged -= onInventoryChanged;
        }

        /// <summary>
        /// For example, HighestSector 10 unlocks the booster shop and 9 does not. The value is the
        /// highest sector reached, so it does not drop when the current sector changes.
        /// </summary>
        private bool isBoosterShopUnlocked()
        {
            int sector = GameProgressManager.Instance.HighestSector;
            return sector >= 10;
        }

        /// <summary>
        /// Same pattern as the booster shop with a higher bar: HighestSector 21 keeps the DDrive
        /// button locked, and 22 opens it.
        /// </summary>
        private bool isDDriveUnlocked()
        {
            int sector = GameProgressManager.Instance.HighestSector;
            return sector >= 22;
        }

        private bool isEliteBossUnlocked()
        {
            // Only dimension 2 and above unlocks this; dimension 1 keeps it locked.
            return GameProgressManager.Instance.Dimension > 1;
        }

        /// <summary>
        /// Returns true on the first item that qualifies. Event keys need strictly more than 100,
        /// so 100 keys gives false and 101 gives true. Any single mineral key of either kind is
        /// enough, as are untaken event rewards. The same test drives both the mineral shop unlock
        /// and its badge.
        /// </summary>
        private bool canOpenChest()
        {
            WalletManager wallet = WalletManager.Instance;
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Techtree_Event_Keys) > 100)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.MineralKey_1) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.MineralKey_2) > 0)
            {
                return true;
            }

            if (EventConfigManager.Instance.HasUntakenRewards())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recorded event progress alone unlocks the chest button. It therefore stays unlocked even
        /// after every key is spent; otherwise the button falls back to canOpenChest.
        /// </summary>
        private bool isChestUnlocked()
        {
            aldetor.transaction.db.Statistics statistics = TransactionDBManager.Instance.Statistics;
            if (statistics.eventProgress.HasEventProgress)
                return true;

            if (canOpenChest())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Research opens from dimension 2 onward. Before that, holding at least one of any of the
        /// nine dust, shard or core items is enough, checked in order and stopping at the first
        /// hit.
        /// </summary>
        private bool isResearchUnlocked()
        {
            if (GameProgressManager.Instance.Dimension > 1)
            {
                return true;
            }

            WalletManager wallet = WalletManager.Instance;
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Radogen_Dust) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Radogen_Shard) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Radogen_Core) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Gradon_Dust) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Gradon_Shard) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Gradon_Core) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Berium_Dust) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Berium_Shard) > 0)
            {
                return true;
            }
            if (wallet.GetItemCount(WalletManager.ConsumableItemType.Berium_Core) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The research button is also refreshed here because its dimension test can change with
        /// progress. The mineral shop button is left to onInventoryChanged.
        /// </summary>
        private void onSectorChanged()
        {
            EliteBossButton.SetState(isEliteBossUnlocked());
            ResearchButton.SetState(isResearchUnlocked());
            ShopButton.SetState(isDDriveUnlocked());
            BoosterShopButton.SetState(isBoosterShopUnlocked());
        }

        /// <summary>
        /// The mineral shop can be unlocked through event progress yet show no badge. The badge
        /// appears only when canOpenChest finds something usable right now.
        /// </summary>
        private void onInventoryChanged()
        {
            ResearchButton.SetState(isResearchUnlocked());
            MineralShopButton.SetState(isChestUnlocked());
            MineralShopButton.SetBadge(canOpenChest());
        }

        /// <summary>
        /// Every gated button handler follows this pattern: open the target when unlocked,
        /// otherwise show a warning overlay.
        /// </summary>
        private void onMineralShopButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (isChestUnlocked())
            {
                ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Mineral, "HUD_MineralShop");
            }
            else
            {
                GenericWarningOverlay.Config cfg = new GenericWarningOverlay.Config();
                // The close callback pops the overlay and lets TimeManager handle the menu pop,
                // undoing the time fade started below. Without it, time would stay faded to zero
                // after the warning closes.
                cfg.ClosedCallback = delegate
                {
                    ScreenController.MenuInstance.PopOverlay();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                };
                ScreenController.MenuInstance.PushOverlay(MineralShopWarning, cfg);
                // Fades the time factor to 0 over 0.3 with cubic-out easing while the warning is
                // shown.
                TimeManager.Instance.FadeTimeFactor(0f, 0.3f, util.SplineEasing.CubicOut);
            }
        }

        private void onResearchButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (isResearchUnlocked())
            {
                // Research opens inside MainMenu rather than through ShopHelper.
                MainMenu.ShowResearchMenu();
            }
            else
            {
                GenericWarningOverlay.Config cfg = new GenericWarningOverlay.Config();
                cfg.ClosedCallback = delegate
                {
                    ScreenController.MenuInstance.PopOverlay();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                };
                ScreenController.MenuInstance.PushOverlay(ResearchWarning, cfg);
                TimeManager.Instance.FadeTimeFactor(0f, 0.3f, util.SplineEasing.CubicOut);
            }
        }

        /// <summary>
        /// New mail only affects the settings badge, since the mail count is one of its three
        /// inputs.
        /// </summary>
        private void onNewMailboxMessage()
        {
            checkSettingsBadge();
        }

        private void onEliteBossButton(TutorialAwareButton tutorialAwareButton)
        {
            if (isEliteBossUnlocked())
            {
                // Elite boss uses the same dimension test as isEliteBossUnlocked, so it shares its
                // unlock point with research's first condition.
                MainMenu.ShowEliteBossMenu();
            }
            else
            {
                GenericWarningOverlay.Config cfg = new GenericWarningOverlay.Config();
                cfg.ClosedCallback = delegate
                {
                    ScreenController.MenuInstance.PopOverlay();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                };
                ScreenController.MenuInstance.PushOverlay(EliteBossWarning, cfg);
                TimeManager.Instance.FadeTimeFactor(0f, 0.3f, util.SplineEasing.CubicOut);
            }
        }

        /// <summary>
        /// The badge is the OR of three signals. For example, no mail and no untaken achievements
        /// but a new Jet part still shows the badge.
        /// </summary>
        private void checkSettingsBadge()
        {
            bool hasMail = MailboxManager.Instance.MessageCount > 0;
            bool hasUntakenAchievements = AchievementManager.Instance.HasUntakenAchievements();
            bool hasNewShip = ShipPartManager.Instance.HasNewPart(ShipPartType.Cockpit)
                           || ShipPartManager.Instance.HasNewPart(ShipPartType.Jet)
                           || ShipPartManager.Instance.HasNewPart(ShipPartType.Wing);

            SettingsButton.SetBadge(hasMail || hasUntakenAchievements || hasNewShip);
        }

        /// <summary>
        /// Completion is judged against the current UTC time, so it can change with no event. This
        /// is why Update calls it every frame.
        /// </summary>
        private void checkResearchBadge()
        {
            ResearchButton.SetBadge(TechtreeManager.Instance.HasCompletedResearch(TransactionDBManager.Instance.Statistics, System.DateTime.UtcNow));
        }

        private void onShopButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (isDDriveUnlocked())
            {
                // The shop button is gated by the DDrive sector test but opens the dark-matter
                // shop.
                ShopHelper.Instance.OpenShop(ShopHelper.ShopType.DarkMatter, "HUD_DDriveButton");
            }
            else
            {
                GenericWarningOverlay.Config cfg = new GenericWarningOverlay.Config();
                cfg.ClosedCallback = delegate
                {
                    ScreenController.MenuInstance.PopOverlay();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                };
                ScreenController.MenuInstance.PushOverlay(DDriveWarning, cfg);
                TimeManager.Instance.FadeTimeFactor(0f, 0.3f, util.SplineEasing.CubicOut);
            }
        }

        private void onBoosterShopButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (isBoosterShopUnlocked())
            {
                // Opens the booster shop with its own string identifier, like the other shop
                // buttons.
                ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, "HUD_BoosterShopButton");
            }
            else
            {
                GenericWarningOverlay.Config cfg = new GenericWarningOverlay.Config();
                cfg.ClosedCallback = delegate
                {
                    ScreenController.MenuInstance.PopOverlay();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                };
                ScreenController.MenuInstance.PushOverlay(BoosterWarning, cfg);
                TimeManager.Instance.FadeTimeFactor(0f, 0.3f, util.SplineEasing.CubicOut);
            }
        }

        private void onSettingsButton(TutorialAwareButton _btn)
        {
            // MainMenu invokes this delegate, which re-runs the highlight and badge checks so
            // changes made inside the game menu show up on the HUD.
            MainMenu.ShowGameMenu(delegate
            {
                updateSettingsHighlight();
                checkSettingsBadge();
            });
        }

        /// <summary>
        /// Ship fragment changes are routed only to the settings highlight refresh.
        /// </summary>
        private void onShipFragmentsChnaged()
        {
            updateSettingsHighlight();
        }

        private void updateSettingsHighlight()
        {
        }

        /// <summary>
        /// Polling is needed because research completion is time based and has no subscribed event
        /// here.
        /// </summary>
        void Update()
        {
            checkResearchBadge();
        }

    }
}
