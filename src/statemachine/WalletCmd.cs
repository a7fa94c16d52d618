/*
 * A state-machine command holding a wallet action type and a double amount. OnEnter raises
 * Finished immediately, so it never waits across updates. Serialize writes the action as an int
 * followed by the amount, and Deserialize reads them back in that order with no version check.
 */
using System;

namespace aldetor.statemachine
{
    public class WalletCmd : IStateCmd
    {
        public enum WalletActionType
        {
            AddDiamonds
        }
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.Wallet; } }
        
        public WalletActionType Action;
        public double Amount;

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter() {
            if (Action == WalletActionType.AddDiamonds) {
            }

            if (Finished != null) {
                Finished();
            }
        }

        public void OnUpdate(float _dt) {
            
        }

        public void OnKill() {
            
        }

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}

        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.Wallet);
            data.PushInt((int)Action);
            data.PushDouble(Amount);
            return data;
        }

        public void Deserialize(SerializableData _data) {
            Action = (WalletActionType)_data.ReadInt();
            Amount = _data.ReadDouble();
        }

        /// <summary>
        /// The clone copies Action and Amount but not the context, so it has none until SetContext
        /// is called on it.
        /// </summary>
        public IStateCmd Clone() {
            return new WalletCmd {
                Action = Action,
                Amount = Amount
            };
        }
    }
}
