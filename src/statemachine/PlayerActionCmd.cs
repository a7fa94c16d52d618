/*
 * Performs one player-side action chosen by ActionType, then finishes at once. The actions are
 * firing a rocket from the player ship, closing the main menu, resetting abilities, and switching
 * the machine gun on or off. Each action finds its target at run time; the state machine context
 * is ignored.
 */
using System;
using UnityEngine;
using aldetor.ui;
using aldetor.config;

namespace aldetor.statemachine
{
    public class PlayerActionCmd : IStateCmd
    {
        /// <summary>
        /// Stored as an int by Serialize, so reordering or inserting members changes which action
        /// saved commands run.
        /// </summary>
        public enum PlayerActionType { ShootRocket, CloseMenu, ResetAbilities, DeactivateMG, ActivateMG }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.PlayerAction; } }

        public PlayerActionType ActionType;

        public void SetContext(StateMachineContext _ctx)
        {
            
        }

        public void OnEnter()
        {
            if(ActionType == PlayerActionType.ShootRocket)
            {
                // The ship is found by a type search. The missile launcher is looked up among the
                // ship's children and shot with a null argument.
                PlayerShip ship = GameObject.FindObjectOfType<PlayerShip>();
                ship.GetComponentInChildren<MissileLauncher>().Shoot(null);
            }
            if (ActionType == PlayerActionType.CloseMenu)
            {
                MainMenu menu = GameObject.FindObjectOfType<MainMenu>();
                // Unity's bool test on the object, so a missing menu is skipped.
                if (menu)
                {
                    menu.CloseMenu();
                }
            }
            if (ActionType == PlayerActionType.ResetAbilities)
            {
                AbilityManager.Instance.ResetAbilities();
            }
            if (ActionType == PlayerActionType.ActivateMG)
            {
                // Both machine-gun actions do nothing when no player ship is registered.
                if (PlayerShipHelper.PlayerShip != null)
                {
                    PlayerShipHelper.PlayerShip.MachineGun.ActivateWeapon();
                }
            }
            if (ActionType == PlayerActionType.DeactivateMG)
            {
                if (PlayerShipHelper.PlayerShip != null)
                {
                    PlayerShipHelper.PlayerShip.MachineGun.DeactivateWeapon();
                }
            }
            // Raised after whichever branch matched. A value that matches no branch finishes
            // without acting.
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt)
        {
        }

        public void OnKill()
        {
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushInt((int)ActionType);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            ActionType = (PlayerActionType)_data.ReadInt();
        }

        public IStateCmd Clone()
        {
            return new PlayerActionCmd()
            {
                ActionType = ActionType
            };
        }
    }
}
