/*
 * Condition on the player's wallet, read from WalletManager. It uses one of these numbers: a
 * currency balance, an item count, the number of premium purchases of the listed items, or the
 * seconds since the latest purchase. Type picks which number goes into count, and a single Comp
 * call at the end compares it with Value. Serialize writes version 4. Older data is read by
 * version, and a single PremiumItem from version 2 is merged into PremiumItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;

using aldetor.statemachine;

namespace aldetor.conditions
{		
	public class WalletCondition : IGameCondition
	{
		public WalletConditionType Type = WalletConditionType.Credits;
		/// <summary>
		/// No initializer, so Comp starts as the enum's zero member.
		/// </summary>
		public GameConditionNumericComparator Comp;
		public double Value = 0;
		public PremiumShopItemConfig PremiumItem = null;
		public List<PremiumShopItemConfig> PremiumItems = new List<PremiumShopItemConfig>();
		public WalletManager.ConsumableItemType ItemType = WalletManager.ConsumableItemType.None;

		public WalletCondition()
		{
		}

		#region IGameCondition implementation

		public bool Evaluate(StateMachineContext _ctx)
		{
			// A Type that no branch handles leaves count at 0, and that 0 is still passed to Comp.
			double count = 0;

			if (this.Type == WalletConditionType.Credits)
			{
				count = WalletManager.Instance.Credits;
			}

			if (this.Type == WalletConditionType.Diamonds)
			{
				count = WalletManager.Instance.Crystals;
			}

			if (this.Type == WalletConditionType.DarkMatter)
			{
				count = WalletManager.Instance.DarkMatter;
			}

			if (this.Type == WalletConditionType.RepairKits)
			{
				count = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.RepairKit);
			}

			if (this.Type == WalletConditionType.Scrap)
			{
				count = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Scrap);
			}

			if (this.Type == WalletConditionType.InventoryCount)
			{
				count = WalletManager.Instance.GetItemCount(this.ItemType);
			}

			if (this.Type == WalletConditionType.PremiumPurchaseCount)
			{
				// Sums the purchase counts of every non-null listed item; an empty list gives 0.
				// For example, 2 and 3 purchases give 5.
				for (int i = 0; i < PremiumItems.Count; i++)
				{
					if (PremiumItems[i] != null)
						count += WalletManager.Instance.GetPremiumPurchaseCount(PremiumItems[i]);
				}
			}

			if (this.Type == WalletConditionType.SecondsSinceLastPurchase)
			{
				// Starting at double.MaxValue lets the loop keep the smallest elapsed time, which
				// is the most recent purchase among the items. If every listed item is null, the
				// value stays at double.MaxValue. For example, 600 and 45 seconds give 45.
				count = double.MaxValue;
				if(PremiumItems.Count == 0) // If no items were given, count seconds since last purchase ever 
				{
					count = (DateTime.UtcNow.Subtract(WalletManager.Instance.GetLastPurchaseTime()).TotalSeconds);
				}
				else
				{
					for (int i = 0; i < PremiumItems.Count; ++i)
					{
						if (PremiumItems[i] != null)
						{
							double c = (DateTime.UtcNow.Subtract(WalletManager.Instance.GetLastPurchaseTime(PremiumItems[i])).TotalSeconds);

							if (c < count)
								count = c;
						}
					}
				}
			}

			return this.Comp.eval(count, Value);
		}

		public SerializableData Serialize()
		{
			SerializableData data = new SerializableData(4);

			data.PushInt((int)StateObjectType.WalletCondition);
			data.PushInt((int)Type);
			data.PushInt((int)ItemType);
			data.PushInt((int)Comp);
			data.PushDouble(Value);
			data.PushInt(this.PremiumItems.Count);
			for (int i = 0; i < this.PremiumItems.Count; ++i)
				data.PushGameObject(this.PremiumItems[i]);

			return data;
		}

		public void Deserialize(SerializableData _data)
		{
			// Version 1 carries neither ItemType nor PremiumItems, and version 3 carries no
			// ItemType; fields that are not read keep their current values.
			if (_data.Version == 1)
			{
				Type = (WalletConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
			}

			if (_data.Version == 2)
			{
				Type = (WalletConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
				PremiumItem = _data.ReadGameObject() as PremiumShopItemConfig;
			}
			if (_data.Version == 3)
			{
				Type = (WalletConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
				int count = _data.ReadInt();
				this.PremiumItems.Clear();
				for (int i = 0; i < count; ++i)
					this.PremiumItems.Add(_data.ReadGameObject() as PremiumShopItemConfig);
			}
			if (_data.Version == 4)
			{
				Type = (WalletConditionType)_data.ReadInt();
				ItemType = (WalletManager.ConsumableItemType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
				int count = _data.ReadInt();
				this.PremiumItems.Clear();
				for (int i = 0; i < count; ++i)
					this.PremiumItems.Add(_data.ReadGameObject() as PremiumShopItemConfig);
			}

			// Merges the single item, which only version 2 data sets, into the list without
			// creating a duplicate. It is then reset to null, so only PremiumItems is used
			// afterwards.
			if (this.PremiumItem != null)
			{
				if (!this.PremiumItems.Contains(this.PremiumItem))
					this.PremiumItems.Add(this.PremiumItem);
				
				this.PremiumItem = null;
			}
		}
		#endregion

		#region IGameCondition implementation

		public void RegisterEvents()
		{
		}

		public void UnregisterEvents()
		{
		}

		#endregion
	}
}
