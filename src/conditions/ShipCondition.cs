/*
 * Condition on the player's ship. It checks one of three things: the level of a ship property,
 * whether the current credits cover an upgrade cost, or how many fragments of a ship part were
 * collected. ConditionType selects the check. The level and fragment checks use NumericComp
 * against IntValue, and the upgrade check uses BoolComp. Serialize writes version 3. Version 1
 * lacks BoolComp and versions 1 and 2 lack ShipPart, so those keep their current values. No events
 * are registered.
 */
using System;
using UnityEngine;
using aldetor.config;

using aldetor.statemachine;

namespace aldetor.conditions
{		
	public class ShipCondition : IGameCondition
	{
		public enum ShipConditionType
		{
			PropertyLevel,
			UpgradePossible,
			FragmentCount
		}

		public ShipConditionType ConditionType = ShipConditionType.PropertyLevel;
        public ShipPropertyType ShipProperty = ShipPropertyType.MachineGun;
		public GameConditionNumericComparator NumericComp = GameConditionNumericComparator.equals;
		public GameConditionBooleanComparator BoolComp = GameConditionBooleanComparator.isTrue;
		public ShipPartConfig ShipPart = null;
        /// <summary>
        /// Serves two roles: it is the level or fragment count compared against, and for
        /// UpgradePossible it is the argument passed to the upgrade-cost lookup.
        /// </summary>
        public int IntValue = 0;

		public ShipCondition()
		{
		}

		#region IGameCondition implementation

		public bool Evaluate(StateMachineContext _ctx)
        {
			if (ConditionType == ShipConditionType.PropertyLevel)
			{
				int val = ShipManager.Instance.GetLevel(this.ShipProperty);
                return NumericComp.eval(val, IntValue);
            }

			if (ConditionType == ShipConditionType.UpgradePossible)
			{
				// Return if player has credits to upgrade
				double cost = ShipManager.Instance.GetShipPropertyUpgradeCost(this.ShipProperty, this.IntValue);

				// At least the cost counts as affordable, so an exact match passes. For example, a
				// cost of 500 with 500 credits gives true.
				bool canBuy = WalletManager.Instance.Credits >= cost;

				return this.BoolComp.eval(canBuy);
			}

			// Without a ShipPart or a ShipManager instance, the fragment check falls through to
			// false instead of comparing a count.
			if (ConditionType == ShipConditionType.FragmentCount && this.ShipPart != null && ShipManager.Instance != null)
			{
				int fragments = ShipManager.Instance.GetCollectedFragments(this.ShipPart.Id);

				return this.NumericComp.eval(fragments, this.IntValue);
			}

			return false;
        }

        public SerializableData Serialize()
        {
			SerializableData data = new SerializableData(3);

	        data.PushInt((int)StateObjectType.ShipCondition);
			data.PushInt((int)ConditionType);
	        data.PushInt((int)ShipProperty);
	        data.PushInt((int)NumericComp);
            data.PushInt(IntValue);
			data.PushInt((int)BoolComp);
			data.PushGameObject(this.ShipPart);

            return data;
        }

        public void Deserialize(SerializableData _data)
        {
			if (_data.Version == 1)
			{
				ConditionType = (ShipConditionType)_data.ReadInt();
				ShipProperty = (ShipPropertyType)_data.ReadInt();
            	NumericComp = (GameConditionNumericComparator)_data.ReadInt();
            	IntValue = _data.ReadInt();
			}

			if (_data.Version == 2)
			{
				ConditionType = (ShipConditionType)_data.ReadInt();
				ShipProperty = (ShipPropertyType)_data.ReadInt();
				NumericComp = (GameConditionNumericComparator)_data.ReadInt();
				IntValue = _data.ReadInt();
				BoolComp = (GameConditionBooleanComparator)_data.ReadInt();
			}

			if (_data.Version == 3)
			{
				ConditionType = (ShipConditionType)_data.ReadInt();
				ShipProperty = (ShipPropertyType)_data.ReadInt();
				NumericComp = (GameConditionNumericComparator)_data.ReadInt();
				IntValue = _data.ReadInt();
				BoolComp = (GameConditionBooleanComparator)_data.ReadInt();
				ShipPart = _data.ReadGameObject() as ShipPartConfig;
			}
        }

        public void RegisterEvents()
        {
        }

        public void UnregisterEvents()
        {
        }
		#endregion
	}
}
