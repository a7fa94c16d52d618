using System;
using UnityEngine;

namespace aldetor.statemachine
{
    /// <summary>
    /// Activates the tutorial UI elements registered under UIName (makes them visible and
    /// clickable); runs again on kill.
    /// </summary>
    public class ActivateUICmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.ActivateUI; } }

        public string UIName;

        public void SetContext(StateMachineContext _ctx)
        {

        }

        private void doActivate()
        {
            TutorialManager.Instance.ActivateTutorialUI(UIName);
        }

        public void OnEnter()
        {
            doActivate();
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt)
        {

        }

        public void OnKill()
        {
            // Run on kill too, so skipping the sequence still leaves the element activated.
            doActivate();
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushString(UIName);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            UIName = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new ActivateUICmd()
            {
                UIName = UIName
            };
        }
    }
}
