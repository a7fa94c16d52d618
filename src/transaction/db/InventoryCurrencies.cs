namespace aldetor.transaction.db
{
	/// <summary>
	/// The player's currency balances. Transactions change them directly; nothing here keeps them
	/// from going below zero, that is what their preconditions check.
	/// </summary>
	public class InventoryCurrencies
	{
		public double Credits = 0;
		public double Crystals = 0;
		public double DarkMatter = 0;
		public double CollectedDarkMatter = 0;

		public void Serialize(DataStream _stream)
		{
			_stream.Write(1);
			_stream.Write(Credits);
			_stream.Write(Crystals);
			_stream.Write(DarkMatter);
			_stream.Write(CollectedDarkMatter);
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch (version)
			{
				case 1:
					Credits = _stream.ReadDouble();
					Crystals = _stream.ReadDouble();
					DarkMatter = _stream.ReadDouble();
					CollectedDarkMatter = _stream.ReadDouble();
					break;
			}
		}

		public void FromJson(InventoryJson.Currencies _json)
		{
			Credits = _json.credits;
			Crystals = _json.crystals;
			DarkMatter = _json.darkMatter;
			CollectedDarkMatter = _json.collectedDarkMatter;
		}
	}
}
