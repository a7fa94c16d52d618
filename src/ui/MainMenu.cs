/*
 * Runs the main menu HUD. It keeps a static instance of itself, opens submenus as screens pushed
 * onto ScreenController.MenuInstance, and keeps the upgrade hint and the new-ability badge
 * current. Start wires the buttons and the game events, and OnDestroy unhooks the events. The
 * upgrade hint is recomputed when credits rise, when the upgrade screen closes, and after a failed
 * boss fight. The badge is recomputed on sector change, on menu close and when the ability screen
 * closes. Game, research and elite boss menus can pause time while open and restore it on close.
 * Event levels suppress both the hint and the badge.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;
using aldetor;
using aldetor.ui;
using aldetor.transaction;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class MainMenu : MonoBehaviour
	{
		/// <summary>
		/// Only the first MainMenu to wake becomes the instance; later ones leave it unchanged.
		/// </summary>
		private static MainMenu instance;
		
		public TutorialAwareButton ClickCatcher;

		[Header("Upgrades")]
		public TutorialAwareButton UpgradeButton;
		public GameObject UpgradeNowHighlight;
        public Highlight ExtendedHighlight;
        public GameObject AutoUpgradeBadge;

        [Header("Ability")]
        public TutorialAwareButton AbilityMenuButton;
        public GameObject NewAbilityBadge;

        [Header("Screens")]
        public IScreen GameMenu;
		public IScreen UpgradeMenu;
        public IScreen UpgradeMenuWOHull;
        public IScreen AbilityMenu;
        public IScreen ResearchScreen;
        public IScreen EliteBossScreen;


        private Transform activeMenu;
		
		public static MainMenu Instance { get { return instance; } }
		
		void Awake()
		{
			if(instance == null)
			{
				instance = this;
			}
		}

		void Start()
		{
            if (AutoUpgradeBadge != null)
                AutoUpgradeBadge.SetActive(false);

            ClickCatcher.gameObject.SetActive(false);
			ClickCatcher.Clicked += onClickCatcher;

			UpgradeButton.Clicked += onUpgradeButton;
            AbilityMenuButton.Clicked += onAbilityButton;

            GameProgressManager.Instance.BossStateChanged += onBossStateChanged;
            GameProgressManager.Instance.SectorChanged += onSectorChanged;
            WalletManager.Instance.CreditsIncreased += onCreditsIncreased;

            updateNewAbilityBadge();

            updateUpgradeHighlight();
        }

        public void SetAutoUpgradeBadge(bool _val)
        {
            if (AutoUpgradeBadge != null)
                AutoUpgradeBadge.SetActive(_val);
        }
		
		void OnDestroy()
		{
            GameProgressManager.Instance.BossStateChanged -= onBossStateChanged;
            GameProgressManager.Instance.SectorChanged -= onSectorChanged;
            WalletManager.Instance.CreditsIncreased -= onCreditsIncreased;

            // Clears the static instance only when this object is the one registered, so a second
            // MainMenu being destroyed does not clear it.
            if (instance != null && instance.GetInstanceID() == this.GetInstanceID())
			{
				instance = null;
			}
		}

        public void TriggerUpgradeNowHighlight()
        {
            bool isEventLevel = EventLevelContext.Instance != null;

            // This only turns the hint on; updateUpgradeHighlight or the upgrade button turns it
            // off.
            if (upgradePossible() && !isEventLevel)
            {
                UpgradeNowHighlight.SetActive(true);
            }
        }

        private void onBossStateChanged()
        {
            bool isEventLevel = EventLevelContext.Instance != null;

            //Show upgrade now arrow hint
            if(!GameProgressManager.Instance.IsBossFightInProgress  && GameProgressManager.Instance.LastBossFailed)
            {
                if (upgradePossible() && !isEventLevel)
                {
                    UpgradeNowHighlight.SetActive(true);
                }
            }
        }

        private void onSectorChanged()
        {
            updateNewAbilityBadge();
        }

        private void updateNewAbilityBadge()
        {
            AbilityManager am = AbilityManager.Instance;
            ReadOnlyCollection <PlayerShipAbilityConfig> allAbilities = PlayerShipConfigManager.Instance.AllAbilities;
            int currHighestSector = GameProgressManager.Instance.HighestSector;

            bool newAbility = false;
            for(int x = 0; x < allAbilities.Count; x++)
            {
                PlayerShipAbilityConfig ability = allAbilities[x];

                bool unlocked = ability.IsUnlocked(TransactionDBManager.Instance.Statistics, TransactionDBManager.Instance.ShipData);
                // The badge shows if at least one ability is unlocked, is not a tutorial ability
                // and has not been seen; the loop stops at the first match.
                if (unlocked && 
                    !am.IsTutorialAbility(ability.Id) &&
                    !ShipManager.Instance.HasSeenAbility(ability.Id))
                {
                    newAbility = true;
                    break;
                }
            }

            bool isEventLevel = EventLevelContext.Instance != null;
            NewAbilityBadge.SetActive( newAbility && !isEventLevel);
        }
		
		private void onClickCatcher(TutorialAwareButton _button)
		{
			closeActiveMenu();
		}

		public void CloseMenu()
		{
			closeActiveMenu();
		}
		
		private void closeActiveMenu()
		{
            updateNewAbilityBadge();

            // Clears all pushed screens before the legacy activeMenu path below.
            ScreenController.MenuInstance.ClearScreens();
            
            if(activeMenu != null)
			{
                IMenuUI mu = activeMenu.gameObject.GetComponent<IMenuUI>();

                if (mu != null)
                {
                    // Unhooks before hiding so a Close raised during Hide cannot re-enter this
                    // method.
                    mu.Close -= closeActiveMenu;
                    mu.Hide();
                }
                
                activeMenu.gameObject.SetActive(false);
				activeMenu = null;
			}
			ClickCatcher.gameObject.SetActive(false);
			// Restores normal time speed over 0.3 seconds, undoing any pause from the Show
			// methods.
			TimeManager.Instance.FadeTimeFactor(1, 0.3f, SplineEasing.CubicOut);


        }
		
		private void onUpgradeButton(TutorialAwareButton _button)
		{
            // Opening the upgrade screen dismisses the hint; it is recomputed when that screen
            // closes.
            UpgradeNowHighlight.SetActive(false);

            UpgradeMenuScreen.Config conf = new UpgradeMenuScreen.Config();
            conf.CloseCallback = () => 
            {
                ScreenController.MenuInstance.PopScreen();

                updateUpgradeHighlight();
            };
            
            // Picks the layout without the hull property when the hull feature is off, matching
            // canUpgradeTimes.
            if(FeatureToggles.HasHull)
                ScreenController.MenuInstance.PushScreen(UpgradeMenu, conf);
            else
                ScreenController.MenuInstance.PushScreen(UpgradeMenuWOHull, conf);
        }

        private void onAbilityButton(TutorialAwareButton _tutorialAwareButton)
        {
            AbilityMenuScreen.Config conf = new AbilityMenuScreen.Config();
            conf.CloseCallback = () => {     
                 ScreenController.MenuInstance.PopScreen();
   
                 updateNewAbilityBadge();
             };

            ScreenController.MenuInstance.PushScreen(AbilityMenu, conf);
        }

        public void ShowGameMenu( Action _callback = null )
		{
			// Closes whatever is open first, which also resets the time factor to 1.
			closeActiveMenu();

            GameMenuScreen.Config conf = new GameMenuScreen.Config();
            // On close, pops the screen, fades time back to 1, then runs the caller's callback.
            conf.CloseCallback = () => {
                ScreenController.MenuInstance.PopScreen();

                TimeManager.Instance.FadeTimeFactor(1, 0.3f, SplineEasing.CubicOut);

                if (_callback != null)
                    _callback();
            };

            ScreenController.MenuInstance.PushScreen(GameMenu, conf);

            // The fade to 0 starts after the push, and only when the setting asks for pausing.
            if (SettingsManager.PauseGameInMenu)
                TimeManager.Instance.FadeTimeFactor(0, 0.3f, SplineEasing.CubicOut);
        }

        public void ShowResearchMenu( Action _callback = null )
        {
            closeActiveMenu();

            ResearchScreen.Config conf = new ResearchScreen.Config();
            conf.ClosedCallback = () => {
                ScreenController.MenuInstance.PopScreen();

                TimeManager.Instance.FadeTimeFactor(1, 0.3f, SplineEasing.CubicOut);

                if (_callback != null)
                    _callback();
            };

            ScreenController.MenuInstance.PushScreen(ResearchScreen, conf);

            if (SettingsManager.PauseGameInMenu)
                TimeManager.Instance.FadeTimeFactor(0, 0.3f, SplineEasing.CubicOut);
        }

        public void ShowEliteBossMenu( Action _callback = null )
        {
            closeActiveMenu();

            EliteBossSelectionScreen.Config conf = new EliteBossSelectionScreen.Config();
            conf.ClosedCallback = () => {
                ScreenController.MenuInstance.PopScreen();

                TimeManager.Instance.FadeTimeFactor(1, 0.3f, SplineEasing.CubicOut);

                if (_callback != null)
                    _callback();
            };

            ScreenController.MenuInstance.PushScreen(EliteBossScreen, conf);

            if (SettingsManager.PauseGameInMenu)
                TimeManager.Instance.FadeTimeFactor(0, 0.3f, SplineEasing.CubicOut);
        }
		
		
        /// <summary>
        /// Maps the player's chosen upgrade multiplier to a level count: Factor10 gives 10,
        /// Factor100 gives 100, and any other value gives 1.
        /// </summary>
        private bool upgradePossible()
        {
            ShipManager shipManager = ShipManager.Instance;

            int factor = 1;
            if (shipManager.UpgradeFactor == UpgradeMultiplierSelection.MultiplierType.Factor10)
                factor = 10;
            else if (shipManager.UpgradeFactor == UpgradeMultiplierSelection.MultiplierType.Factor100)
                factor = 100;

            return canUpgradeTimes(factor);
        }

        /// <summary>
        /// Returns true if any unlocked property can be upgraded _times levels with the current
        /// credits. For example, with 500 credits and a missile cost of 450 for 10 levels,
        /// canUpgradeTimes(10) is true. Hull counts only when the hull feature is on.
        /// </summary>
        private bool canUpgradeTimes(int _times)
        {
            ShipManager shipManager = ShipManager.Instance;
            
            double credits = WalletManager.Instance.Credits;

            if (shipManager.IsShipPropertyUnlocked(ShipPropertyType.Missile) &&
                shipManager.GetShipPropertyUpgradeCost(ShipPropertyType.Missile, _times) <= credits)
                return true;

            if (shipManager.IsShipPropertyUnlocked(ShipPropertyType.MachineGun) &&
                shipManager.GetShipPropertyUpgradeCost(ShipPropertyType.MachineGun, _times) <= credits)
                return true;

            if (shipManager.IsShipPropertyUnlocked(ShipPropertyType.Abilities) &&
                shipManager.GetShipPropertyUpgradeCost(ShipPropertyType.Abilities, _times) <= credits)
                return true;

            if( FeatureToggles.HasHull && shipManager.IsShipPropertyUnlocked(ShipPropertyType.Hull) &&
                shipManager.GetShipPropertyUpgradeCost(ShipPropertyType.Hull, _times) <= credits)
                return true;

            return false;
        }

        private void updateUpgradeHighlight()
        {
            bool hasEventLevel = EventLevelContext.Instance != null;

            //Show upgrade now arrow hint
            UpgradeNowHighlight.SetActive(upgradePossible() && !hasEventLevel);


            if (ExtendedHighlight != null)
            {
                // Only for highest sectors 3 through 49 is the extended highlight set; outside
                // that range it keeps its last state.
                if (GameProgressManager.Instance.HighestSector < 50 && GameProgressManager.Instance.HighestSector > 2)
                    ExtendedHighlight.SetHighlight(canUpgradeTimes(10) && !hasEventLevel);
            }
        }

        private void onCreditsIncreased(double _d)
        {
            updateUpgradeHighlight();
        }

	}
}
