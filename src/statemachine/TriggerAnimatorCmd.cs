/*
 * A state machine step that fires an Animator trigger on the context object. It finishes at once,
 * or, when Wait is set, when the named animation event arrives. Both the Animator and the event
 * receiver are looked up on the object and its parents first, then on its children.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class TriggerAnimatorCmd : IStateCmd
    {
        public event System.Action Finished;

        private StateMachineContext ctx;

        public string Trigger;
        public bool Wait;
        public string Event;
        private bool waitForTransitionEnd;

        private Animator animatorComp;

        public StateCmdType Type { get { return StateCmdType.TriggerAnimator; } }

        public void SetContext (StateMachineContext _ctx)
        {
            this.ctx = _ctx;
        }

        public void OnEnter ()
        {
            // Wait is copied so that a missing receiver can switch to finishing at once without
            // changing the configured field.
            bool wait = this.Wait;
            this.animatorComp = null;
            if (this.ctx != null)
            {
                GameObject go = ctx.ContextGameObject;
                if (go != null)
                {
                    // GetComponentInParent checks the object itself before its parents.
                    this.animatorComp = go.GetComponentInParent<Animator>();
                    if (this.animatorComp == null)
                    {
                        this.animatorComp = go.GetComponentInChildren<Animator>();
                    }
                    if(this.animatorComp != null)
                    {
                        // Wait handling
                        if (wait)
                        {
                            AnimationEventReceiver eventReceiver = go.GetComponentInParent<AnimationEventReceiver>();
                            if (eventReceiver == null)
                            {
                                eventReceiver = go.GetComponentInChildren<AnimationEventReceiver>();
                            }
                            if (eventReceiver != null)
                            {
                                // The callback is registered before SetTrigger, so it is in place
                                // by the time the animation starts.
                                eventReceiver.WaitForEvent(this.Event, () =>
                                {
                                    if (this.Finished != null)
                                    {
                                        this.Finished();
                                    }
                                });
                            }
                            else
                            {
                                // With no receiver the step would never finish, so it falls back
                                // to finishing right away.
                                wait = false;
                            }
                        }

                        this.animatorComp.SetTrigger(this.Trigger);
                    }
                }
            }

            // Also reached when there is no context, object or Animator, so the step finishes even
            // if Wait was set.
            if (!wait)
            {
                if (this.Finished != null)
                {
                    this.Finished();
                }
            }
        }

        public void OnUpdate (float _dt)
        {

        }

        public void OnKill ()
        {

        }

        public void OnDrawGizmo (Transform _transform, bool _selected)
        {

        }

        public SerializableData Serialize ()
        {
            // Fields are pushed after the type number in the order Deserialize reads them.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.TriggerAnimator);
            data.PushString(this.Trigger);
            data.PushBool(this.Wait);
            data.PushString(this.Event);
            return data;
        }

        public void Deserialize (SerializableData _data)
        {
            this.Trigger = _data.ReadString();
            this.Wait = _data.ReadBool();
            this.Event = _data.ReadString();
        }

        public IStateCmd Clone ()
        {
            // The clone copies configuration only; the clone looks up its own Animator when its
            // OnEnter runs.
            return new TriggerAnimatorCmd() { Trigger = this.Trigger, Wait = this.Wait, Event = this.Event };
        }
    }
}
