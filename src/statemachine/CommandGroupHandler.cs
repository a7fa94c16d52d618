/*
 * Runs at most one command group at a time, moving through the states NoGroupActive,
 * PrefetchingGroup, GroupActive and Killing. Activation loads the assets a group references,
 * instantiates it, waits for pooled prefetching, then activates it and calls back; the group's
 * completion destroys its instance and raises GroupCompleted. A kill can arrive at any stage:
 * while prefetching it is only recorded and finished by the pending asset callback, and while
 * active it kills the group and finishes on its completion event. Calls made before the group
 * exists, such as MakeInvincible, are queued and replayed once it is instantiated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
    public class CommandGroupHandler
    {
        public enum HandlerState
        {
            NoGroupActive,
            PrefetchingGroup,
            GroupActive,
            Killing
        }

        public event Action<CommandGroupHandler> GroupCompleted;

        private HandlerState state;
        private CommandGroup currentGroup;
        private Action killCallback;
        private readonly List<Action> afterPrefetchActions = new List<Action>();

        public HandlerState State { get { return state; } }
        public CommandGroup CurrentGroup { get { return currentGroup; } }

        public void SetPauseMode(bool _val)
        {
            if (currentGroup != null)
            {
                currentGroup.SetPauseMode(_val);
            }
        }

        public void ActivateGroup(WeakCommandGroupReference _reference, int _reducedCount, Action _callback)
        {
            // Requests made while a group is loading, active or being killed are dropped with a
            // warning, not queued.
            if (state != HandlerState.NoGroupActive)
            {
                Debug.LogWarning("Trying to Actviate Group reference " + _reference.Path + " while state is: " + state);
                return;
            }

            state = HandlerState.PrefetchingGroup;

            // The group asset behind the reference is loaded first, then passed down the same path
            // as a directly supplied group.
            AssetCache.Instance.Ensure(_reference, () =>
            {
                // We got a kill request while the reference was loading
                if (state == HandlerState.Killing)
                {
                    afterPrefetchActions.Clear();
                    processKillAction();
                    return;
                }

                CommandGroup grp = AssetCache.Instance.GetObject<CommandGroup>(_reference);
                activateGroup_int(grp, _reducedCount, _callback);
            });
        }

        public void ActivateGroup(CommandGroup _grp, int _reducedCount, Action _callback)
        {
            if (state != HandlerState.NoGroupActive)
            {
                Debug.LogWarning("Trying to Actviate Group " + _grp.name + "(" + _grp.Type + ") while state is: " + state);
                return;
            }

            activateGroup_int(_grp, _reducedCount, _callback);
        }

        private void activateGroup_int(CommandGroup _grp, int _reducedCount, Action _callback)
        {
            state = HandlerState.PrefetchingGroup;

            AssetCache.Instance.Ensure(_grp.GetWeakReferences(), () =>
            {
                CommandGroupHelper.InstantiateGroup(_grp, (CommandGroup _group) =>
                {
                    // Assigned before the queued actions run, so a queued MakeInvincible reaches
                    // the group directly instead of queueing itself again.
                    currentGroup = _group;

                    // We got a kill request during instantiation
                    if (state == HandlerState.Killing)
                    {
                        afterPrefetchActions.Clear();
                        processKillAction();
                        return;
                    }

                    if (afterPrefetchActions.Count > 0)
                    {
                        for (int i = 0; i < afterPrefetchActions.Count; ++i)
                        {
                            afterPrefetchActions[i].Invoke();
                        }
                        afterPrefetchActions.Clear();
                    }

                    state = HandlerState.GroupActive;
                    _group.Completed += onGroupCompleted;

                    // A negative count leaves the group's enemy count unchanged.
                    if (_reducedCount >= 0)
                    {
                        _group.ReduceEnemyCount(_reducedCount);
                    }

                    _group.Activate();
                    _callback();
                });
            });
        }

        private void onGroupCompleted(CommandGroup _commandGroup)
        {
            // Completion events from any group other than the current one are ignored.
            if (_commandGroup.GetInstanceID() != currentGroup.GetInstanceID())
            {
                Debug.LogWarning("Got completion event from wrong command group: Expected: " + currentGroup.name + "  Got: " + _commandGroup.name);
                return;
            }

            _commandGroup.Completed -= onGroupCompleted;

            // We got a kill request during active Group
            if (state == HandlerState.Killing)
            {
                processKillAction();
            }
            else
            {
                // The instance is destroyed and the state reset before GroupCompleted is raised,
                // so a listener can start the next group from inside the event.
                if (currentGroup != null && currentGroup.gameObject != null)
                {
                    GameObject.Destroy(currentGroup.gameObject);
                }

                currentGroup = null;
            
                state = HandlerState.NoGroupActive;


                if (null != GroupCompleted)
                {
                    GroupCompleted(this);
                }
            }
        }

        public void MakeInvincible(bool _val)
        {
            if (currentGroup != null)
            {
                currentGroup.MakeInvincible(_val);
            }
            else if (state == HandlerState.PrefetchingGroup)
            {
                // make invincible once currentGroup has arrived
                afterPrefetchActions.Add(() => {
                    MakeInvincible(_val);
                });
            }
        }

        public double GetBossDamage()
        {
            if (currentGroup != null)
            {
                return currentGroup.GetBossDamage();
            }

            return 0.0d;
        }

        public void SetBossDamage(double _damage)
        {
            if (currentGroup != null)
            {
                currentGroup.SetBossDamage(_damage);
            }
        }

        /// <summary>
        /// A second kill while already Killing only replaces the stored callback, so the earlier
        /// callback is never invoked.
        /// </summary>
        public void KillActiveGroup(Action _callback)
        {
            if (state == HandlerState.PrefetchingGroup)
            {
                // No group exists yet; the pending Ensure or instantiation callback sees Killing
                // and completes the kill.
                state = HandlerState.Killing;
                killCallback = _callback;
            }
            else if (state == HandlerState.GroupActive)
            {
                state = HandlerState.Killing;
                killCallback = _callback;

                currentGroup.Kill();

                // the rest happens in the kill callback (onGroupCompleted)
            }
            else if (state == HandlerState.Killing)
            {
                // register new callback
                killCallback = _callback;
            }
            else
            {
                // With no group, the callback is still deferred to the next frame, so callers
                // always receive it asynchronously.
                TimeManager.Instance.OnNextFrame(_callback);
            }
        }

        private void processKillAction()
        {
            if (currentGroup != null)
            {
                GameObject.Destroy(currentGroup.gameObject);
                currentGroup = null;
            }

            state = HandlerState.NoGroupActive;
            // Cleared before invoking, so a callback that starts a new kill can store its own
            // callback.
            Action callback = killCallback;
            killCallback = null;
            callback();
        }
    }
}
