/*
 * Runs a level scene as a single-instance state machine. It moves through the startup screens
 * (idle loot effects, promo popup, achievements) into enemy waves, and from there into the boss
 * intro, the boss fight and its outcomes, and sector jumps, returning to enemy waves after each.
 * Every state move goes through switchState, which checks allowedTransitions and raises
 * StateChanged. Most steps then start an asynchronous UI or transition sequence, and that
 * sequence's callback performs the next move. Enemy waves run through a CommandGroupHandler whose
 * completion handler, onCommandGroupCompleted, decides whether to spawn more enemies, start the
 * boss or jump sectors. Rewards and progress are written as transactions, and public Delay/Resume
 * pairs can hold the boss spawn, the boss reward screen or the sector jump.
 */
using UnityEngine;
using System.Collections.Generic;

using aldetor.ui;
using aldetor.util;
using aldetor.eventbus;
using aldetor.balancing;
using aldetor.tracking;
using aldetor.statemachine;
using aldetor.transaction;
using aldetor.config;
using aldetor.gpsm;
using aldetor.savegame;
using aldetor.brabemex;
using System;

namespace aldetor
{
    public class LevelContext : MonoBehaviour
    {
        /// <summary>
        /// The usual cycle is Init, IdleLoot, PromoPopup, then Achievements, then LevelEnemies.
        /// From LevelEnemies the flow branches into BossIntro and BossFight or into JumpSector, and
        /// each outcome leads back to LevelEnemies.
        /// </summary>
        public enum ContextState { Init, IdleLoot, PromoPopup, LevelEnemies, BossIntro, BossFight, BossLethalDamage, BossWon, BossLost, JumpSector, PlayerDied, Achievements, BossEscaped }

        /// <summary>
        /// Maps each state to the states it may move to. Every enum value has a key, so the lookup
        /// in switchState never misses. switchState allows a move to the current state even when it
        /// is not listed, such as LevelEnemies to LevelEnemies.
        /// </summary>
        private Dictionary<ContextState, HashSet<ContextState>> allowedTransitions = new Dictionary<ContextState, HashSet<ContextState>>
        {
            { ContextState.Init,            new HashSet<ContextState> { ContextState.IdleLoot} },
            { ContextState.IdleLoot,        new HashSet<ContextState> { ContextState.PromoPopup } },
            { ContextState.PromoPopup,      new HashSet<ContextState> { ContextState.Achievements } },
            { ContextState.Achievements,    new HashSet<ContextState> { ContextState.LevelEnemies, ContextState.BossIntro, ContextState.Achievements } },
            { ContextState.LevelEnemies,    new HashSet<ContextState> { ContextState.BossIntro, ContextState.JumpSector, ContextState.PlayerDied } },
            { ContextState.BossIntro,       new HashSet<ContextState> { ContextState.BossFight } },
            { ContextState.BossFight,       new HashSet<ContextState> { ContextState.BossWon, ContextState.BossLethalDamage, ContextState.BossLost, ContextState.BossEscaped } },
            { ContextState.BossLethalDamage,new HashSet<ContextState> { ContextState.BossLost, ContextState.BossEscaped, ContextState.BossFight } },
            { ContextState.BossWon,         new HashSet<ContextState> { ContextState.JumpSector } },
            { ContextState.BossLost,        new HashSet<ContextState> { ContextState.LevelEnemies } },
            { ContextState.BossEscaped,     new HashSet<ContextState> { ContextState.LevelEnemies } },
            { ContextState.JumpSector,      new HashSet<ContextState> { ContextState.LevelEnemies } },
            { ContextState.PlayerDied,      new HashSet<ContextState> { ContextState.LevelEnemies } },
        };

        /// <summary>
        /// HyperDrive's Changed event and Active flag pause or resume enemy waves. Start subscribes
        /// to it without a null check, so it must be assigned in the scene.
        /// </summary>
        [Header("Sub Context")]
        public HyperDriveContext HyperDrive;
        public GameDBContext GameDBCtx;

        /// <summary>
        /// Counts how often the player chose to continue after lethal damage in the current boss
        /// fight. It is reset at each boss intro and reported in BossFightResultEvent for both wins
        /// and losses.
        /// </summary>
        private int repairsUsed = 0;

        public int RepairsUsed { get { return repairsUsed; } }
        private void ResetRepairsUsed() { repairsUsed = 0; }

        private ContextState state = ContextState.Init;
        public ContextState State { get { return state; } }
        public event Action<ContextState> StateChanged;
        /// <summary>
        /// For example, from LevelEnemies, switchState(BossFight) is not listed, so it logs an
        /// error and returns false, and callers stop there. switchState(BossIntro) is listed, so it
        /// succeeds and fires StateChanged. Passing the current state returns true but raises no
        /// event, which lets the Resume methods re-enter a state to finish work that was held
        /// there.
        /// </summary>
        private bool switchState(ContextState _nextState)
        {
            if (state == _nextState || allowedTransitions[state].Contains(_nextState))
            {
                bool stateChanged = state != _nextState;
                state = _nextState;
                if (stateChanged && StateChanged != null)
                {
                    StateChanged(state);
                }
                return true;
            }
            else
            {
                Debug.LogError("[LevelContext] Not allowed transition from " + state + " to " + _nextState);
                return false;
            }
        }

        private static LevelContext instance = null;
        public static LevelContext Instance { get { return instance; } }

        /// <summary>
        /// Keeps the first instance as the singleton. A later duplicate destroys its own
        /// GameObject.
        /// </summary>
        void Awake()
        {
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
            }
        }

        /// <summary>
        /// Clears the static reference only when it points at this object, so a destroyed duplicate
        /// leaves the live instance registered.
        /// </summary>
        private void OnDestroy()
        {
            BountyRushContext.Instance.Changed -= onBountyRushChanged;

            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }

        /// <summary>
        /// Set in Start from SectorCompleted and cleared once a boss intro actually proceeds. While
        /// it is set, a cleared sector with a boss shows the fight button instead of starting the
        /// boss, unless hyper drive is active.
        /// </summary>
        bool oneTimePreventBossAutoTrigger = false;
        bool bountyRushBoostActive = false;
        /// <summary>
        /// When this is false, onCommandGroupCompleted does nothing in LevelEnemies: no new group,
        /// no boss and no jump.
        /// </summary>
        bool autoTriggerLevelEnemies = true;
        bool autoEscapeMode = true;
        bool autoCloseRewards = true;

        /// <summary>
        /// Re-entering LevelEnemies runs onCommandGroupCompleted, which picks the next group. This
        /// is a self-transition when already in LevelEnemies. From a state without a LevelEnemies
        /// transition, such as BossFight, the switch is refused and logged.
        /// </summary>
        public void EnableAutoTriggerLevelEnemies()
        {
            autoTriggerLevelEnemies = true;
            resumeEnemySpawning();
        }

        public void DisableAutoTriggerLevelEnemies()
        {
            autoTriggerLevelEnemies = false;
        }

        public bool AutoEscapeMode { get { return autoEscapeMode; } }
        public void SetAutoEscapeMode(bool _mode)
        {
            autoEscapeMode = _mode;
        }

        public bool AutoCloseRewards { get { return autoCloseRewards; } }
        public void SetAutoCloseRewards(bool _val)
        {
            autoCloseRewards = _val;
        }

        public GameProgressUI ProgressUI;

        /// <summary>
        /// Set after a lost or escaped boss and cleared on a win. While it is true, a cleared
        /// sector with a boss waits for the fight button unless hyper drive is active.
        /// </summary>
        private bool lastBossFailed = false;
        public bool LastBossFailed { get { return lastBossFailed; } }

        /// <summary>
        /// While this is set, entering BossIntro stops right after the state change.
        /// ResumeBossSpawn then re-enters BossIntro as a self-transition and carries on with the
        /// intro.
        /// </summary>
        private bool delayBossSpawn = false;
        public void DelayBossSpawn() 
        {
            delayBossSpawn = true;
        }
        public void ResumeBossSpawn()
        {
            delayBossSpawn = false;
            switchToBossIntroState();
        }

        /// <summary>
        /// While this is set, the boss-won reward config is parked in delayedRewardConfig instead
        /// of being shown. ResumeBossReward shows it only if the state is still BossWon.
        /// </summary>
        private bool delayBossReward = false;
        public void DelayBossReward()
        {
            delayBossReward = true;
        }
        public void ResumeBossReward()
        {
            delayBossReward = false;
            showDelayedBossReward();
        }

        /// <summary>
        /// While this is set, JumpSector is entered but the jump sequence does not start.
        /// ResumeSectorJump re-enters JumpSector to run it.
        /// </summary>
        private bool delaySectorJump = false;
        public void DelaySectorJump()
        {
            delaySectorJump = true;
        }
        public void ResumeSectorJump()
        {
            delaySectorJump = false;
            switchToJumpSectorState();
        }

        /// <summary>
        /// The handler's GroupCompleted event is subscribed in Start. The boss group and the level
        /// groups run through this one handler, so starting a new group first requires killing the
        /// active one.
        /// </summary>
        CommandGroupHandler commandGroupHandler = new CommandGroupHandler();
        public CommandGroupHandler CommandGroupHandler { get { return commandGroupHandler; } }

        private PlayerShip playerShip = null;
        public PlayerShip PlayerShip { get { return playerShip; } }
        /// <summary>
        /// Creates the ship only when none exists, so repeated calls subscribe the lethal-damage
        /// and death handlers once per ship.
        /// </summary>
        private void ensurePlayerShip()
        {
            if (playerShip == null)
            {
                playerShip = PlayerShipHelper.CreatePlayerShip();
                playerShip.BeforeLethalPlayerDamage += onBeforeLethalDamage;
                playerShip.Destructible.Died += onPlayerDied;
            }
        }
        /// <summary>
        /// Requires an existing ship. The handlers are removed before the ship is destroyed, so a
        /// new ship created afterwards carries the only subscriptions.
        /// </summary>
        private void destroyPlayerShip()
        {
            playerShip.BeforeLethalPlayerDamage -= onBeforeLethalDamage;
            playerShip.Destructible.Died -= onPlayerDied;
            PlayerShipHelper.DestroyPlayerShip(playerShip);
            playerShip = null;
        }

        /// <summary>
        /// Submits HighestSector. It runs at level start and again at the beginning of each sector
        /// jump.
        /// </summary>
        private void updateLeaderboard()
        {
            GooglePlayPlugin.Instance.SubmitLeaderboard("YOUR_LEADERBOARD_ID", GameProgressManager.Instance.HighestSector);
        }

        /// <summary>
        /// Ship and ability overrides are cleared and the progress bar is shown before anything
        /// else. The state is still Init while managers are reset, events are subscribed and the
        /// change handlers are synced. Only after ship assets load and pooled objects prefetch is
        /// the ship created. The screen then fades in, and only after that does the flow move to
        /// IdleLoot.
        /// </summary>
        private void Start()
        {
            ShipManager.Instance.ClearOverriddenShipParts();
            ShipManager.Instance.ClearOverriddenShipProperties();
            ShipManager.Instance.ClearOverriddenFragments();
            AbilityManager.Instance.ClearOverriddenTechs();
            BoostManager.Instance.ClearOverridenPermanentBoost();
            ProgressUI.ShowProgressBar();

            // On the first run the state is Init, so this self-transition succeeds.
            if (!switchState(ContextState.Init))
            {
                return;
            }

            // Cutscene mode stays on through the startup screens. switchLevelEnemyState turns it
            // off.
            TimeManager.Instance.SetTimeFactor(1f);
            TimeManager.Instance.SetCutsceneActive(true);

            EnemyManager.Instance.Reset();

            TutorialManager.Instance.RegisterToGameEvents();
            objectives.ObjectivesManager.Instance.RegisterToGameEvents();
            TutorialManager.Instance.Reset();

            BoostManager.Instance.ResetTemporaryBoosts();

            PromotionManager.Instance.CheckActivePromotion();

            GameProgressManager.Instance.ResetBossFightState();

            commandGroupHandler.GroupCompleted += onCommandGroupCompleted;

            ProgressUI.BossButtonClicked += onFightBossButtonClicked;
            ProgressUI.EscapeButtonClicked += onEscapeBossButtonClicked;
            ProgressUI.ClearBossButtons();

            // A level entered with the sector already completed should not start the boss
            // automatically. The next boss intro clears this flag.
            oneTimePreventBossAutoTrigger = GameProgressManager.Instance.SectorCompleted;

            updateLeaderboard();

            HyperDrive.Changed += onHyperDriveChanged;
            // Each handler is called once so the current state is applied. onHyperDriveChanged
            // does nothing here because the state is still Init, while onBountyRushChanged sets or
            // clears the bounty rush boost.
            onHyperDriveChanged();

            BountyRushContext.Instance.Changed += onBountyRushChanged;
            onBountyRushChanged();

            GameContext.Instance.ClearPendingIdleReward();

            // The ship is created only after the assets load and the pooled-object prefetch
            // completes. Until then playerShip stays null, and the flow does not leave Init.
            PlayerShipHelper.EnsurePlayerShipAssets(() =>
            {
                PooledObjectManager.Instance.AddPrefetchCompletedCallback(
                    () =>
                    {
                        ensurePlayerShip();

                        // The tutorial is triggered here only while HighestSector is 0 or 1.
                        if (GameProgressManager.Instance.HighestSector < 2)
                        {
                            TutorialManager.Instance.TriggerTutorial();
                        }

                        CanvasFader.Instance.FadeToTransparent(0.5f, () =>
                        {
                            switchIdleLootState();
                        });
                    }
                );
            });
        }

        /// <summary>
        /// Starts with a limit of 0. setDPSLimit replaces it whenever a wave or boss group finishes
        /// activating, and Update advances its time every frame.
        /// </summary>
        DPSCounter dpsCounter = new DPSCounter(0);

        private void setDPSLimit(double _limit)
        {
            // A new counter starts empty, so damage and time recorded under the previous limit no
            // longer count.
            dpsCounter = new DPSCounter(_limit);
        }

        // "game dmg" means:
        // all dmg expect "boss dmg" during boss fight
        public void CommitDamage(double _damage)
        {
            dpsCounter.CommitDamage(_damage);
        }

        // accepts "game dmg" only
        public bool IsDamageAllowedForGroup(double _damage)
        {
            // Boss fights ignore the DPS cap. Only in LevelEnemies is the counter consulted. In
            // any other state, such as BossIntro, JumpSector or the startup screens, damage is
            // refused.
            if (state == ContextState.BossFight)
            {
                return true;
            }
            else if (state == ContextState.LevelEnemies)
            {
                return dpsCounter.IsDamgeAllowed(_damage);
            }

            return false;
        }

        public void TriggerGroup(CommandGroup _grp)
        {
            // A group is activated only when none is active; otherwise an error is logged and the
            // request is dropped. It passes -1 as the count, as the boss group does, and an empty
            // activation callback, so the DPS limit and invincibility stay as they are.
            if (commandGroupHandler.State == CommandGroupHandler.HandlerState.NoGroupActive)
            {
                commandGroupHandler.ActivateGroup(_grp, -1, () => { });
            }
            else
            {
                Debug.LogError("[LevelContext:TriggerGroup] Cannot trigger CommandGroup, because another one is active.");
            }
        }

        public void SwitchToBossIntroState()
        {
            // Uses the same checks as the internal path, so it works only from Achievements,
            // LevelEnemies or BossIntro itself. Any delayBossSpawn flag still applies.
            switchToBossIntroState();
        }

        /// <summary>
        /// Each inter-scene key is cleared as soon as it is read, so each effect plays once. The
        /// ascension effect takes precedence when both keys are set. Every branch ends in
        /// PromoPopup, either directly or after the effect closes.
        /// </summary>
        private void switchIdleLootState()
        {
            if (!switchState(ContextState.IdleLoot))
            {
                return;
            }

            if (InterSceneContext.Instance.Has<PremiumRewardScreen.Config>("ASCENSION_FX_CONFIG"))
            {
                PremiumRewardScreen.Config fxConfig = InterSceneContext.Instance.Get("ASCENSION_FX_CONFIG", null as PremiumRewardScreen.Config);
                InterSceneContext.Instance.Clear("ASCENSION_FX_CONFIG");

                ShopHelper.Instance.ShowPremiumPurchasedFX(fxConfig, () =>
                {
                    switchPromoPopupState();
                });
            }
            else if (InterSceneContext.Instance.Has<PremiumRewardScreen.Config>("IDLE_REWARD_FX_CONFIG"))
            {
                PremiumRewardScreen.Config fxConfig = InterSceneContext.Instance.Get("IDLE_REWARD_FX_CONFIG", null as PremiumRewardScreen.Config);
                InterSceneContext.Instance.Clear("IDLE_REWARD_FX_CONFIG");

                ShopHelper.Instance.ShowPremiumPurchasedFX(fxConfig, () =>
                {
                    switchPromoPopupState();
                });
            }
            else
            {
                switchPromoPopupState();
            }
        }

        /// <summary>
        /// Shows one unlocked achievement per pass and re-enters this method from the notification
        /// callback. Achievements to Achievements is allowed, so N pending achievements give N
        /// notifications before the level flow starts. When none remain or AchievementContext is
        /// absent, the flow continues to the boss or to enemy waves.
        /// </summary>
        private void switchAchievementState()
        {
            if (!switchState(ContextState.Achievements))
            {
                return;
            }

            var achievementType = AchievementManager.Instance.HasUnlocked();
            if (achievementType != AchievementType.None && AchievementContext.Instance != null)
            {
                var archievementConfig = AchievementManager.Instance.HasUnlocked(achievementType);
                AchievementContext.Instance.ShowNotify(achievementType, archievementConfig, () =>
                {
                    switchAchievementState();
                }
                );
            }
            else
            {
                // Hyper drive or a bounty rush with RushCount above 0 counts as a running missile
                // storm. If the sector is already cleared while one runs, the boss intro starts
                // directly.
                bool isMissileStormRunning = HyperDriveContext.Instance.Active ||  BountyRushContext.Instance.RushCount > 0;

                if (GameProgressManager.Instance.LeftEnemiesInSector <= 0 && isMissileStormRunning)
                {
                    switchToBossIntroState();
                }
                else
                {
                    switchLevelEnemyState();    
                }

                // The event menu is opened only after the next state has been entered. The key is
                // cleared even when the event id is unknown or the event is inactive.
                if (InterSceneContext.Instance.Has("GAME_OPEN_EVENT_MENU"))
                {                        
                    string eventId = InterSceneContext.Instance.Get("GAME_OPEN_EVENT_MENU", string.Empty);
                    InterSceneContext.Instance.Clear("GAME_OPEN_EVENT_MENU");

                    EventConfig ec = EventConfigManager.Instance.GetById(eventId);
                    if (ec != null && ec.IsActive && EventContext.Instance != null)
                    {
                        EventContext.Instance.OnBossButton(eventId, true);
                    }
                }
            }
        }

        private void switchPromoPopupState()
        {
            if (!switchState(ContextState.PromoPopup))
            {
                return;
            }

            // The flag is cleared whatever the outcome. The promo shop opens only when the flag
            // was set and PromotionManager allows a popup today, and closing it continues to
            // Achievements.
            bool checkPromoScreen = InterSceneContext.Instance.Has("IDLE_REWARD_SCENE_ACTIVE");
            InterSceneContext.Instance.Clear("IDLE_REWARD_SCENE_ACTIVE");

            if (checkPromoScreen && PromotionManager.Instance.CanShowPopupToday)
            {         
                ShopHelper.Instance.OpenPromoShop(true, false, () =>
                {
                    switchAchievementState();
                });
            }
            else
            {
                switchAchievementState();
            }
        }

        /// <summary>
        /// Ends cutscene mode and calls the completion handler with null, as if a group had just
        /// finished, so the next group or boss is chosen. This is the common return point after
        /// deaths, boss outcomes, sector jumps and hyper drive ending.
        /// </summary>
        private void switchLevelEnemyState()
        {
            if (!switchState(ContextState.LevelEnemies))
            {
                return;
            }

            TimeManager.Instance.SetCutsceneActive(false);

            TutorialManager.Instance.TriggerTutorial();

            onCommandGroupCompleted(null);
        }

        private void resumeEnemySpawning()
        {
            switchLevelEnemyState();
        }

        /// <summary>
        /// The steps run in this order: state change, optional hold, reset of repairs and of the
        /// one-time block, bounty rush boost update, then killing the running wave, playing the
        /// boss intro and activating the sector's boss group. Only in the group's activation
        /// callback are the boss DPS limit applied, cutscene mode ended, the ship's invincibility
        /// lifted and BossFight entered.
        /// </summary>
        private void switchToBossIntroState()
        {
            if (!switchState(ContextState.BossIntro))
            {
                return;
            }

            if (delayBossSpawn)
            {
                return;
            }

            ResetRepairsUsed();
            oneTimePreventBossAutoTrigger = false;

            if (BountyRushContext.Instance.IsActive)
            {
                bountyRushBoostActive = true;
                BoostManager.Instance.SetTemporaryMultiplicatorBoost(BoostType.BountyRushBoost, 1.0);
            }
            else
            {
                BoostManager.Instance.ClearTemporaryMultiplicatorBoost(BoostType.BountyRushBoost);
            }

            ProgressUI.ClearBossButtons();

            commandGroupHandler.KillActiveGroup(() =>
            {
                TimeManager.Instance.SetCutsceneActive(true);
                
                InGameTransitionManager.Instance.ShowBossIntroduction(fastMode, () =>
                {
                    AbilityManager.Instance.ResetAbilities();

                    CommandGroup grp = CommandGroupHelper.Instance.GetBossGroup(GameProgressManager.Instance.CurrentSector);
                    commandGroupHandler.ActivateGroup(grp, -1, () =>
                    {
                        setDPSLimit(SectorBalancing.Instance.GetBossDPS(GameProgressManager.Instance.CurrentSector));
                        TimeManager.Instance.SetCutsceneActive(false);

                        playerShip.SetInvincibleMode(false);
                        switchToBossFightState();
                    });
                });
            });
        }

        /// <summary>
        /// Also shows the exit button, whose click leads to BossEscaped.
        /// </summary>
        private void switchToBossFightState()
        {
            if (!switchState(ContextState.BossFight))
            {
                return;
            }

            ProgressUI.ActivateExitBossButton();
        }

        /// <summary>
        /// Besides the boost update, the order is: compute the reward into the config and the
        /// transaction, send BossFightResultEvent, trigger the tutorial, then apply the
        /// transaction. Only after that is the reward screen shown or parked.
        /// </summary>
        private void switchToBossWonState()
        {
            if (!switchState(ContextState.BossWon))
            {
                return;
            }

            // While a bounty rush runs, each boss win consumes one rush through
            // ReduceBountyRushTransaction and keeps the boost. handleBossLost does the same on a
            // loss or escape.
            if (BountyRushContext.Instance.IsActive)
            {
                TransactionDBManager.Instance.ApplyTransaction(new ReduceBountyRushTransaction());
                BoostManager.Instance.SetTemporaryMultiplicatorBoost(BoostType.BountyRushBoost, 1.0);
            }
            else
            {
                BoostManager.Instance.ClearTemporaryMultiplicatorBoost(BoostType.BountyRushBoost);
            }

            ProgressUI.ClearBossButtons();

            // Clearing this restores automatic boss spawning for later sectors.
            lastBossFailed = false;

            var rewardConfig = new PremiumRewardScreen.Config();
            rewardConfig.fastMode = fastMode;
			UserBehaviourTracker.Instance.TrackBossCompleted(GameProgressManager.Instance.CurrentSector);

            var transaction = new CompleteSectorTransaction_v2();
            transaction.SetBoss(true);
            
                calculateBossReward(rewardConfig, transaction);            
            
            var fightResult = new BossFightResultEvent();
            fightResult.Won = true;
            fightResult.RepairKitCount = RepairsUsed;
            EventBus.Instance.Send(fightResult);     

            TutorialManager.Instance.TriggerTutorial();

            TransactionDBManager.Instance.ApplyTransaction(transaction);

            // The transaction is already applied here, so only the screen is postponed.
            if (delayBossReward)
            {
                delayedRewardConfig = rewardConfig;
            }
            else
            {
                showBossReward(rewardConfig);                			
            }

            if (AchievementContext.Instance)
            {
                AchievementContext.Instance.OnBossFightWon();
            }
        }

        /// <summary>
        /// Holds a reward config parked while delayBossReward is set. It is cleared before the
        /// screen is shown, so it is shown at most once.
        /// </summary>
        private PremiumRewardScreen.Config delayedRewardConfig = null;
        private void showDelayedBossReward()
        {
            if (state == ContextState.BossWon && delayedRewardConfig != null)
            {
                PremiumRewardScreen.Config cfg = delayedRewardConfig;
                delayedRewardConfig = null;
                showBossReward(cfg);
            }
        }

        /// <summary>
        /// Fills the reward screen config, whose callbacks send wallet and inventory notifications,
        /// and the transaction that grants the rewards. Dark matter and credits are boosted through
        /// BoostHelper. For example, enemy credits of 100 with a BossRewardFactor of 5 give a base
        /// of 500 credits before boosts.
        /// </summary>
        private void calculateBossReward(PremiumRewardScreen.Config _rewardConfig, CompleteSectorTransaction_v2 _transaction)
        {
            var gpm = GameProgressManager.Instance;
            int currentSector = gpm.CurrentSector;
            int highestSector = gpm.HighestSector;
            _rewardConfig.Intro = PremiumRewardScreen.IntroType.BossDefeated;

            double dmBase = SectorBalancing.Instance.GetBossDarkMatter(currentSector);
            double darkMatter = BoostHelper.CalculateBoostedValue(dmBase, BoostQueryType.DarkMatter);
            _transaction.SetCollectedDarkMatter(darkMatter);

            double creditsBase = SectorBalancing.Instance.GetEnemyCredits(currentSector) * GlobalConfig.Instance.SectorConfig.BossRewardFactor;
            double boostedCreditsAmount = BoostHelper.CalculateBoostedValue(creditsBase, BoostQueryType.CreditsDropLevel);
            _rewardConfig.SetCredits(boostedCreditsAmount, () =>
            {
                WalletManager.Instance.NotifyCreditsIncreased(boostedCreditsAmount);
            });

            _transaction.SetCredits(boostedCreditsAmount);

            // An ability unlock is offered only when the current sector is the highest reached.
            // Replaying an older sector's boss gives no ability.
            if (currentSector == highestSector)
            {
                var unlockedAbility = PlayerShipConfigManager.Instance.GetAbilityUnlock(highestSector);
                if (unlockedAbility != null)
                {
                    int freeTechSlot = AbilityManager.Instance.GetFreeTechSlot();
                    // A negative slot means no tech slot is free. In that case the ability is
                    // still shown, but no tech is assigned and the screen callback does nothing.
                    if (freeTechSlot >= 0)
                    {
                        _transaction.AssignTech(freeTechSlot, unlockedAbility.Id);

                        _rewardConfig.SetAbility(unlockedAbility, () =>
                        {
                            AbilityManager.Instance.NotifyTechAssigned(freeTechSlot, unlockedAbility.Id);
                        });
                    }
                    else
                    {
                        _rewardConfig.SetAbility(unlockedAbility, () => { });
                    }
                }
            }

            // Randomly draws ship parts and scrap for this sector pair. Each drawn part id and
            // count is added to both the transaction and the screen.
            ShipPartBoosterSimulator simrand = new ShipPartBoosterSimulator();
            simrand.DrawInLevel(currentSector, highestSector);
            if (simrand.DrawnShipParts.Count > 0)
            {
                foreach (KeyValuePair<string, int> pair in simrand.DrawnShipParts)
                {
                    var shipPartConfig = ShipPartManager.Instance.GetById(pair.Key);

                    _transaction.AddShipPart(shipPartConfig.Id, pair.Value);

                    _rewardConfig.SetShipPart(shipPartConfig, pair.Value, () =>
                    {
                        ShipManager.Instance.NotifyShipFragmentsChanged();
                    });
                }
            }
            if (simrand.Scrap > 0)
            {
                _rewardConfig.SetScrap(simrand.Scrap, () =>
                {
                    WalletManager.Instance.NotifyInventoryChanged();
                });

                // The transaction receives scrap cast to int, while the screen is given the
                // unconverted value.
                _transaction.AddItem(WalletManager.ConsumableItemType.Scrap, (int)simrand.Scrap);
            }
        }

        /// <summary>
        /// Cutscene mode is on while the reward screen is open. Closing the screen leads to
        /// JumpSector, subject to delaySectorJump.
        /// </summary>
        private void showBossReward(PremiumRewardScreen.Config _config)
        {
            TimeManager.Instance.SetCutsceneActive(true);
            ShopHelper.Instance.ShowPremiumPurchasedFX(_config, () =>
            {
                TimeManager.Instance.SetCutsceneActive(false);
                switchToJumpSectorState();
            }
            );
        }

        /// <summary>
        /// Both BossEscaped and BossLost finish in handleBossLost. They differ only in the state
        /// recorded and in the escape flag tracked by the caller.
        /// </summary>
        private void switchToBossEcapedState()
        {
            if (!switchState(ContextState.BossEscaped))
            {
                return;
            }

            handleBossLost();
        }

        private void switchToBossLostState()
        {
            if (!switchState(ContextState.BossLost))
            {
                return;
            }

            handleBossLost();
        }

        /// <summary>
        /// Protects the ship and the active group, applies the failure transaction and sends
        /// BossFightResultEvent. It then kills the boss group and plays the escape transition. The
        /// transition's callback clears projectiles, sets lastBossFailed, ensures a ship exists and
        /// returns to LevelEnemies. Because lastBossFailed is set, the next cleared wave shows the
        /// fight button instead of restarting the boss.
        /// </summary>
        private void handleBossLost()
        {
            playerShip.SetInvincibleMode(true);
            commandGroupHandler.MakeInvincible(true);
            TimeManager.Instance.SetCutsceneActive(true);

            ProgressUI.ClearBossButtons();

            if (BountyRushContext.Instance.IsActive)
            {
                TransactionDBManager.Instance.ApplyTransaction(new ReduceBountyRushTransaction());
                BoostManager.Instance.SetTemporaryMultiplicatorBoost(BoostType.BountyRushBoost, 1.0);
            }
            else
            {
                BoostManager.Instance.ClearTemporaryMultiplicatorBoost(BoostType.BountyRushBoost);
            }

            // The time accumulated in Update is handed to the failure transaction through
            // SwapTimePassed.
            var bft = new BossFailedTransaction(BrabeMexGameDBService.Instance.SwapTimePassed(), true);
            TransactionDBManager.Instance.ApplyTransaction(bft);

            var fightResult = new BossFightResultEvent();
            fightResult.Won = false;
            fightResult.RepairKitCount = RepairsUsed;
            EventBus.Instance.Send(fightResult);

            TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
            ScreenController.MenuInstance.ClearScreens();
            TimeManager.Instance.SetTimeFactor(1f);

            commandGroupHandler.KillActiveGroup(() => { });

            InGameTransitionManager.Instance.ShowBossEscaped(fastMode, () =>
            {
                ProjectileManager.Instance.KillAll();
                AbilityManager.Instance.ResetAbilities();

                lastBossFailed = true;

                ensurePlayerShip();

                TutorialManager.Instance.TriggerTutorial();

                TimeManager.Instance.SetCutsceneActive(false);

                switchLevelEnemyState();
            });
        }

        /// <summary>
        /// Updates the leaderboard, disables weapons and plays the hyperspeed fade-in. It then
        /// tracks the completed sector, notifies the sector change and, during a bounty rush, skips
        /// sectors. After the background updates and the fade-out finishes, it re-enables weapons
        /// and returns to LevelEnemies.
        /// </summary>
        private void switchToJumpSectorState()
        {
            if (!switchState(ContextState.JumpSector))
            {
                return;
            }

            if (delaySectorJump)
            {
                return;
            }

            updateLeaderboard();

            playerShip.DeactivatWeapons();
            TimeManager.Instance.SetCutsceneActive(true);

            InGameTransitionManager.Instance.FadeInHyperSpeed(fastMode, () =>
            {
                TrackingUtility.TrackCompletedSector(GameProgressManager.Instance.CurrentSector);

				GameProgressManager.Instance.NotifySectorChanged();
            	
				// During a bounty rush the jump skips whole sectors. The action credits every
				// enemy of the current sector as killed, and for a sector without a boss it also
				// completes that sector.
				if (BountyRushContext.Instance.IsActive)
                {
                    var bountyFinishActions = new System.Action(()=>
                        {
                            int currentSector = GameProgressManager.Instance.CurrentSector;
                            int enemyCount = SectorBalancing.Instance.GetEnemyCountForSector(currentSector);
                            double enemyCreditBase = SectorBalancing.Instance.GetEnemyCredits(currentSector);
                            double allEnemy = BoostHelper.CalculateBoostedValue(enemyCount * enemyCreditBase, BoostQueryType.CreditsDropLevel);

                            KillLevelEnemyTransaction kle = new KillLevelEnemyTransaction(enemyCount, allEnemy, KillLevelEnemyTransaction.Context.BountyRush, true);
                            TransactionDBManager.Instance.ApplyTransaction(kle);

                            if (!SectorBalancing.Instance.HasBoss(currentSector))
                            {
                                CompleteSectorTransaction_v2 transaction = new CompleteSectorTransaction_v2();
                                transaction.SetBoss(false);
                                TransactionDBManager.Instance.ApplyTransaction(transaction);
                            }
                        });

                    // The condition re-reads CurrentSector on each pass, so the loop ends only
                    // once the applied transactions bring progress to a sector that has a boss.
                    // The extra call after the loop credits that boss sector's enemies without
                    // completing it, which leaves the boss to be fought. For example, if sectors 5
                    // and 6 have no boss and 7 has one, and each completion advances one sector,
                    // two passes run and the final call handles 7.
                    while(SectorBalancing.Instance.HasBoss(GameProgressManager.Instance.CurrentSector) == false)
                    {
                        bountyFinishActions();
                    }
                    bountyFinishActions();

                    GameProgressManager.Instance.NotifySectorChanged();
                    GameProgressManager.Instance.NotifySectorProgressChanged();
                }

                // Weapons return and waves resume only after both the background update and the
                // hyperspeed fade-out have completed.
                LevelBackgroundManager.Instance.UpdateSectorBackground(() =>
                {
                    InGameTransitionManager.Instance.FadeOutHyperSpeed(fastMode, () =>
                    {
                        TimeManager.Instance.SetCutsceneActive(false);
                        playerShip.ActivateWeapons();
                        switchLevelEnemyState();
                    }
                    );
                });
            });
        }

        /// <summary>
        /// Starts a dimension jump without using switchState and ends by switching the Lifecycle
        /// state. The ship and the active group are made invincible during the fade. The
        /// transaction is built from the stored dimension, sector and collected dark matter plus
        /// the sector's multiplier, while _darkMatter drives only the displayed reward and its
        /// notification.
        /// </summary>
        public void Ascent(double _darkMatter, double _missileStorms, double _credits, int _startSector)
        {
            TimeManager.Instance.SetCutsceneActive(true);
            playerShip.Destructible.SetInvincible(true);
            commandGroupHandler.MakeInvincible(true);

            CanvasFader.Instance.FadeToBlack(0.5f, () =>
            {
                GameProgressManager.Instance.OnBossFightEnded();
                AbilityManager.Instance.ResetAbilities();
                TimeManager.Instance.SetCutsceneActive(false);

                PremiumRewardScreen.Config rewardConfig = new PremiumRewardScreen.Config();
                rewardConfig.Intro = PremiumRewardScreen.IntroType.DimensionJump;

                int currentDimension = TransactionDBManager.Instance.Statistics.progress.Dimension;
                int currentSector = TransactionDBManager.Instance.Statistics.progress.CurrentSector;
                double currentDarkMatter = TransactionDBManager.Instance.Inventory.Currencies.CollectedDarkMatter;
                double dmMulti = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, currentSector);

                var djt = new DimensionJumpTransaction(currentDimension, currentSector, currentDarkMatter, dmMulti);
                if (_missileStorms > 0)
                {
                    // Missile storms are granted as 120-second hyper drive items, with the count
                    // cast to int.
                    djt.AddItems(WalletManager.ConsumableItemType.HyperDrive_120sec, (int)_missileStorms);
                }
                TransactionDBManager.Instance.ApplyTransaction(djt);

                rewardConfig.SetDarkMatter(_darkMatter, () =>
                {
                    WalletManager.Instance.NotifyDarkMatterIncreased(_darkMatter);
                });

                if (_missileStorms > 0)
                {
                    rewardConfig.SetHyperDrive(_missileStorms, () =>
                    {
                        WalletManager.Instance.NotifyInventoryChanged();
                    });
                }

                // The config is stored in InterSceneContext, where switchIdleLootState reads and
                // clears it to play the ascension effect.
                InterSceneContext.Instance.Set("ASCENSION_FX_CONFIG", rewardConfig);
                InterSceneContext.Instance.Set("IGNORE_IDLE_REWARD_ONCE", true);

                // A priority save and a cloud push are requested before the lifecycle state
                // changes.
                SaveGameManager.Instance.NotifyPrioritySave();
                BrabeMexSavegameService.Instance.NotifyPriotiyPush();
                Lifecycle.Instance.switchState(Lifecycle.LifecycleState.DimensionJump);
            });
        }

        /// <summary>
        /// Acts only in LevelEnemies. When hyper drive turns on, the running group is killed and
        /// Update takes over progress. When it turns off, LevelEnemies is re-entered to spawn a
        /// normal group.
        /// </summary>
        private void onHyperDriveChanged()
        {
            if (HyperDrive.Active && state == ContextState.LevelEnemies)
            {
                commandGroupHandler.KillActiveGroup(() => { });
            }
            else if (!HyperDrive.Active && state == ContextState.LevelEnemies)
            {
                switchLevelEnemyState();
            }
        }

        /// <summary>
        /// Transitions use fast mode whenever hyper drive or a bounty rush is active. A missing
        /// context counts as inactive.
        /// </summary>
        private bool fastMode
        {
            get
            {
                return (HyperDriveContext.Instance != null && HyperDriveContext.Instance.Active) || (BountyRushContext.Instance != null && BountyRushContext.Instance.IsActive);
            }
        }

        /// <summary>
        /// A rush that starts during enemy waves kills the running group and then jumps straight to
        /// the next boss or sector. The boost is set or cleared in every state, including during
        /// Start.
        /// </summary>
        private void onBountyRushChanged()
        {          
            if (state == ContextState.LevelEnemies && BountyRushContext.Instance.IsActive)
            {
                commandGroupHandler.KillActiveGroup(() =>
                {
                    bountyRushToNextBoss();
                });
            }

            if (BountyRushContext.Instance.IsActive)
            {
                BoostManager.Instance.SetTemporaryMultiplicatorBoost(BoostType.BountyRushBoost, 1.0);
            }
            else
            {
                BoostManager.Instance.ClearTemporaryMultiplicatorBoost(BoostType.BountyRushBoost);
            }
        }

        /// <summary>
        /// Credits every remaining enemy as killed, with the time elapsed attached. For example, 4
        /// enemies left at 10 credits each give 40 credits before boosts. A negative count adds no
        /// credits. The flow then goes to the boss if the sector has one; otherwise it completes
        /// the sector and jumps.
        /// </summary>
        private void bountyRushToNextBoss()
        {
            int currentSector = GameProgressManager.Instance.CurrentSector;
            double enemyBaseCreditsTotal = 0;
            int leftEnemies = GameProgressManager.Instance.LeftEnemiesInSector;
            if (leftEnemies >= 0)
            {
                double enemyBaseCredits = SectorBalancing.Instance.GetEnemyCredits(currentSector) * leftEnemies;
                double boostedEnemyCredits = BoostHelper.CalculateBoostedValue(enemyBaseCredits, BoostQueryType.CreditsDropLevel);
                enemyBaseCreditsTotal +=  boostedEnemyCredits;            
            }         
            var kle = new KillLevelEnemyTransaction(leftEnemies, enemyBaseCreditsTotal, KillLevelEnemyTransaction.Context.BountyRush, true);
            kle.SetTimeElapsed(BrabeMexGameDBService.Instance.SwapTimePassed());
            TransactionDBManager.Instance.ApplyTransaction(kle);

            if (SectorBalancing.Instance.HasBoss(currentSector))
            {
                switchToBossIntroState();
            }
            else
            {
                var transaction = new CompleteSectorTransaction_v2();
                transaction.SetBoss(false);
                TransactionDBManager.Instance.ApplyTransaction(transaction);

                switchToJumpSectorState();
            }
        }

        /// <summary>
        /// Called by the handler when a group ends, and directly with null from
        /// switchLevelEnemyState and Update. The ship is healed and made invincible between groups,
        /// and the next group's activation callback lifts the invincibility. The rest decides by
        /// state and flags what happens next.
        /// </summary>
        private void onCommandGroupCompleted(CommandGroupHandler _commandGroupHandler)
        {
            playerShip.Destructible.SetInvincible(true);
            playerShip.Destructible.RestoreHealth(1.0f);
            TutorialManager.Instance.TriggerTutorial();

            if (state == ContextState.LevelEnemies)
            {
                if (autoTriggerLevelEnemies)
                {
                    if (BountyRushContext.Instance.IsActive)
                    {
                        bountyRushToNextBoss();
                    }
                    else
                    {
                        bool hasBoss = SectorBalancing.Instance.HasBoss(GameProgressManager.Instance.CurrentSector);
                        bool noMoreEnemis = GameProgressManager.Instance.LeftEnemiesInSector <= 0;
                        // The boss starts automatically whenever hyper drive is active. Otherwise
                        // it starts only if the last boss was not failed and the one-time block is
                        // clear.
                        bool triggerBossSpawn = HyperDrive.Active || (!lastBossFailed && !oneTimePreventBossAutoTrigger);
                        if (noMoreEnemis && !hasBoss) 
                        {
                            var transaction = new CompleteSectorTransaction_v2();
                            transaction.SetBoss(false);
                            TransactionDBManager.Instance.ApplyTransaction(transaction);

                            switchToJumpSectorState();
                        }
                        else if (noMoreEnemis && hasBoss &&  triggerBossSpawn)
                        {
                            switchToBossIntroState();
                        }
                        else if (!HyperDrive.Active) // "Endless Mode" with Boss Button enabled
                        {
                            // For example, after a boss loss with no enemies left in a boss
                            // sector, the fight button appears and random groups keep spawning.
                            // With hyper drive active and enemies left, nothing is spawned here,
                            // and Update calls this method again once the count reaches 0.
                            if (noMoreEnemis && hasBoss)
                            {
                                ProgressUI.ActivateFightBossButton();
                            }

                            CommandGroup grp = CommandGroupHelper.Instance.GetRandomLevelGroup();
                            // Passing the remaining count lets the group spawn only what is left
                            // in the sector.
                            int enemyCount = GameProgressManager.Instance.LeftEnemiesInSector;
                            if (enemyCount == 0)
                            {
                                enemyCount = -1; // if repeat same lvl, schedular may would need all parts for looping the level layout
                            }

                            commandGroupHandler.ActivateGroup(grp, enemyCount, () =>
                            {
                                setDPSLimit(SectorBalancing.Instance.GetEnemyDPS(GameProgressManager.Instance.CurrentSector));

                                playerShip.SetInvincibleMode(false);
                            });
                        }
                    }
                }
            }
            else if (state == ContextState.BossFight)
            {
                // In BossFight, completion of the boss group means the boss was beaten.
                switchToBossWonState();
            }
        }
       
        private void onBeforeLethalDamage()
        {
            // Outside BossFight this returns without acting.
            if (state != ContextState.BossFight)
            {
                return;
            }

            if (!switchState(ContextState.BossLethalDamage))
            {
                return;
            }

            playerShip.SetInvincibleMode(true);
            commandGroupHandler.MakeInvincible(true);
            // Freezes time while the continue dialog is shown.
            TimeManager.Instance.SetTimeFactor(0f);
            TimeManager.Instance.SetCutsceneActive(true);
            TutorialManager.Instance.TriggerTutorial();

            InGameTransitionManager.Instance.ShowPlayerDied((bool _continue) =>
            {
                // Continuing uses a repair, heals the ship, resets abilities and returns to
                // BossFight with time faded back to normal over 0.3 seconds. Declining is tracked
                // as a non-escape failure and leads to BossLost.
                if (_continue)
                {
                    repairsUsed++;
                    playerShip.Destructible.RestoreHealth(1f);
                    AbilityManager.Instance.ResetAbilities();

                    if (switchState(ContextState.BossFight))
                    {
                        commandGroupHandler.MakeInvincible(false);
                        playerShip.Destructible.SetInvincible(false);
                        TimeManager.Instance.SetCutsceneActive(false);
                        TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
                    }
                }
                else
                {
                    UserBehaviourTracker.Instance.TrackBossFailed(GameProgressManager.Instance.CurrentSector, false);
                    switchToBossLostState();
                }
            });
        }

        /// <summary>
        /// The transition table allows this only from LevelEnemies or from PlayerDied itself. It
        /// fades to black over 2 seconds, clears menu screens and kills the active group. It then
        /// highlights the upgrade button if a MainMenu exists and replaces the ship. After fading
        /// back it resumes waves.
        /// </summary>
        private void onPlayerDied(Destructible _destructible)
        {
            if (!switchState(ContextState.PlayerDied))
            {
                return;
            }

            TimeManager.Instance.SetCutsceneActive(true);
            CanvasFader.Instance.FadeToBlack(2f, () =>
            {
                ScreenController.MenuInstance.ClearScreens();
                TimeManager.Instance.SetTimeFactor(1f);

                commandGroupHandler.KillActiveGroup(() =>
                {
                    MainMenu mainMenu = FindObjectOfType<MainMenu>();
                    if (mainMenu != null)
                    {
                        mainMenu.TriggerUpgradeNowHighlight();
                    }

                    AbilityManager.Instance.ResetAbilities();
                    // Destroying first lets ensurePlayerShip create a fresh ship, because it only
                    // creates one when playerShip is null.
                    destroyPlayerShip();
                    ensurePlayerShip();
                    
                    CanvasFader.Instance.FadeToTransparent(2f, () =>
                    {
                        TimeManager.Instance.SetCutsceneActive(false);
                        switchLevelEnemyState();
                    });
                });
            });
        }

        /// <summary>
        /// Ignored outside BossFight. The escape is tracked with the escape flag set before the
        /// state changes.
        /// </summary>
        private void onEscapeBossButtonClicked()
        {
            if (state == ContextState.BossFight)
            {
                UserBehaviourTracker.Instance.TrackBossFailed(GameProgressManager.Instance.CurrentSector, true);
                switchToBossEcapedState();
            }
        }

        private void onFightBossButtonClicked()
        {
            // Only LevelEnemies may start the boss from the button. switchToBossIntroState still
            // honours delayBossSpawn.
            if (state == ContextState.LevelEnemies)
            {
                switchToBossIntroState();
            }
        }

        private void Update()
        {
            // Game time for transactions accumulates only outside cutscenes, but the DPS counter's
            // time always advances.
            float deltaTime = TimeManager.DeltaTime;
            if (!TimeManager.CutsceneActive)
            {
                BrabeMexGameDBService.Instance.AddTimePassed(deltaTime);
            }
            dpsCounter.IncrementTime(deltaTime);

            // During hyper drive waves the context is advanced every frame. Once the sector has no
            // enemies left, the completion handler runs and starts the boss or the sector jump.
            if (state == ContextState.LevelEnemies && HyperDrive.Active)
            {
                HyperDrive.UpdateContext(deltaTime);
                if (GameProgressManager.Instance.LeftEnemiesInSector <= 0)
                {
                    onCommandGroupCompleted(null);
                }
            }
        }
    }
}
