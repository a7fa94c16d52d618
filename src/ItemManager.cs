/*
 * Loads item, currency, ship-part and energy configs in a coroutine and indexes them for lookup by
 * type, in a lazily created singleton. Until InitCo has finished, or for a type with no config,
 * each GetConfigByType returns null.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using aldetor.config;

namespace aldetor {

	public class ItemManager {

		private static ItemManager instance;

		private ItemConfig shipPartConfig;

		private Dictionary<WalletManager.ConsumableItemType, ItemConfig> itemConfigs = new Dictionary<WalletManager.ConsumableItemType, ItemConfig>();
		private Dictionary<WalletManager.Currency, ItemConfig> currencyConfigs = new Dictionary<WalletManager.Currency, ItemConfig>();
		private Dictionary<aldetor.transaction.db.InventoryEnergy.EnergyTypes, EnergyConfig> energyConfigs = new Dictionary<aldetor.transaction.db.InventoryEnergy.EnergyTypes, EnergyConfig>();

		private ItemManager() {
			
		}

		public static ItemManager Instance {
			get {
				if(instance == null) {
					instance = new ItemManager();
				}

				return instance;
			}
		}

		public ItemConfig ShipPartConfig { get { return shipPartConfig; } }

		public IEnumerator InitCo() {
			AsyncConfigLoader<ItemConfig> itemLoader = new AsyncConfigLoader<ItemConfig>();
			yield return itemLoader.LoadCo();

			ItemConfig[] items = itemLoader.Data;

			// Clearing first lets a repeated InitCo replace earlier entries instead of failing on
			// keys that already exist.
			itemConfigs.Clear();
			currencyConfigs.Clear();

			// Each item is filed by its reward Type, and items of any other Type are skipped.
			// Dictionary.Add throws on a second config for the same item type or currency. For
			// ship parts, the last matching entry is kept.
			for (int i = 0; i < items.Length; i++) {
				if (items[i].Type == EventRewardType.Items) {
					itemConfigs.Add(items[i].ItemType, items[i]);
				}

				if (items[i].Type == EventRewardType.Currency) {
					currencyConfigs.Add(items[i].Currency, items[i]);
				}

				if (items[i].Type == EventRewardType.ShipParts) {
					shipPartConfig = items[i];
				}
			}

			AsyncConfigLoader<EnergyConfig> energyLoader = new AsyncConfigLoader<EnergyConfig>();
			yield return energyLoader.LoadCo();

			EnergyConfig[] energy = energyLoader.Data;

			energyConfigs.Clear();

			// As with items, a repeated energy Type makes Add throw.
			for (int i = 0; i < energy.Length; i++) {
				energyConfigs.Add(energy[i].Type, energy[i]);
			}
		}

		public ItemConfig GetConfigByType(WalletManager.ConsumableItemType _type) {
			if (itemConfigs.ContainsKey(_type)) {
				return itemConfigs[_type];
			}

			return null;
		}

		public ItemConfig GetConfigByType(WalletManager.Currency _currency) {
			if (currencyConfigs.ContainsKey(_currency)) {
				return currencyConfigs[_currency];
			}

			return null;
		}

		public EnergyConfig GetConfigByType(aldetor.transaction.db.InventoryEnergy.EnergyTypes _type) {
			if (energyConfigs.ContainsKey(_type)) {
				return energyConfigs[_type];
			}

			return null;
		}

	}
}
