/*
 * Applies idle-time rewards with the same fields, setters, binary layout and JSON layout as
 * OfflineProgressionTransaction, field for field. Apply differs in three places. Scrap given and
 * time warp items spent are reported through TrackingUtility, except on reapplication.
 * LastIdleReward moves to the transaction's timestamp only when GameUtil.IsLaterOrEqual accepts it
 * against the stored value. The non-time-warp precondition compares ticks directly with <=.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor;

namespace aldetor.transaction
{
	public class OfflineProgressionTransaction_v2 : TransactionV1
	{
		/// <summary>
		/// One fragment id and count in the list form that JSON uses in place of the dictionary.
		/// </summary>
		[System.Serializable]
		public class jsonData
		{
			public string id;
			public int c;
		}

		#region data

		private double	credits;
		private bool adWatched;
        /// <summary>
        /// Per-id fragment totals; AddFragments sums repeated ids.
        /// </summary>
        private Dictionary<string, int> fragments = new Dictionary<string, int>();

		private bool discardHyperDrive;

		private double collectedDarkMatter;
		private double bossesKilled;
		private double enemiesKilled;
		private int sector;
		private int killedEnemiesInSector;

		/// <summary>
		/// Idle seconds; anything under 0.1, negatives included, counts as zero.
		/// </summary>
		private double idleTime;
		private System.DateTime timestamp;

		private int scrap;

		/// <summary>
		/// Set only through SetTimeWarpItem; none of the setters clear it again.
		/// </summary>
		private bool isTimeWarp;
		private WalletManager.ConsumableItemType timeWarpItem;

		#endregion

		#region init

		public OfflineProgressionTransaction_v2()
		{

		}

		public void SetCredits(double _credits, bool _withAd)
		{
			this.credits = _credits;
			this.adWatched = _withAd;
		}

		public void SetDiscardHyperDrive( bool _val)
		{
			this.discardHyperDrive = _val;
		}
        public void SetTimeWarpItem(WalletManager.ConsumableItemType _item)
        {
	        this.isTimeWarp = true;
	        this.timeWarpItem = _item;
		}

		public void SetDarkMatter( double _darkMatter, double _enemiesKilled, double _bossesKilled, int _sector, int _killedInSector)
		{
			this.collectedDarkMatter = _darkMatter;
			this.bossesKilled = _bossesKilled;
			this.enemiesKilled = _enemiesKilled;
			this.sector = _sector;
			this.killedEnemiesInSector = _killedInSector;
		}

		/// <summary>
		/// Example: 0.09 becomes 0.0, while 12.5 stays 12.5.
		/// </summary>
		public void SetIdleTime( double _idleTime, System.DateTime _timestamp )
		{
			this.idleTime = _idleTime;
			if( this.idleTime < 0.1 )
			{
				// ignore very small idle times
				this.idleTime = 0.0;
			}
			this.timestamp = _timestamp;
		}

		public void SetScrap( int _scrap )
		{
			this.scrap = _scrap;
		}

		/// <summary>
		/// Example: ("b", 4) on an empty map adds b = 4, and a second call with ("b", 1) makes it
		/// 5.
		/// </summary>
		public void AddFragments(string _id, int _count)
		{
			if( this.fragments.ContainsKey(_id) )
			{
				this.fragments[_id] += _count;
			}
			else
			{
				this.fragments.Add( _id, _count );
			}
		}

		#endregion

		#region Transaction implementation

		public override int DBIncrement { get { return 1; } }

		/// <summary>
		/// This sequence is the binary format and must match Deserialize field for field; the
		/// fragment count comes before its id/count pairs.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);

			_stream.Write( this.credits );
			_stream.Write( this.adWatched );

			_stream.Write( this.collectedDarkMatter );
			_stream.Write( this.bossesKilled );
			_stream.Write( this.enemiesKilled );
			_stream.Write( this.sector );
			_stream.Write( this.killedEnemiesInSector );

			_stream.Write( this.idleTime );
			_stream.Write( this.timestamp );

			_stream.Write( this.scrap );

			_stream.Write( this.fragments.Count );
            foreach (var entry in fragments)
            {
				_stream.Write( entry.Key );
				_stream.Write( entry.Value );
			}

            _stream.Write(this.discardHyperDrive);

            _stream.Write(this.isTimeWarp);
            _stream.Write((int) this.timeWarpItem);
        }

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);

			this.credits = _stream.ReadDouble();
			this.adWatched = _stream.ReadBool();

			this.collectedDarkMatter = _stream.ReadDouble();
			this.bossesKilled = _stream.ReadDouble();
			this.enemiesKilled = _stream.ReadDouble();
			this.sector = _stream.ReadInt();
			this.killedEnemiesInSector = _stream.ReadInt();

			this.idleTime = _stream.ReadDouble();
			this.timestamp = _stream.ReadDateTime();

			this.scrap = _stream.ReadInt();

			// Reads the count first, then that many pairs; clearing beforehand keeps entries from
			// earlier state out of the result.
			int count = _stream.ReadInt();
			this.fragments.Clear();
			for( int i = 0; i < count; i++ )
			{
				string id = _stream.ReadString();
				int c = _stream.ReadInt();

				this.fragments.Add( id, c );
			}

			this.discardHyperDrive = _stream.ReadBool();
			this.isTimeWarp = _stream.ReadBool();
			this.timeWarpItem = (WalletManager.ConsumableItemType) _stream.ReadInt();
		}

		public override string ToJson()
		{
			// tis holds the timestamp as fractional seconds after 1970-01-01; fromJson adds them
			// back to the same base date.
			json json = new json(this) {

				cr = this.credits,
				dh = this.discardHyperDrive,
				ad = this.adWatched,

				dm = this.collectedDarkMatter,
				kb = this.bossesKilled,
				ke = this.enemiesKilled,
				se = this.sector,
				ks = this.killedEnemiesInSector,

				it = this.idleTime,
				tis = (this.timestamp - new System.DateTime(1970,1,1)).TotalSeconds,

				sc = this.scrap,

				tw = this.isTimeWarp,
				twit = (int) this.timeWarpItem,
			};

			// Flattens the dictionary into jsonData items because JsonUtility writes lists but not
			// dictionaries.
			json.fr.Clear();
			foreach( var entry in this.fragments )
			{
				jsonData data = new jsonData() { id = entry.Key, c = entry.Value };
				json.fr.Add( data );
			}

			return JsonUtility.ToJson(json);
		}

		public override void fromJson(string _json)
		{
			json json = JsonUtility.FromJson<json>(_json);

			this.fromJson(json);

			this.credits = json.cr;
			this.adWatched = json.ad;

			this.collectedDarkMatter = json.dm;
			this.bossesKilled = json.kb;
			this.enemiesKilled = json.ke;
			this.sector = json.se;
			this.killedEnemiesInSector = json.ks;

			this.idleTime = json.it;
			this.timestamp = new System.DateTime( 1970, 1, 1).AddSeconds( json.tis );

			this.scrap = json.sc;

			// A repeated id in fr makes Dictionary.Add throw, so the list has to hold each id
			// once.
			this.fragments.Clear();
			for( int i = 0; i < json.fr.Count; i++ )
			{
				this.fragments.Add( json.fr[i].id, json.fr[i].c );
			}

			this.discardHyperDrive = json.dh;
			this.isTimeWarp = json.tw;
			this.timeWarpItem = (WalletManager.ConsumableItemType)json.twit;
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
			// Values loaded by Deserialize or fromJson skip SetIdleTime, so the clamp is applied
			// again here.
			if( this.idleTime < 0.1 )
			{
				// ignore very small idle times
				this.idleTime = 0.0;
			}

		    if (this.isTimeWarp)
		    {
		        return _db.Inventory.Consumables.GetItemCount(this.timeWarpItem) > 0;
		    }
		    else
		    {
                // Example: a last idle reward at 08:00:00 with idleTime 600 gives 08:10:00. A
                // timestamp of 08:09:59 fails, and 08:10:00 or later passes; a time warp skips
                // this test entirely.
                return _db.Statistics.progress.LastIdleReward.AddSeconds(this.idleTime).Ticks <= this.timestamp.Ticks;
            }
		}

		public override void Apply(TransactionDB _db, bool _reApply)
		{
			if( this.idleTime < 0.1 )
			{
				// ignore very small idle times
				this.idleTime = 0.0;
			}

			// Temporary boosts are shortened by the idle seconds before any reward is added.
			_db.ShipData.boosts.ReduceTemporaryBoostTime( this.idleTime );

            _db.Inventory.Currencies.Credits += this.credits;
            // The credits go into the sector value of the credit statistic, and that sector is
            // merged into the dimension total immediately.
            _db.Statistics.currencies.Credits.AddSectorValue( this.credits );
            _db.Statistics.currencies.Credits.MergeSectorToDimension();
            if (this.adWatched)
            {
                _db.Statistics.ads.offline++;
            }

            _db.Inventory.Currencies.CollectedDarkMatter += this.collectedDarkMatter;
			// The ulong casts drop fractions, so 7.6 enemies adds 7.
			_db.Statistics.kills.boss += (ulong) this.bossesKilled;
			_db.Statistics.kills.enemies += (ulong) this.enemiesKilled;

			_db.Statistics.progress.SetSector( this.sector );
            _db.Statistics.progress.KilledEnemiesInSector = this.killedEnemiesInSector;

            _db.Inventory.Consumables.AddItemToInventory(WalletManager.ConsumableItemType.Scrap, this.scrap);

            // Tracking is skipped on reapplication so a replay does not report the scrap again;
            // the inventory and the statistic still receive it either way.
            if(!_reApply)
            {
	            aldetor.tracking.TrackingUtility.TrackItemGiven(
		            _context: "Offline_Progression",
		            _item: WalletManager.ConsumableItemType.Scrap,
		            _amount: this.scrap);
            }
			
            _db.Statistics.ship.Scrap += (ulong) this.scrap;

            // LastIdleReward is replaced only when GameUtil.IsLaterOrEqual returns true for the
            // timestamp against the stored value; otherwise the stored time stays.
            if(aldetor.util.GameUtil.IsLaterOrEqual(this.timestamp,  _db.Statistics.progress.LastIdleReward))
            {
                _db.Statistics.progress.LastIdleReward = this.timestamp;
			}

            // Each fragment entry goes to the ship's fragment store, and its count is added to the
            // fragment statistic.
            foreach (var entry in this.fragments)
            {
                _db.ShipData.fragments.Add( entry.Key, entry.Value );
                _db.Statistics.ship.Fragments += (ulong) entry.Value;
            }

		    if (this.isTimeWarp)
		    {
				_db.Inventory.Consumables.ReduceItemCount( this.timeWarpItem, 1 );

			    // As with scrap, the spent item is reported only on the first application.
			    if (!_reApply)
			    {
                    aldetor.tracking.TrackingUtility.TrackItemSpent(
                        _context: "Offline_Progression",
                        _item: this.timeWarpItem,
                        _amount: 1d);
			    }
            }
		}

		public override void Draw()
		{
			// No Draw
		}

		#endregion

		#region serialization

		[System.Serializable]
		public class json : TransactionV1Json
		{
			public double cr;

			public bool dh;
			public bool ad;

			public double dm;
			public double kb;
			public double ke;
			public int se;
			public int ks;

			public double it;
			public double tis;

			public int sc;

			public List<jsonData> fr = new List<jsonData>();

			public bool tw;
			public int twit;

			public json(TransactionV1 _transaction) : base(_transaction) { }
		}

		#endregion
	}
}
