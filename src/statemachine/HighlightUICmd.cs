/*
 * Turns the tutorial highlight of a named UI button on or off through TutorialManager, then
 * finishes at once. It makes the same call again when the state machine is killed. DisableOnClick
 * is passed along with the flag and exists only from data version 2.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class HighlightUICmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.HighlightUI; } }

        public bool Highlight;
        public bool DisableOnClick;
        public string ButtonName;

        public void SetContext(StateMachineContext _ctx)
        {
            
        }

        private void doHighlight()
        {
            TutorialManager.Instance.HighlightTutorialUI(ButtonName, Highlight, DisableOnClick);
        }

        public void OnEnter()
        {
            doHighlight();
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt)
        {

        }

        public void OnKill()
        {
            doHighlight();
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            // Version 2 writes the type, then the button name, the highlight flag and
            // DisableOnClick, in that order.
            SerializableData data = new SerializableData(2);
            data.PushInt((int)Type);
            data.PushString(ButtonName);
            data.PushBool(Highlight);
            data.PushBool(DisableOnClick);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            // Version 1 data has no DisableOnClick entry, so the field falls back to false. Any
            // other version reads nothing and leaves all three fields as they were.
            if (_data.Version == 1)
            {
                ButtonName = _data.ReadString();
                Highlight = _data.ReadBool();
                DisableOnClick = false;
            }
            else if (_data.Version == 2)
            {
                ButtonName = _data.ReadString();
                Highlight = _data.ReadBool();
                DisableOnClick = _data.ReadBool();
            }
        }

        public IStateCmd Clone()
        {
            return new HighlightUICmd() {
                ButtonName = ButtonName,
                Highlight = Highlight,
                DisableOnClick = DisableOnClick
            };
        }
    }
}
