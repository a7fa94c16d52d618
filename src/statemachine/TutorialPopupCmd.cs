/*
 * A state-machine command that either pushes a tutorial popup onto
 * ScreenController.TutorialInstance or pops one off it. With Wait set, the pushed popup's click
 * callback pops it and then raises Finished. Without Wait, Finished fires right after the push.
 * The popupVisible flag lets OnKill remove a popup this command pushed that is still marked
 * visible. Serialize builds its data with 3, matching the version-3 branch of Deserialize, which
 * still reads versions 1 and 2.
 */
using aldetor.ui;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
    public class TutorialPopupCmd : IStateCmd, IHasWeakReference
    {
        public enum TutorialPopupActionType
        {
            Push,
            Pop
        }
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.TutorialPopup; } }

        public bool Wait;
        public TutorialPopupActionType ActionType;
        public WeakPrefetchableReference PopupReference = new WeakPrefetchableReference();

        /// <summary>
        /// True from the push until the click callback or OnKill pops the popup, which keeps either
        /// path from popping twice. With Wait false it stays true after Finished, so a later OnKill
        /// still pops the popup.
        /// </summary>
        private bool popupVisible;
        public void SetContext(StateMachineContext _ctx) { }

        public void OnEnter() {
            if (ActionType == TutorialPopupActionType.Push) {
                TutorialPopup.Config cfg = new TutorialPopup.Config();
                if (Wait) {
                    // The click callback is attached only when Wait is set. Without it, this
                    // command gives the popup no click handler.
                    cfg.ClickCallback = () => {
                        if(popupVisible) {
                            ScreenController.TutorialInstance.PopScreen(null);
                            popupVisible = false;
                        }
                        if(Finished != null) {
                            Finished();
                        }
                    };
                }

                popupVisible = true;
                ScreenController.TutorialInstance.PushScreen(PopupReference, cfg);
                if(Wait == false) {
                    if(Finished != null) {
                        Finished();
                    }
                }
            }
            // Pop calls PopScreen without checking popupVisible and then finishes at once.
            if (ActionType == TutorialPopupActionType.Pop) {
                ScreenController.TutorialInstance.PopScreen(null);
                if(Finished != null) {
                    Finished();
                }
            }
        }

        public void OnUpdate(float _dt) { }

        public void OnKill() {
            if(popupVisible) {
                ScreenController.TutorialInstance.PopScreen(null);
                popupVisible = false;
            }
        }

        public void OnDrawGizmo(Transform _transform, bool _selected) { ;}

        public SerializableData Serialize() {
            SerializableData data = new SerializableData(3);
            // The command type id is written first. Deserialize does not read it and starts at
            // Wait.
            data.PushInt((int)StateCmdType.TutorialPopup);
            data.PushBool(Wait);
            data.PushInt((int)ActionType);
            PopupReference.SerializeTo(data);            
            return data;
        }

        public void Deserialize(SerializableData _data) {
            // Version 1 skips a stored game object and keeps the existing popup reference. Version
            // 2 skips the same object but reads a reference after it. Version 3 has no game
            // object. Any other version leaves every field unchanged.
            if (_data.Version == 1) {
                _data.ReadGameObject();
                Wait = _data.ReadBool();
                ActionType = (TutorialPopupActionType)_data.ReadInt();
                return;
            } else if (_data.Version == 2) {
                _data.ReadGameObject();
                Wait = _data.ReadBool();
                ActionType = (TutorialPopupActionType)_data.ReadInt();
                PopupReference = WeakPrefetchableReference.From(_data);
                return;
            } else if (_data.Version == 3) {
                Wait = _data.ReadBool();
                ActionType = (TutorialPopupActionType)_data.ReadInt();
                PopupReference = WeakPrefetchableReference.From(_data);
                return;
            }
        }

        public IStateCmd Clone() {
            return new TutorialPopupCmd {
                Wait = Wait,
                ActionType = ActionType,
                PopupReference = PopupReference
            };
        }

        /// <summary>
        /// Returns a new one-element list holding the popup reference, so callers can change the
        /// list without touching this command.
        /// </summary>
        public List<IWeakReference> GetWeakReferences() {
            List<IWeakReference> refs = new List<IWeakReference>();
            refs.Add(PopupReference);
            return refs;
        }
    }
}
