/*
 * Runs a list of step commands one after another against a single StateMachineContext and tracks
 * the sub command groups started from it. Activate wires up the context's events and enters the
 * first step. After that, each step's Finished advances the index, a jump signal moves to a
 * matching LabelCmd, and running past the end stops the machine and cleans up the context object.
 * Sub groups requested through the context run in their own CommandGroupHandler and stay in
 * referencedCommandGroups until they complete or are killed. CommandCompleted fires only once the
 * sequence has stopped and no sub group remains, so completion is re-checked whenever either side
 * ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.conditions;

namespace aldetor.statemachine
{
    public class MiniStateMachine
    {
        /// <summary>
        /// The list is kept by reference, not copied, so these command instances are the ones that
        /// receive the context and the events.
        /// </summary>
        private readonly List<IStateCmd> commands;
        private StateMachineContext context;
        /// <summary>
        /// Index of the running step. It is -1 before Activate and after the machine stops.
        /// </summary>
        private int stateIdx = -1;
        private bool activated;

        public List<SubCmdGroupInfo> referencedCommandGroups = new List<SubCmdGroupInfo>();
        public MiniStateMachine(List<IStateCmd> _commands)
        {
            commands = _commands;
            context = new StateMachineContext();
        }

        public StateMachineContext Context { get { return context; } }

        public event Action<MiniStateMachine> CommandCompleted;

        /// <summary>
        /// The handlers and the sub-group delegate are wired before the first step is entered,
        /// because a step can jump or start a sub group synchronously inside OnEnter.
        /// </summary>
        public void Activate(Transform _transform = null)
        {
            context.JumpSignal += onJumpSignal;
            context.NewSubCommandGroup += onNewSubCommandGroup;
            context.SetCheckSubGroupDelegate(checkSubGroupState);
            context.SetTransform(_transform);
            context.ObjectDestroyedExternally += onContextObjectDestroyedExternally;
            activated = true;
            triggerNextState();
        }

        /// <summary>
        /// Handed to the context so steps can ask whether a sub group with this id is still
        /// running. An id counts as running while its entry remains in the list.
        /// </summary>
        private bool checkSubGroupState(string _id)
        {
            for (int i = 0; i < referencedCommandGroups.Count; i++)
            {
                if (referencedCommandGroups[i].Id == _id) return true;
            }
            return false;
        }

        private void onNewSubCommandGroup(string _id, WeakCommandGroupReference _commandGroup, bool _destroyChilds)
        {
            CommandGroupHandler handler = new CommandGroupHandler();
            handler.GroupCompleted += onSubCommandGroupCompleted;
            // Started with -1 and a no-op callback; the handler reports its end only through
            // GroupCompleted.
            handler.ActivateGroup(_commandGroup, -1, () => { });
            SubCmdGroupInfo info = new SubCmdGroupInfo(_id, handler, _destroyChilds);
            referencedCommandGroups.Add(info);
        }

        private void onSubCommandGroupCompleted(CommandGroupHandler _commandGroupHandler)
        {
            _commandGroupHandler.GroupCompleted -= onSubCommandGroupCompleted;
            int idx = -1;
            for(int i=0; i<referencedCommandGroups.Count; i++)
            {
                if(referencedCommandGroups[i].Handler.Equals(_commandGroupHandler))
                {
                    idx = i;
                    break;
                }
            }
            // Only the first matching entry is removed. Completion is then re-checked, which fires
            // CommandCompleted if the main sequence has already stopped and this was the last sub
            // group.
            if (idx >= 0) referencedCommandGroups.RemoveAt(idx);
            SignalCompletion();
        }

        private void onJumpSignal(string _jumpLabel)
        {
            triggerNextState_inernal(_jumpLabel);
        }

        /// <summary>
        /// When the context object is destroyed elsewhere, the sequence stops and only sub groups
        /// flagged DestroyChilds are killed. The others keep running and delay CommandCompleted
        /// until they finish.
        /// </summary>
        private void onContextObjectDestroyedExternally()
        {
            StopStateMachine();
            List<int> idxToRemove = new List<int>();
            for(int i=0; i<referencedCommandGroups.Count; i++)
            {
                if (referencedCommandGroups[i].DestroyChilds)
                {
                    idxToRemove.Add(i);
                    referencedCommandGroups[i].Handler.GroupCompleted -= onSubCommandGroupCompleted;
                    referencedCommandGroups[i].Handler.KillActiveGroup(()=> {});
                }
            }
            // Entries are removed back to front so the remaining indices stay valid. For recorded
            // indices 0 and 2, entry 2 is removed first, then entry 0.
            for(int i = idxToRemove.Count - 1; i >= 0; i--)
            {
                referencedCommandGroups.RemoveAt(idxToRemove[i]);
            }
            SignalCompletion();
        }

        private void triggerNextState_inernal(string _label)
        {
            // Unsubscribes the step being left, so a late Finished from it cannot advance the
            // machine a second time.
            if(stateIdx >= 0)
            {
                commands[stateIdx].Finished -= triggerNextState;
            }
            stateIdx++;
            // A label search overrides the incremented index. The loop does not break, so the last
            // matching LabelCmd wins, and an unknown label leaves the plain next index. Example:
            // with [A, Label "x", B, Jump "x"], a jump from index 3 sets the index to 1; the label
            // finishes at once, and B runs next.
            if (_label != null)
            {
                for (int i = 0; i < commands.Count; i++)
                {
                    if(commands[i] is LabelCmd)
                    {
                        LabelCmd cmd = (LabelCmd)commands[i];
                        if(cmd.Label == _label)
                        {
                            stateIdx = i;
                        }
                    }
                }
            }
            if (stateIdx < commands.Count)
            {
                // Subscribed before OnEnter because many steps raise Finished inside OnEnter. That
                // re-enters this method recursively for the following step.
                commands[stateIdx].Finished += triggerNextState;
                commands[stateIdx].SetContext(context);
                commands[stateIdx].OnEnter();
            }
            else
            {
                // Past the last step, the machine stops, cleans up the context object and reports
                // completion if no sub group is left.
                StopStateMachine();
                context.CleanupObject();
                SignalCompletion();
            }
        }

        private void triggerNextState()
        {
            triggerNextState_inernal(null);
        }

        public void Update(float _dt)
        {
            if (activated)
            {
                if (stateIdx >= 0)
                {
                    commands[stateIdx].OnUpdate(_dt);
                }
            }
        }

        /// <summary>
        /// Applies to every sub group, and to the context only while the sequence is running.
        /// </summary>
        public void MakeInvincible(bool _val)
        {
            if(referencedCommandGroups.Count > 0)
            {
                for(int i=0; i<referencedCommandGroups.Count; i++)
                {
                    referencedCommandGroups[i].Handler.MakeInvincible(_val);
                }
            }
            if (activated)
            {
                context.MakeInvincible(_val);
            }
        }

        /// <summary>
        /// Kills all sub groups whatever their DestroyChilds flag. Then, if the sequence is
        /// running, it calls OnKill on the current step and every later one, so steps with
        /// kill-time actions still perform them.
        /// </summary>
        public void Kill()
        {
            if(referencedCommandGroups.Count > 0)
            {
                for(int i=0; i<referencedCommandGroups.Count; i++)
                {
                    referencedCommandGroups[i].Handler.GroupCompleted -= onSubCommandGroupCompleted;
                    referencedCommandGroups[i].Handler.KillActiveGroup(()=> { });
                }
                referencedCommandGroups.Clear();
            }
            if (activated)
            {
                // When KillGameObject returns true, the stop and cleanup here are skipped and
                // activated stays set. The SignalCompletion below then does not fire in that case.
                bool calledFromOutside = context.KillGameObject();
                if (stateIdx >= 0 && stateIdx < commands.Count)
                {
                    for (int i = stateIdx; i < commands.Count; i++) commands[i].OnKill();
                }
                if (!calledFromOutside)
                {
                    StopStateMachine();
                    context.CleanupObject();
                }
            }
            SignalCompletion();
        }

        private void StopStateMachine()
        {
            for (int i = 0; i < commands.Count; i++) commands[i].Finished -= triggerNextState;
            stateIdx = -1;
            // Unsubscribes from every step, not just the current one, because a jump may have left
            // the index anywhere in the list.
            activated = false;
        }

        private void SignalCompletion()
        {
            if(!activated && referencedCommandGroups.Count <= 0)
            {
                if (CommandCompleted != null) CommandCompleted(this);
            }
        }

        /// <summary>
        /// Record of one running sub group: its id for checkSubGroupState, its handler, and whether
        /// it is killed along with the context object.
        /// </summary>
        public class SubCmdGroupInfo
        {
            private CommandGroupHandler handler;
            private bool destroyChilds;
            private string id;

            public SubCmdGroupInfo(string _id, CommandGroupHandler _handler, bool _destroychilds)
            {
                id = _id;
                handler = _handler;
                destroyChilds = _destroychilds;
            }

            public CommandGroupHandler Handler { get { return handler; } }
            public bool DestroyChilds { get { return destroyChilds; } }
            public string Id { get { return id; } }
        }
    }
}
