/*
 * Drives one event boss fight in its own scene, from loading through intro, fight, near-death
 * continue, and win or loss, then back to the level. A private state machine with an explicit
 * table of allowed transitions guards every step, and each step runs as a chain of callbacks from
 * screen fades, transitions and the boss command group. Start reads the event id and the chosen
 * ship configuration from InterSceneContext, applies a friend's ship or clears overrides, resets
 * managers, then builds the player ship and enters the boss intro. Win and loss each record a
 * transaction with energy usage and optional friend id, then fade out, set GAME_OPEN_EVENT_MENU
 * and switch the lifecycle back to Level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.balancing;
using aldetor.config;
using aldetor.statemachine;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;

namespace aldetor {

    public class EventLevelContext : MonoBehaviour {

        public enum ContextState {
            Init,
            BossIntro,
            BossFight,
            BossLethalDamage,
            BossWon,
            BossLost,
            PlayerDied
        }

        public GameProgressUI ProgressUI;

        [Header("Sub Context")]
        public HyperDriveContext HyperDrive;
        public GameDBContext GameDBCtx;

        private DateTime startTime;
        private DateTime localStartTime;
        private DateTime bossFightStartTime;
        private bool usePlayerConfiguration = true;
        private string friendConfigurationId;
        /// <summary>
        /// Each key lists the states it may move to; a state missing from its own set can still be
        /// re-entered, because switchState also accepts the current state.
        /// </summary>
        private Dictionary<ContextState, HashSet<ContextState>> allowedTransitions = new Dictionary<ContextState, HashSet<ContextState>>(){
            {ContextState.Init, new HashSet<ContextState>(){ContextState.BossIntro}},
            {ContextState.BossIntro, new HashSet<ContextState>(){ContextState.BossFight}},
            {ContextState.BossFight, new HashSet<ContextState>(){ContextState.BossWon, ContextState.BossLethalDamage, ContextState.BossLost}},
            {ContextState.BossLethalDamage, new HashSet<ContextState>(){ContextState.BossLost, ContextState.BossFight}},
            {ContextState.BossWon, new HashSet<ContextState>(){ContextState.BossIntro}},
            {ContextState.BossLost, new HashSet<ContextState>(){ContextState.BossIntro}},
            {ContextState.PlayerDied, new HashSet<ContextState>(){ContextState.BossIntro}},
        };
        /// <summary>
        /// Defaults to Init, the enum's first value, so Start's switch to Init succeeds as a
        /// same-state call.
        /// </summary>
        private ContextState state;

        public ContextState State { get { return state; } }

        public event Action<ContextState> StateChanged;

        /// <summary>
        /// Returns true for an allowed transition or a repeat of the current state, but
        /// StateChanged fires only on a real change. For example BossFight to BossWon fires the
        /// event, BossFight to BossFight returns true silently, and BossIntro to BossWon logs an
        /// error and returns false. Callers bail out on false, which stops duplicate callbacks from
        /// re-running a step.
        /// </summary>
        private bool switchState(ContextState _nextState)
        {
            if (state == _nextState || allowedTransitions[state].Contains(_nextState)) {

                bool changedState = state != _nextState;

                state = _nextState;

                if (changedState && StateChanged != null) StateChanged(state);

                return true;
            }
            else {
                Debug.LogError("[EventLevelContext] Not allowed transition from " + state + " to " + _nextState);
                return false;
            }
        }

        private static EventLevelContext instance;

        public static EventLevelContext Instance { get { return instance; } }

        void Awake() {
            // A second copy destroys its whole GameObject, leaving the first as Instance.
            if (instance != null && instance.GetInstanceID() != GetInstanceID()) {
                Destroy(gameObject);
                return;
            }

            instance = this;
        }

        void OnDestroy() {
            // Start subscribes this handler, so OnDestroy removes it to keep BountyRushContext
            // from calling into a destroyed object.
            BountyRushContext.Instance.Changed -= onBountyRushChanged;
            if (instance != null && instance.GetInstanceID() == GetInstanceID()) {
                instance = null;
            }
        }

        private string eventId;
        private CommandGroupHandler commandGroupHandler = new CommandGroupHandler();
        /// <summary>
        /// Counts continues bought in this fight; reset each time the boss intro runs.
        /// </summary>
        private int repairsUsed;
        private bool bountyRushBoostActive;
        
        public int RepairsUsed { get { return repairsUsed; } }

        private void ResetRepairsUsed() {
            repairsUsed = 0;
        }

        /// <summary>
        /// Starts with a zero limit and is replaced per fight with the sector's boss DPS once the
        /// boss group is activated.
        /// </summary>
        private aldetor.util.DPSCounter dpsCounter = new DPSCounter(0);

        private void setDPSLimit(double _limit) {
            dpsCounter = new DPSCounter(_limit);
        }

        public void CommitDamage(double _damage) {
            dpsCounter.CommitDamage(_damage);
        }

        /// <summary>
        /// The result depends only on the state: damage lands only during BossFight, so intro,
        /// near-death and result phases block it.
        /// </summary>
        public bool IsDamageAllowedForGroup(double _damage) {
            if (state == ContextState.BossFight) {
                return true;
            }

            return false;
        }

        private PlayerShip playerShip;

        public PlayerShip PlayerShip { get { return playerShip; } }

        private void ensurePlayerShip() {

            // Creates the ship only once and wires its lethal-damage and death events;
            // destroyPlayerShip removes these handlers before releasing the ship.
            if (playerShip == null) {

                playerShip = PlayerShipHelper.CreatePlayerShip();

                playerShip.BeforeLethalPlayerDamage += onBeforeLethalDamage;
                playerShip.Destructible.Died += onPlayerDied;
            }
        }

        private void destroyPlayerShip() {
            playerShip.BeforeLethalPlayerDamage -= onBeforeLethalDamage;
            playerShip.Destructible.Died -= onPlayerDied;
            PlayerShipHelper.DestroyPlayerShip(playerShip);
            playerShip = null;
        }

        /// <summary>
        /// Raised before the player would die in a fight. It moves to BossLethalDamage, makes both
        /// ship and boss invincible, freezes time and asks the player whether to continue.
        /// </summary>
        private void onBeforeLethalDamage() {
            // Outside BossFight, for example during the intro, this hook does nothing.
            if (state != ContextState.BossFight) {
                return;
            }

            if (!switchState(ContextState.BossLethalDamage)) {
                return;
            }

            Debug.Log("Before player died! " + commandGroupHandler.GetBossDamage());

            playerShip.SetInvincibleMode(true);
            commandGroupHandler.MakeInvincible(true);

            TimeManager.Instance.SetTimeFactor(0.0f);
            TimeManager.Instance.SetCutsceneActive(true);

            TutorialManager.Instance.TriggerTutorial();            

            InGameTransitionManager.Instance.ShowPlayerDied((_continue) => {
                // Continuing costs a repair: health is restored to full (1.0) and abilities reset
                // before returning to BossFight, where invincibility is lifted and time fades back
                // to normal speed over 0.3 seconds.
                if (_continue) {

                    repairsUsed += 1;

                    playerShip.Destructible.RestoreHealth(1.0f);

                    AbilityManager.Instance.ResetAbilities();

                    if (switchState(ContextState.BossFight)) {
                        commandGroupHandler.MakeInvincible(false);
                        playerShip.Destructible.SetInvincible(false);

                        TimeManager.Instance.SetCutsceneActive(false);
                        TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
                    }
                }
                else {
                    // Declining counts as a loss without escape, recording the boss damage done so
                    // far.
                    switchToBossLostState(false);
                }
            });
        }

        /// <summary>
        /// Runs only if the switch to PlayerDied succeeds. After a two-second fade to black it
        /// clears menus, restores time, kills the boss group, rebuilds the player ship and fades
        /// back in before returning the lifecycle to Level.
        /// </summary>
        private void onPlayerDied(Destructible _destructible) {

            if (!switchState(ContextState.PlayerDied)) {
                return;
            }

            TimeManager.Instance.SetCutsceneActive(true);

            CanvasFader.Instance.FadeToBlack(2.0f, () => {
                
                ScreenController.MenuInstance.ClearScreens();
                TimeManager.Instance.SetTimeFactor(1.0f);
                
                commandGroupHandler.KillActiveGroup(() => {

                    MainMenu mainMenu = GameObject.FindObjectOfType<MainMenu>();

                    if (mainMenu != null) {
                        mainMenu.TriggerUpgradeNowHighlight();
                    }

                    // kill all abilities
                    AbilityManager.Instance.ResetAbilities();
                    
                    // The ship is destroyed and recreated so the next scene starts with fresh
                    // health and handlers.
                    destroyPlayerShip();
                    
                    ensurePlayerShip();

                    CanvasFader.Instance.FadeToTransparent(2.0f, () => {
                        TimeManager.Instance.SetCutsceneActive(false);
                        Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
                    });
                });
            });
        }

        /// <summary>
        /// Sector for the boss at the player's current event progress, or 1 when the event id has
        /// no config.
        /// </summary>
        public int GetEventBossSector() {
            var eventConfig = EventConfigManager.Instance.GetById(eventId);
            if (eventConfig != null) {
                int currentLevel = TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(eventId);
                return eventConfig.GetEventBossSector(currentLevel);
            }

            return 1;
        }

        void Start() {
            
            // UTC start time goes into energy-usage records; local time goes with the friend id.
            startTime = DateTime.UtcNow;
            localStartTime = DateTime.Now;

            if (!switchState(ContextState.Init)) {
                return;
            }

            ProgressUI.HideProgressBar();

            // The event id key is left in InterSceneContext until the fight ends, while the friend
            // selection keys are cleared at once so they do not leak into a later event.
            eventId = InterSceneContext.Instance.Get<string>("GAME_EVENT_ID", string.Empty);

            usePlayerConfiguration = InterSceneContext.Instance.Get<bool>("GAME_EVENT_PLAYER_SELECTED", true);
            friendConfigurationId = null;
            if (!usePlayerConfiguration) {
                friendConfigurationId = InterSceneContext.Instance.Get<string>("GAME_EVENT_FRIEND_ID", null);
            }

            InterSceneContext.Instance.Clear("GAME_EVENT_PLAYER_SELECTED");
            InterSceneContext.Instance.Clear("GAME_EVENT_FRIEND_ID");

            // With a friend selected, that user's cockpit, jet and wing parts, fragments, styles,
            // four upgrade levels, three tech slots and four permanent boosts override the
            // player's own. If the friend entry is not found, nothing is overridden here.
            if (!usePlayerConfiguration)
            {
                UserInfoManager.SearchUserEntry selectedUser = UserInfoManager.Instance.GetUserInfo(friendConfigurationId);

                if (selectedUser != null)
                {
                    ShipManager.Instance.OverrideShipPart(ShipPartType.Cockpit, selectedUser.GetShipPart(ShipPartType.Cockpit));
                    ShipManager.Instance.OverrideShipPart(ShipPartType.Jet, selectedUser.GetShipPart(ShipPartType.Jet));
                    ShipManager.Instance.OverrideShipPart(ShipPartType.Wing, selectedUser.GetShipPart(ShipPartType.Wing));

                    ShipManager.Instance.OverrideFragments(selectedUser.GetShipPart(ShipPartType.Cockpit), selectedUser.GetShipFragments(ShipPartType.Cockpit));
                    ShipManager.Instance.OverrideFragments(selectedUser.GetShipPart(ShipPartType.Jet), selectedUser.GetShipFragments(ShipPartType.Jet));
                    ShipManager.Instance.OverrideFragments(selectedUser.GetShipPart(ShipPartType.Wing), selectedUser.GetShipFragments(ShipPartType.Wing));

                    ShipManager.Instance.OverrideShipStyle(ShipPartType.Cockpit, selectedUser.GetShipStyle(ShipPartType.Cockpit));
                    ShipManager.Instance.OverrideShipStyle(ShipPartType.Jet, selectedUser.GetShipStyle(ShipPartType.Jet));
                    ShipManager.Instance.OverrideShipStyle(ShipPartType.Wing, selectedUser.GetShipStyle(ShipPartType.Wing));

                    ShipManager.Instance.OverrideShipPropertyValue(ShipPropertyType.MachineGun, selectedUser.GetUpgrade(ShipPropertyType.MachineGun));
                    ShipManager.Instance.OverrideShipPropertyValue(ShipPropertyType.Missile, selectedUser.GetUpgrade(ShipPropertyType.Missile));
                    ShipManager.Instance.OverrideShipPropertyValue(ShipPropertyType.Abilities, selectedUser.GetUpgrade(ShipPropertyType.Abilities));
                    ShipManager.Instance.OverrideShipPropertyValue(ShipPropertyType.Hull, selectedUser.GetUpgrade(ShipPropertyType.Hull));

                    AbilityManager.Instance.OverrideAssignedTech(0, selectedUser.GetTech(0));
                    AbilityManager.Instance.OverrideAssignedTech(1, selectedUser.GetTech(1));
                    AbilityManager.Instance.OverrideAssignedTech(2, selectedUser.GetTech(2));

                    BoostManager.Instance.OverridePermanentBoost(BoostType.MachineGunDamageInc, selectedUser.GetBoost(BoostType.MachineGunDamageInc));
                    BoostManager.Instance.OverridePermanentBoost(BoostType.MissileDamageInc, selectedUser.GetBoost(BoostType.MissileDamageInc));
                    BoostManager.Instance.OverridePermanentBoost(BoostType.HullInc, selectedUser.GetBoost(BoostType.HullInc));
                    BoostManager.Instance.OverridePermanentBoost(BoostType.AbilityValueInc, selectedUser.GetBoost(BoostType.AbilityValueInc));

                    BoostManager.Instance.NotifyUpdatedBoosts();
                }
            } else { // player's configuration
                // Playing with one's own ship clears every override class so values left from an
                // earlier friend run do not stay applied.
                ShipManager.Instance.ClearOverriddenShipParts();
                ShipManager.Instance.ClearOverriddenShipProperties();
                ShipManager.Instance.ClearOverriddenFragments();
                AbilityManager.Instance.ClearOverriddenTechs();
                BoostManager.Instance.ClearOverridenPermanentBoost();
                BoostManager.Instance.NotifyUpdatedBoosts();
            }
            
            TimeManager.Instance.SetTimeFactor(1.0f);
            // Runs as a cutscene until the boss fight starts, which also stops the game DB time
            // counter in Update.
            TimeManager.Instance.SetCutsceneActive(true);

            EnemyManager.Instance.Reset();

            TutorialManager.Instance.RegisterToGameEvents();
            TutorialManager.Instance.Reset();

            BoostManager.Instance.ResetTemporaryBoosts();

            PromotionManager.Instance.CheckActivePromotion();

            GameProgressManager.Instance.ResetBossFightState();

            // Boss defeat arrives through the command group's GroupCompleted event.
            commandGroupHandler.GroupCompleted += onCommandGroupCompleted;

            ProgressUI.EscapeButtonClicked += onEscapeBossButtonClicked;

            ProgressUI.ClearBossButtons();

            BountyRushContext.Instance.Changed += onBountyRushChanged;
            // Called once directly so the bounty rush boost matches the current state before any
            // change event arrives.
            onBountyRushChanged();

            GameContext.Instance.ClearPendingIdleReward();

            // The ship is built only after its assets are ensured and the pool's prefetch
            // finishes, then the screen fades in over 0.5 seconds before the intro starts.
            PlayerShipHelper.EnsurePlayerShipAssets(() => {
                PooledObjectManager.Instance.AddPrefetchCompletedCallback(() => {    
                    
                    ensurePlayerShip();
                    
                    CanvasFader.Instance.FadeToTransparent(0.5f, () => {
                        switchToBossIntroState();
                    });
                });
            });
        }

        /// <summary>
        /// Entered from Init and again after a win, loss or death. It resets the repair count and
        /// bounty rush boost, kills any active boss group, plays the intro, then activates the boss
        /// for the current event level and enters BossFight.
        /// </summary>
        private void switchToBossIntroState() {

            if (!switchState(ContextState.BossIntro)) {
                return;
            }

            ProgressUI.UpdateUI();
            ResetRepairsUsed();

            // Remembers whether bounty rush was active when this fight began.
            bountyRushBoostActive = BountyRushContext.Instance.IsActive;

            if (bountyRushBoostActive) {
                BoostManager.Instance.SetTemporaryMultiplicatorBoost(BoostType.BountyRushBoost, 1.0);
            }
            else {
                BoostManager.Instance.ClearTemporaryMultiplicatorBoost(BoostType.BountyRushBoost);
            }

            ProgressUI.ClearBossButtons();
            
            commandGroupHandler.KillActiveGroup(() => {
                
                TimeManager.Instance.SetCutsceneActive(true);

                InGameTransitionManager.Instance.ShowBossIntroduction(false, () => {
                    
                    AbilityManager.Instance.ResetAbilities();

                    EventConfig eventConfig = EventConfigManager.Instance.GetById(eventId);

                    // With no config for eventId the chain stops after the intro and the fight
                    // never starts.
                    if (eventConfig != null) {

                        int currentLevel = TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(eventConfig.Id);

                        WeakCommandGroupReference boss = eventConfig.GetEventBoss(currentLevel);

                        int sectorStrength = eventConfig.GetEventBossSector(currentLevel);

                        Debug.Log("Boss Group is : " + (boss != null));

                        // Damage recorded from earlier attempts is applied only once the group is
                        // active, so the boss resumes with its saved damage.
                        commandGroupHandler.ActivateGroup(boss, -1, () => {

                            setDPSLimit(SectorBalancing.Instance.GetBossDPS(sectorStrength));

                            // apply damage after activation
                            double damage = TransactionDBManager.Instance.Statistics.eventProgress.GetBossDamage(eventId);
                            commandGroupHandler.SetBossDamage(damage);

                            TimeManager.Instance.SetCutsceneActive(false);
                            // The ship stays invincible through the intro and becomes vulnerable
                            // only here, right before BossFight.
                            playerShip.SetInvincibleMode(false);

                            switchToBossFightState();
                        });
                    }
                });
            });
        }

        private void switchToBossFightState() {

            if (!switchState(ContextState.BossFight)) {
                return;
            }

            // Taken as the time the fight began.
            bossFightStartTime = DateTime.UtcNow;

            ProgressUI.ActivateExitBossButton();
        }

        /// <summary>
        /// The player ship is made invincible and healed before the state check, so it happens even
        /// if the group completes outside BossFight; only BossFight leads to a win.
        /// </summary>
        private void onCommandGroupCompleted(CommandGroupHandler _commandGroupHandler) {
            
            playerShip.Destructible.SetInvincible(true);
            playerShip.Destructible.RestoreHealth(1.0f);

            TutorialManager.Instance.TriggerTutorial();

            if (state == ContextState.BossFight) {
                switchToBossWonState();
            }
        }

        /// <summary>
        /// Records the win: bounty rush is reduced if active, then the destroyed-boss transaction
        /// is filled with energy usage, optional friend id and rewards, applied, and the reward
        /// screen shown.
        /// </summary>
        private void switchToBossWonState() {

            if (!switchState(ContextState.BossWon)) {
                return;
            }

            ProgressUI.ClearBossButtons();

            if (BountyRushContext.Instance.IsActive) {
                ReduceBountyRushTransaction transaction = new ReduceBountyRushTransaction();
                TransactionDBManager.Instance.ApplyTransaction(transaction);
            }

            PremiumRewardScreen.Config config = new PremiumRewardScreen.Config();

            EventBossDestroyedTransaction_v5 transaction2 = new EventBossDestroyedTransaction_v5(eventId);

            var eventConfig = EventConfigManager.Instance.GetById(eventId);
            transaction2.SetEnergyUsage(eventConfig.EnergyType, eventConfig.EnergyAmount, startTime);

            if (!usePlayerConfiguration) {
                transaction2.SetFriendId(friendConfigurationId, localStartTime);
            }

            // The reward is computed before the transaction is applied, so it reads wallet and
            // progress values from before this win.
            calculateBossReward(config, transaction2);

            TutorialManager.Instance.TriggerTutorial();

            TransactionDBManager.Instance.ApplyTransaction(transaction2);

            showBossReward(config);
        }

        /// <summary>
        /// Fills the reward screen config and the transaction together. Event points for the
        /// current level are doubled when the event defines a doubler item and the wallet holds at
        /// least one; the transaction records which doubler it uses. Example: 10 base points with a
        /// doubler give 20.
        /// </summary>
        private void calculateBossReward(PremiumRewardScreen.Config _rewardConfig, EventBossDestroyedTransaction_v5 _transaction) {

            _rewardConfig.Intro = PremiumRewardScreen.IntroType.BossDefeated;

            EventConfig eventConfig = EventConfigManager.Instance.GetById(eventId);

            int currentLevel = TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(eventConfig.Id);

            int givenEP = eventConfig.getBossEP(currentLevel);
            int totalEP = givenEP;

            bool useEPDoubler = false;
            if (eventConfig.EPDoubler != WalletManager.ConsumableItemType.None && WalletManager.Instance.GetItemCount(eventConfig.EPDoubler) > 0)
            {
                useEPDoubler = true;
                totalEP = givenEP * 2;
                _transaction.SetEP(totalEP, eventConfig.XPItem, eventConfig.EPDoubler);
            }
            else
            {
                _transaction.SetEP(totalEP, eventConfig.XPItem, WalletManager.ConsumableItemType.None);
            }

            _rewardConfig.SetEP(totalEP, eventConfig.XPItem, () => {
            });

            int currentEP = WalletManager.Instance.GetItemCount(eventConfig.XPItem);

            // The next boss reward is picked from stored statistics, and only its first reward
            // entry is shown and granted.
            int currentBossIdx = eventConfig.GetEventBossRewardIdx( TransactionDBManager.Instance.Statistics );
            EventReward reward = eventConfig.GetEventBossReward(currentBossIdx);

            _rewardConfig.SetEPReward(currentEP, totalEP, reward.NeededTokens, eventConfig.XPItem, eventConfig.EPDoubler, useEPDoubler,
                reward.Rewards[0].ItemType, (int)reward.Rewards[0].Amount, () => 
            {
            });

            // The reward is granted when this win pushes the point total to the threshold: holding
            // 90 points, earning 20 and needing 100 gives 110 >= 100, so the item is added with
            // its token cost and the reward counter rises by 1.
            if (currentEP + totalEP >= reward.NeededTokens) {

                int needed = reward.NeededTokens;

                _transaction.AddItemReward(
                    reward.Rewards[0].ItemType,
                    (int)reward.Rewards[0].Amount,
                    needed
                );

                _transaction.SetBossRewardInc(eventConfig.BossRewards.Id, 1);
            }
        }

        /// <summary>
        /// After the reward effect, the scene fades to black for two seconds, drops the event id
        /// key, asks the menu to reopen this event and switches the lifecycle to Level.
        /// </summary>
        private void showBossReward(PremiumRewardScreen.Config _config) {
            
            TimeManager.Instance.SetCutsceneActive(true);

            ShopHelper.Instance.ShowPremiumPurchasedFX(_config, () => {

                TimeManager.Instance.SetCutsceneActive(false);

                CanvasFader.Instance.FadeToBlack(2f, () => {

                    ScreenController.MenuInstance.ClearScreens();
                    InterSceneContext.Instance.Clear("GAME_EVENT_ID");
                    InterSceneContext.Instance.Set<string>("GAME_OPEN_EVENT_MENU", eventId);
                    Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
                });
            });
        }

        /// <summary>
        /// The exit button does anything only during BossFight.
        /// </summary>
        private void onEscapeBossButtonClicked() {
            if (state == ContextState.BossFight) {
                switchToBossLostState(true);
            }
        }

        /// <summary>
        /// Ends the fight as a loss, whether by escape or declined continue. The boss damage done
        /// is captured first, then both sides are made invincible and a damage transaction with
        /// energy usage is stored so the next attempt resumes from it.
        /// </summary>
        private void switchToBossLostState(bool _escape) {
            
            if (!switchState(ContextState.BossLost)) {
                return;
            }

            double bossDamageDone = commandGroupHandler.GetBossDamage();

            playerShip.SetInvincibleMode(true);
            commandGroupHandler.MakeInvincible(true);

            TimeManager.Instance.SetCutsceneActive(true);

            ProgressUI.ClearBossButtons();

            if (BountyRushContext.Instance.IsActive) {
                ReduceBountyRushTransaction transaction = new ReduceBountyRushTransaction();
                TransactionDBManager.Instance.ApplyTransaction(transaction);
            }

            EventBossDamageTransaction transaction2 = new EventBossDamageTransaction(eventId);
            transaction2.SetDamage(bossDamageDone);

            var eventConfig = EventConfigManager.Instance.GetById(eventId);
            transaction2.SetEnergyUsage(eventConfig.EnergyType, eventConfig.EnergyAmount, startTime);

            if (!usePlayerConfiguration) {
                transaction2.SetFriendId(friendConfigurationId, localStartTime);
            }

            TransactionDBManager.Instance.ApplyTransaction(transaction2);

            // Time is faded back to normal speed so the respawn transition plays at full pace.
            TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
            
            InGameTransitionManager.Instance.ShowPlayerRespawn(
                () => {
                    // The first callback releases the player ship; the second fades out and leaves
                    // the event scene like the win path.
                    destroyPlayerShip();
                }, 
                () => {
                    CanvasFader.Instance.FadeToBlack(2.0f, () => {
                        ScreenController.MenuInstance.ClearScreens();
                        InterSceneContext.Instance.Clear("GAME_EVENT_ID");
                        InterSceneContext.Instance.Set<string>("GAME_OPEN_EVENT_MENU", eventId);
                        Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
                });
            });
        }

        void Update() {

            float deltaTime = TimeManager.DeltaTime;

            // Game DB play time counts only while no cutscene is running.
            if (!TimeManager.CutsceneActive)
            {
                BrabeMexGameDBService.Instance.AddTimePassed(deltaTime);  
            }

            dpsCounter.IncrementTime(deltaTime);

            // The hyper drive sub-context is updated only while it is active.
            if (HyperDrive.Active) {
                HyperDrive.UpdateContext(deltaTime);
            }
        }        

        /// <summary>
        /// Keeps the bounty rush boost in step with BountyRushContext while in the scene; the boost
        /// value is always 1.0 here.
        /// </summary>
        private void onBountyRushChanged() {
            if (BountyRushContext.Instance.IsActive) {
                BoostManager.Instance.SetTemporaryMultiplicatorBoost(BoostType.BountyRushBoost, 1.0);
            }
            else {
                BoostManager.Instance.ClearTemporaryMultiplicatorBoost(BoostType.BountyRushBoost);
            }
        }
    }
}
