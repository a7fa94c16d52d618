/*
 * A state machine step that sends a tutorial tracking event to the user behaviour tracker and to
 * the Facebook analytics manager, then finishes within the same OnEnter call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace aldetor.statemachine
{
    public class TrackEventCmd : IStateCmd
    {
        public enum TrackEventType
        {
            Tutorial
        }

        public event System.Action Finished;

        public TrackEventType EventType;
        public string EventData;

        public StateCmdType Type { get { return StateCmdType.TrackEvent; } }

        public void SetContext (StateMachineContext _ctx)
        {
        }

        public void OnEnter ()
        {
            // Tutorial is the only kind. The same EventData string goes to both trackers, under
            // the context key for Facebook.
            switch (EventType)
            {
                case TrackEventType.Tutorial:
                {
                    UserBehaviourTracker.Instance.TrackTutorialEvent(EventData);
                    Dictionary<string, object> paramMap = new Dictionary<string, object>();
                    paramMap.Add("context", EventData);
                    FacebookManager.Instance.TrackEvent("Tutorial", paramMap, 1f);
                    break;
                }
            }

            if (Finished != null)
            {
                Finished();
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
            // The type number goes first because StateCmdList reads it to choose the command
            // before calling Deserialize, which then reads the enum and the string in this same
            // order.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.TrackEvent);
            data.PushInt((int)EventType);
            data.PushString(EventData);

            return data;
        }

        public void Deserialize (SerializableData _data)
        {
            // An unknown enum number is cast as it is; OnEnter then sends nothing but still
            // finishes.
            EventType = (TrackEventType)_data.ReadInt();
            EventData = _data.ReadString();
        }

        public IStateCmd Clone ()
        {
            return new TrackEventCmd() { EventType = this.EventType, EventData = this.EventData };
        }
    }
}
