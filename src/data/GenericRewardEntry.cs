/*
 * Serializable reward description combining type, currency, consumable item, amount, and a ship
 * part with tier.
 */
using System;
using UnityEngine;
using aldetor.config;

namespace aldetor.data {
	[Serializable]
	public class GenericRewardEntry
	{
		public GenericRewardType Type;
		public WalletManager.Currency Currency;
		public WalletManager.ConsumableItemType ItemType;
		public double Amount;

		public ShipPartConfig ShipPart;
		public int Tier;
	}
}
