/*
 * Applies one chosen game-wide switch from a state machine. The switch can pause or resume time,
 * toggle touch input, the touch tutorial, enemy and boss spawning, sector jumps, boss rewards,
 * auto escape or automatic reward closing, activate objectives, or trigger the boss intro. The
 * work is done in doAction, which both OnEnter and OnKill call, so a command killed after entering
 * applies its action a second time. Each branch checks its manager singleton for null and skips
 * the action when it is absent, except for the touch tutorial toggles.
 */
using System;
using aldetor.ui;
using aldetor.objectives;
using aldetor.util;
using UnityEngine;

namespace aldetor.statemachine
{
    public class ChangeGameStateCmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.ChangeGameState; } }
        
        /// <summary>
        /// Persisted as its integer value, so inserting or reordering members changes which action
        /// saved commands perform.
        /// </summary>
        public enum ChangeGameStateAction
        {
            PauseGame,
            ResumeGame,
            DisableTouch,
            EnableTouch,
            DisableEnemySpawn,
            EnableEnemySpawn,
            ActivateObjectives,
            ActivateFlyingChests,
            TriggerBoss,
            DisableSectorJump,
            EnableSectorJump,
            DisableBossReward,
            EnableBossReward,
            DisableBossSpawn,
            EnableBossSpawn,
            DisableAutoEscape,
            EnableAutoEscape,
            DisableAutoRewrdTrigger,
            EnableAutoRewardTrigger,
            DisableTouchTutorial,
            EnableTouchTutorial
        }

        public ChangeGameStateAction Action;
        public void SetContext(StateMachineContext _ctx) { }

        /// <summary>
        /// The ifs are independent, but Action holds one value, so at most one branch runs per
        /// call.
        /// </summary>
        private void doAction()
        {
            if (Action == ChangeGameStateAction.PauseGame && TimeManager.Instance != null)
            {
                // Fades the time factor to 0 over 0.3 with cubic-out easing rather than stopping
                // at once; ResumeGame fades back to 1 the same way.
                TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
            }

            if (Action == ChangeGameStateAction.ResumeGame && TimeManager.Instance != null)
            {
                TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
            }

            if (Action == ChangeGameStateAction.DisableTouch && TouchController.Instance != null)
            {
                TouchController.Instance.IgnoreTouches();
            }

            if (Action == ChangeGameStateAction.EnableTouch && TouchController.Instance != null)
            {
                TouchController.Instance.EnableTouches();
            }

            if (Action == ChangeGameStateAction.DisableEnemySpawn)
            {
                LevelContext ctx = LevelContext.Instance;
                if (ctx != null)
                {
                    // Only the automatic triggering of level enemies is switched off;
                    // EnableEnemySpawn below turns it back on.
                    ctx.DisableAutoTriggerLevelEnemies();
                }
            }

            if (Action == ChangeGameStateAction.EnableEnemySpawn)
            {
                LevelContext ctx = LevelContext.Instance;
                if (ctx != null)
                {
                    ctx.EnableAutoTriggerLevelEnemies();
                }
            }

            if (Action == ChangeGameStateAction.ActivateObjectives)
            {
                if (ObjectivesManager.Instance != null)
                {
                    ObjectivesManager.Instance.Activate();
                }
            }

            if (Action == ChangeGameStateAction.ActivateFlyingChests)
            {
            }

            if (Action == ChangeGameStateAction.TriggerBoss)
            {
                if (LevelContext.Instance != null)
                {
                    // Switches the level straight into its boss intro state.
                    LevelContext.Instance.SwitchToBossIntroState();
                }
            }

            if (Action == ChangeGameStateAction.DisableSectorJump)
            {
                if (LevelContext.Instance != null)
                {
                    // The Disable and Enable pairs for sector jump, boss reward and boss spawn map
                    // to Delay and Resume calls on the level context.
                    LevelContext.Instance.DelaySectorJump();
                }
            }

            if (Action == ChangeGameStateAction.EnableSectorJump)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.ResumeSectorJump();
                }
            }

            if (Action == ChangeGameStateAction.DisableBossReward)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.DelayBossReward();
                }
            }

            if (Action == ChangeGameStateAction.EnableBossReward)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.ResumeBossReward();
                }
            }

            if (Action == ChangeGameStateAction.DisableBossSpawn)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.DelayBossSpawn();
                }
            }

            if (Action == ChangeGameStateAction.EnableBossSpawn)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.ResumeBossSpawn();
                }
            }

            if (Action == ChangeGameStateAction.DisableAutoEscape)
            {
                if (LevelContext.Instance != null)
                {
                    // Auto escape and automatic reward closing use boolean setters: false for the
                    // Disable action, true for the Enable action.
                    LevelContext.Instance.SetAutoEscapeMode(false);
                }
            }

            if (Action == ChangeGameStateAction.EnableAutoEscape)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.SetAutoEscapeMode(true);
                }
            }

            if (Action == ChangeGameStateAction.DisableAutoRewrdTrigger)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.SetAutoCloseRewards(false);
                }
            }

            if (Action == ChangeGameStateAction.EnableAutoRewardTrigger)
            {
                if (LevelContext.Instance != null)
                {
                    LevelContext.Instance.SetAutoCloseRewards(true);
                }
            }
            
            if (Action == ChangeGameStateAction.DisableTouchTutorial)
            {
                // A static toggle, so it runs even when no instance exists.
                TouchTutorial.SetSuspended(true);
            }

            if (Action == ChangeGameStateAction.EnableTouchTutorial)
            {
                TouchTutorial.SetSuspended(false);
            }
        }

        public void OnEnter()
        {
            doAction();
            if (Finished != null)
            {
                // Raised right after the action, so the command completes in the same call that
                // enters it.
                Finished();
            }
        }

        public void OnUpdate(float _dt) { }

        public void OnKill()
        {
            // Repeats the entry action; for example, a PauseGame command fades time to 0 again
            // when killed.
            doAction();
        }

        public void OnDrawGizmo(Transform _transform, bool _selected) { }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            // A leading integer is written before the action; Deserialize reads only the action
            // value.
            data.PushInt(6);
            data.PushInt((int)Action);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Action = (ChangeGameStateAction) _data.ReadInt();
        }

        public IStateCmd Clone()
        {
            // The clone copies only the action; Finished subscribers stay on the original.
            return new ChangeGameStateCmd
            {
                Action = this.Action
            };
        }
    }
}
