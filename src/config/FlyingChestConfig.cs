/*
 * Asset describing one flying chest: its rarity and type, the item, currency and energy amounts it
 * grants, its chance, cooldown, icon, localized texts and a link to an event.
 */
using System;
using UnityEngine;
using aldetor.transaction.db;
using aldetor.util;

namespace aldetor.config
{
	[CreateAssetMenu(menuName = "AldeTor/Flying Chest")]
	public class FlyingChestConfig : ScriptableObject, HasUUID
	{
		[UUID]
		public string Id;
        public EventConfig Event;

		public FlyingChestRarity		Rarity;
		public FlyingChestType			Type;

		public WalletManager.ConsumableItemType ItemType;
		public int ItemAmount;

		public WalletManager.Currency	CurrencyType;
        public double CurrencyAmount;

        public float CreditsUpgradeCount;

        public InventoryEnergy.EnergyTypes	EnergyType;
        public int		EnergyAmount;

		public float Chance;

		public Duration	Cooldown;

		public Sprite	Icon;

		public LocalizableTextProperty Header;
		public LocalizableTextProperty Description;

		/// <summary>
		/// Returns Id to satisfy HasUUID.
		/// </summary>
		public string GetUUID()
		{
			return Id;
		}
	}
}
