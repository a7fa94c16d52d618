using System.Collections.Generic;

namespace aldetor.transaction.db
{
	/// <summary>
	/// Item counts per consumable type; a type never added counts zero. Counts are not floored at
	/// zero here, the transactions' preconditions check that enough items are held.
	/// </summary>
	public class InventoryConsumables
	{
		private Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();

		public int GetItemCount(WalletManager.ConsumableItemType _type)
		{
			int count;
			if (items.TryGetValue(_type, out count))
			{
				return count;
			}
			return 0;
		}

		public void AddItemToInventory(WalletManager.ConsumableItemType _type, int _amount)
		{
			SetItemCount(_type, GetItemCount(_type) + _amount);
		}

		public void ReduceItemCount(WalletManager.ConsumableItemType _type, int _amount)
		{
			SetItemCount(_type, GetItemCount(_type) - _amount);
		}

		public void SetItemCount(WalletManager.ConsumableItemType _type, int _count)
		{
			items[_type] = _count;
		}

		public void Serialize(DataStream _stream)
		{
			_stream.Write(1);
			_stream.Write(items.Count);
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> item in items)
			{
				// Stored by the enum's int value, which is why ConsumableItemType only grows at
				// its end.
				_stream.Write((int)item.Key);
				_stream.Write(item.Value);
			}
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch (version)
			{
				case 1:
					items.Clear();
					int count = _stream.ReadInt();
					for (int i = 0; i < count; i++)
					{
						WalletManager.ConsumableItemType type = (WalletManager.ConsumableItemType)_stream.ReadInt();
						items[type] = _stream.ReadInt();
					}
					break;
			}
		}

		public void FromJson(InventoryJson.Consumables _json)
		{
			items = new Dictionary<WalletManager.ConsumableItemType, int>(_json.Counts);
		}
	}
}
