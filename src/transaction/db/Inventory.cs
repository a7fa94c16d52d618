namespace aldetor.transaction.db
{
	/// <summary>
	/// What the player holds: currencies, consumable items, promotions, settings, friends and
	/// energy. Each part writes its own version, so parts can change their layout on their own.
	/// </summary>
	public class Inventory
	{
		public InventoryCurrencies Currencies = new InventoryCurrencies();
		public InventoryConsumables Consumables = new InventoryConsumables();
		public InventoryPromo promo = new InventoryPromo();
		public InventorySettings settings = new InventorySettings();
		public InventoryFriends friends = new InventoryFriends();
		public InventoryEnergy energy = new InventoryEnergy();

		public void Serialize(DataStream _stream)
		{
			//
			// !!!!! ALWAYS KEEP THE CURRENT VERSION NUMBER IN SERIALIZE UP TO DATE !!!!!
			//

			_stream.Write(1);

			Currencies.Serialize(_stream);
			Consumables.Serialize(_stream);
			promo.Serialize(_stream);
			settings.Serialize(_stream);
			friends.Serialize(_stream);
			energy.Serialize(_stream);
		}

		/// <summary>
		/// The order must match Serialize; an unknown version reads nothing further.
		/// </summary>
		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch (version)
			{
				case 1:
					Currencies.Deserialize(_stream);
					Consumables.Deserialize(_stream);
					promo.Deserialize(_stream);
					settings.Deserialize(_stream);
					friends.Deserialize(_stream);
					energy.Deserialize(_stream);
					break;
			}
		}

		public void FromJson(InventoryJson _json)
		{
			Currencies.FromJson(_json.currencies);
			Consumables.FromJson(_json.consumables);
			promo.FromJson(_json.promo);
			settings.FromJson(_json.settings);

			// Friends and energy are JSON-ready classes themselves, so they are taken by reference
			// from the JSON object, as Statistics does with eventProgress and timers.
			friends = _json.friends;
			energy = _json.energy;
		}
	}
}
