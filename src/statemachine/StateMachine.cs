/*
 * A Unity component that runs a command list as one or more parallel runs, each a MiniStateMachine
 * fed with its own clones of the commands. Activate builds all runs at once, staggers later runs
 * with a leading wait, and splits the boss damage per second evenly among them. Unless paused,
 * Update advances every run each frame using a delta from the chosen time source. Completed fires
 * once the number of finished runs reaches the repeat count. Boss damage queries and invincibility
 * reach the spawned objects through each run's context.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
    public class StateMachine : MonoBehaviour, IPoolingAware, IHasWeakReference
    {
        public event System.Action<StateMachine> Completed;

        public TimeManager.TimeManagerSources TimeSource = TimeManager.TimeManagerSources.Player;
        public bool Repeat = false;
        public int RepeatCount = 0;
        public float RepeatDelay = 0;
        /// <summary>
        /// A value of zero or more takes precedence over Repeat and RepeatCount; -1 means no
        /// override.
        /// </summary>
        private int overrideRepeatCount = -1;

        private bool paused = false;

        public StateCmdList CommandList = new StateCmdList();
        private readonly List<MiniStateMachine> stateMachines = new List<MiniStateMachine>();

        /// <summary>
        /// Counts runs that have reported completion; only Reset sets it back to zero.
        /// </summary>
        private int completedMiniStateMachiens;

        private bool isBossGroup = false;
        private bool isEliteBoss = false;
        private double bossDPS = 0;

        public bool Paused { get { return paused; } }

        public void SetPauseMode (bool _val)
        {
            paused = _val;
        }

        /// <summary>
        /// Resolves how many runs Activate creates: the override if set, RepeatCount when Repeat is
        /// on, otherwise one. For example, Repeat on with RepeatCount 0 gives 0, and Activate then
        /// raises Completed without running anything.
        /// </summary>
        private int getRepeatCount ()
        {
            if (overrideRepeatCount >= 0)
            {
                return overrideRepeatCount;
            }
            if (Repeat)
            {
                return RepeatCount;
            }
            return 1;
        }

        public void OverrideRepeatCount (int _count)
        {
            overrideRepeatCount = _count;
        }

        /// <summary>
        /// Reports the run count when the list holds at least one SpawnCmd, and zero otherwise. For
        /// example, Repeat on with RepeatCount 3 gives 3 no matter how many SpawnCmds each run
        /// holds.
        /// </summary>
        public int EnemyCount
        {
            get
            {
                bool hasCmdSpawn = false;
                for (int i = 0; i < this.CommandList.Commands.Count; i++)
                {
                    if (CommandList.Commands[i] is SpawnCmd)
                    {
                        hasCmdSpawn = true;
                        break;
                    }
                }

                if (hasCmdSpawn)
                {
                    return getRepeatCount();
                }
                else
                {
                    return 0;
                }
            }
        }

        public List<PrefetchInfo> GetPrefatchables ()
        {
            List<PrefetchInfo> res = new List<PrefetchInfo>();
            for (int i = 0; i < CommandList.Commands.Count; i++)
            {
                SpawnCmd cmdSpawn = CommandList.Commands[i] as SpawnCmd;
                if (cmdSpawn != null)
                {
                }
            }
            return res;
        }

        /// <summary>
        /// Only contexts flagged as boss groups are consulted, and that flag is set in Activate. So
        /// this returns 0 before Activate or when the group is not a boss group.
        /// </summary>
        public double GetBossDamage()
        {
            if (isBossGroup)
            {
                for (int i = 0; i < stateMachines.Count; i++)
                {
                    if (stateMachines[i].Context.IsBossGroup)
                    {
                        StateMachineContext ctx = stateMachines[i].Context;
                        GameObject enemy = ctx.ContextGameObject;
                        Destructible d = enemy.GetComponent<Destructible>();
                        if (d != null)
                        {
                            // take only the first
                            return d.ReceivedDamage;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Unlike GetBossDamage, this writes the value to the Destructible of every boss run, not
        /// just the first.
        /// </summary>
        public void SetBossDamage(double _damage)
        {
            if (isBossGroup)
            {
                for (int i = 0; i < stateMachines.Count; i++)
                {

                    if (stateMachines[i].Context.IsBossGroup)
                    {
                        StateMachineContext ctx = stateMachines[i].Context;
                        GameObject enemy = ctx.ContextGameObject;
                        Destructible d = enemy.GetComponent<Destructible>();
                        if (d != null)
                        {
                            d.SetDamage(_damage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-boss group always stores zero damage per second, whatever value is passed in.
        /// </summary>
        public void SetBossGroup (bool _isBoss, double _bossDps)
        {
            isBossGroup = _isBoss;
            if (isBossGroup)
            {
                bossDPS = _bossDps;
            }
            else
            {
                bossDPS = 0;
            }
        }

        public void SetEliteBoss (bool _eliteBoss)
        {
            isEliteBoss = _eliteBoss;
        }

        public void Activate ()
        {
            // SetBossGroup and SetEliteBoss must be called before this, because their values are
            // copied into each run's context here.
            int repeat = getRepeatCount();
            if (repeat == 0)
            {
                if (Completed != null)
                {
                    Completed(this);
                }
            }
            else
            {
                // create repetitions
                for (int i = 0; i < repeat; i++)
                {
                    List<IStateCmd> commands = new List<IStateCmd>();

                    // prepend repeat delays
                    if (i > 0)
                    {
                        // Run i starts after i times RepeatDelay: with a delay of 0.5 and three
                        // runs, the waits are none, 0.5 and 1.0 seconds.
                        commands.Add(new WaitCmd() { Duration = i * RepeatDelay });
                    }

                    // append the commands
                    for (int j = 0; j < CommandList.Commands.Count; j++)
                        commands.Add(CommandList.Commands[j].Clone());

                    MiniStateMachine stateMachine = new MiniStateMachine(commands);
                    // find all weapons which should be used for this ministatemachine

                    HashSet<string> weapons = new HashSet<string>();
                    // The weapon identifiers come from the shared command list, so every run gets
                    // the same set of ActivateWeapon targets.
                    for (int j = 0; j < CommandList.Commands.Count; j++)
                    {
                        var boss_cmd = CommandList.Commands[j] as BossActionCmd;
                        if (boss_cmd != null)
                        {
                            if (boss_cmd.ActionType == BossActionCmd.BossActionType.ActivateWeapon)
                            {
                                weapons.Add(boss_cmd.Identifier);
                            }
                        }
                    }

                    // Damage per second is divided evenly across runs; for example, 300 over three
                    // runs gives 100 each.
                    stateMachine.Context.SetBossGroup(this.isBossGroup, this.bossDPS / (double)repeat, weapons);
                    stateMachine.Context.SetEliteBoss(this.isEliteBoss);
                    stateMachines.Add(stateMachine);
                    // The handler is attached before Activate, so a run that completes during its
                    // own activation is still counted.
                    stateMachine.CommandCompleted += onMiniStateMachineCompleted;
                    stateMachine.Activate(this.transform);
                }
            }
        }

        private void onMiniStateMachineCompleted(MiniStateMachine _miniStateMachine)
        {
            // Detaching the handler keeps a run from being counted twice if it reports completion
            // again.
            _miniStateMachine.CommandCompleted -= onMiniStateMachineCompleted;
            completedMiniStateMachiens++;
            // Counts against the total number of runs, so Completed fires once the last run ends.
            if (completedMiniStateMachiens >= getRepeatCount())
            {
                if (Completed != null)
                {
                    Completed(this);
                }
            }
        }

        void Update()
        {
            if (!paused)
            {
                for (int i = 0; i < stateMachines.Count; i++)
                {
                    // The delta comes from the TimeSource set on this component; NonPlayer uses
                    // the separate non-player delta.
                    float dt = TimeManager.DeltaTime;
                    if (TimeSource == TimeManager.TimeManagerSources.NonPlayer)
                    {
                        dt = TimeManager.NonPlayerDeltaTime;
                    }
                    stateMachines[i].Update(dt);
                }
            }
        }

        public void MakeInvincible(bool _val)
        {
            for (int i = 0; i < stateMachines.Count; i++)
            {
                stateMachines[i].MakeInvincible(_val);
            }
        }

        public void Kill()
        {
            for (int i = 0; i < stateMachines.Count; i++)
            {
                stateMachines[i].Kill();
            }
        }

        #region IPoolingAware Implementation

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        /// <summary>
        /// Part of the pooling interface: drops all runs and zeroes the completion count so that a
        /// later Activate starts from nothing.
        /// </summary>
        public void Reset()
        {
            stateMachines.Clear();
            completedMiniStateMachiens = 0;
        }
        
        #endregion

        #region IHasWeakReference Implementation

        /// <summary>
        /// Weak references come only from the configured command list, not from the cloned commands
        /// inside running runs.
        /// </summary>
        public List<IWeakReference> GetWeakReferences()
        {
            return CommandList.GetWeakReferences();
        }

        #endregion
    }
}
