/*
 * Records opening a chest. It counts the chest, any ad view and the time the chest was taken, then
 * pays either a currency amount or a consumable item amount into the inventory. Callers build it
 * with the ad flag and then call SetCurrencyReward or SetItemReward, which choose Apply's branch
 * through rewardType. All reward fields are written in both binary and JSON form whichever branch
 * is used, and the transaction's own Timestamp supplies the chest time.
 */
using UnityEngine;
using aldetor;

namespace aldetor.transaction
{
	public class OpenChestTransaction : TransactionV1
	{
		#region data

		private bool	adWatched;
		/// <summary>
		/// 0 selects the currency reward and 1 the item reward; any other value pays nothing,
		/// though the chest counters still rise. It stays 0 until a Set method runs.
		/// </summary>
		private byte	rewardType;
		private WalletManager.Currency	currency;
		private WalletManager.ConsumableItemType itemType;
		private double	amount;

		#endregion

		#region init

		public OpenChestTransaction()
		{

		}

		public OpenChestTransaction( bool _adWatched ) {

			this.adWatched = _adWatched;
		}

		/// <summary>
		/// Selects the currency branch; itemType keeps whatever value it already had.
		/// </summary>
		public void SetCurrencyReward(WalletManager.Currency _currency, double _amount)
		{
			this.rewardType = 0;
			this.currency = _currency;
			this.amount = _amount;
		}

		/// <summary>
		/// Selects the item branch; Apply truncates the amount to int when adding to the inventory.
		/// </summary>
		public void SetItemReward(WalletManager.ConsumableItemType _type, double _amount)
		{
			this.rewardType = 1;
			this.itemType = _type;
			this.amount = _amount;
		}

		#endregion

		#region Transaction implementation

		public override int DBIncrement { get { return 1; } }

		/// <summary>
		/// Currency and item type are both written as ints whichever reward was chosen, and
		/// Deserialize reads them in the same order.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);

			_stream.Write( this.adWatched );

			_stream.Write( this.rewardType );
			_stream.Write( (int) this.currency );
			_stream.Write( (int) this.itemType );
			_stream.Write( this.amount );
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);

			this.adWatched = _stream.ReadBool();

			this.rewardType = _stream.ReadByte();
			this.currency = (WalletManager.Currency) _stream.ReadInt();
			this.itemType = (WalletManager.ConsumableItemType) _stream.ReadInt();
			this.amount = _stream.ReadDouble();
		}

		public override string ToJson()
		{
			// time treats Timestamp as DateTime ticks and counts whole seconds after 1970-01-01; a
			// Timestamp 90.7 seconds past that date gives 90.
			json json = new json(this) {

				ad = this.adWatched,
				t = this.rewardType,
				cu = (int) this.currency,
				it = (int) this.itemType,
				co = this.amount,
				time = (int)( new System.DateTime( this.Timestamp ).Subtract(new System.DateTime(1970,1,1))).TotalSeconds
			};

			return JsonUtility.ToJson(json);
		}

		public override void fromJson(string _json)
		{
			json json = JsonUtility.FromJson<json>(_json);

			this.fromJson(json);

			this.adWatched = json.ad;

			this.rewardType = json.t;
			this.currency = (WalletManager.Currency) json.cu;
			this.itemType = (WalletManager.ConsumableItemType) json.it;
			this.amount = json.co;
		}

		#endregion

		#region ITransaction implementation

		public override bool CanBeMerged(TransactionV1 _other)
		{
			return false;
		}

		public override void Merge(TransactionV1 _other)
		{
			// Nothing to do
		}

		public override bool CheckPreConditions(TransactionDB _db)
		{
			return true;
		}

		public override void Apply( TransactionDB _db, bool _reApply)
		{
			if( this.adWatched )
			{
				_db.Statistics.ads.chest++;
			}

			_db.Statistics.chests.OpenedChests++;
			// Timestamp is passed as ticks to the DateTime constructor, so the chest time comes
			// from the transaction rather than from the clock at application.
			_db.Statistics.chests.MarkChestTaken( new System.DateTime(this.Timestamp) );

			// A currency other than credits, crystals or dark matter matches no branch below and
			// adds nothing.
			if( this.rewardType == 0 )
			{
				// Credits feed the credit sector statistic; other currencies have no statistic.
				if( this.currency == WalletManager.Currency.Credits )
				{
					_db.Inventory.Currencies.Credits += this.amount;
					_db.Statistics.currencies.Credits.AddSectorValue( this.amount );
				}
				else if( this.currency == WalletManager.Currency.Crystals )
				{
					_db.Inventory.Currencies.Crystals += this.amount;
				}
				else if( this.currency == WalletManager.Currency.DarkMatter )
				{
					_db.Inventory.Currencies.DarkMatter += this.amount;
				}
            }
            else if( this.rewardType == 1 )
            {
                // The double amount is cast to int and fractions are dropped, so 4.9 adds 4 items.
                _db.Inventory.Consumables.AddItemToInventory(this.itemType, (int)this.amount);

                // Of all the items, only scrap also feeds a statistic; other items go to the
                // inventory alone.
                if(this.itemType == WalletManager.ConsumableItemType.Scrap)
                {
					_db.Statistics.ship.Scrap += (ulong) this.amount;
                }
			}
		}

		public override void Draw()
		{
			// No implementation
		}

		#endregion

		#region serialization

		[System.Serializable]
		public class json : TransactionV1Json {

			public bool ad;
			public byte t;
			public int cu;
			public int it;
			public double co;
			public int time;

			public json(TransactionV1 _transaction) : base(_transaction) {

			}
		}

		#endregion
	}
} // namespace aldetor.transaction
