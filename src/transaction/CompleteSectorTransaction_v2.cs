/*
 * Records the rewards of a finished sector and applies them to a TransactionDB: credits, collected
 * dark matter, ship parts, consumable items, tech slot assignments, per-event token drops, and
 * whether a boss was fought. Callers fill the instance through the setters and Add methods; the
 * Add methods sum amounts for a repeated key. Serialize/Deserialize and ToJson/fromJson carry the
 * same fields in two formats, and each reader must follow its writer's field order. Apply credits
 * the rewards, then advances the sector counter, and makes analytics calls only when the
 * transaction is not being re-applied.
 */
using System;
using System.Collections.Generic;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class CompleteSectorTransaction_v2 : TransactionV1
	{
		private double						credits = 0;
		private double						darkMatter = 0;
		private Dictionary<string, int>		shipParts = new Dictionary<string, int>();
		private Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();
		private bool						hasBoss = false;
		/// <summary>
		/// Keyed by tech slot; each slot holds a single id, the last one assigned.
		/// </summary>
		private Dictionary<int, string>		assignedTech = new Dictionary<int, string>();
		/// <summary>
		/// Token amounts keyed by event id; Apply records each amount against the sector being
		/// completed.
		/// </summary>
		private Dictionary<string, int>		tokenDrops = new Dictionary<string, int>();
		

		// <<<< PRIVATE METHODS >>>>
		public CompleteSectorTransaction_v2()
		{
		}
		
		
		// <<<< PUBLIC METHODS >>>>
		public void SetBoss(bool _hasBoss)
		{
			hasBoss = _hasBoss;
		}
		public void SetCredits(double _credits)
		{
			credits = _credits;
		}
		public void AddTokenDrop(string _eventId, int _amount)
		{
			// A repeated event id sums its amounts: AddTokenDrop("e", 2) followed by
			// AddTokenDrop("e", 3) leaves 5.
			if(tokenDrops.ContainsKey(_eventId))
				tokenDrops[_eventId] += _amount;
			else
				tokenDrops.Add(_eventId, _amount);
		}
		public void SetCollectedDarkMatter(double _darkMatter)
		{
			darkMatter = _darkMatter;
		}
		public void AddShipPart(string _id, int _amount)
		{
			// Follows the same summing rule as token drops, keyed by part id.
			if(shipParts.ContainsKey(_id))
			    shipParts[_id] += _amount;
			else
			    shipParts.Add(_id, _amount);
		}

		public void AssignTech(int _slot, string _id)
		{
			// A repeated slot is overwritten rather than summed: AssignTech(0, "a") followed by
			// AssignTech(0, "b") keeps only "b".
			if(assignedTech.ContainsKey(_slot))
				assignedTech[_slot] = _id;
			else
				assignedTech.Add(_slot, _id);
		}

		public void AddItem(WalletManager.ConsumableItemType _type, int _amount)
		{
			if(items.ContainsKey(_type))
				items[_type] += _amount;
			else
				items.Add(_type, _amount);
		}

		
		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			// Field order here is the stream layout: credits, dark matter, four count-prefixed
			// blocks, then the boss flag. Deserialize reads in exactly this order, so any change
			// has to be made in both methods.
			_stream.Write(credits);
			_stream.Write(darkMatter);

			// Ship parts
			_stream.Write(shipParts.Count);
			// Each entry is written as key then value, and the count written just before tells the
			// reader how many pairs follow. The reader rebuilds a dictionary, so the iteration
			// order is irrelevant.
			foreach(KeyValuePair<string, int> pair in shipParts)
			{
				_stream.Write(pair.Key);
				_stream.Write(pair.Value);
			}

			// Items
			_stream.Write(items.Count);
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> pair in items)
			{
				_stream.Write((int)pair.Key);
				_stream.Write(pair.Value);
			}

			// Assigned Techs
			_stream.Write(assignedTech.Count);
			foreach(KeyValuePair<int, string> pair in assignedTech)
			{
				_stream.Write(pair.Key);
				_stream.Write(pair.Value);
			}

			// Tokens Drop
			_stream.Write(tokenDrops.Count);
			foreach(KeyValuePair<string, int> pair in tokenDrops)
			{
				_stream.Write(pair.Key);
				_stream.Write(pair.Value);
			}
			
			_stream.Write(hasBoss);
		}
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			credits = _stream.ReadDouble();
			darkMatter = _stream.ReadDouble();

			// Ship parts
			int shipPartsCount = _stream.ReadInt();
			// Clearing first makes Deserialize replace, not extend, what the instance held.
			// Dictionary.Add throws ArgumentException if the stream repeats a key.
			shipParts.Clear();
			for(int i = 0; i < shipPartsCount; i++)
			{
				string key = _stream.ReadString();
				int value = _stream.ReadInt();
				shipParts.Add(key, value);
			}

			// Items
			int itemsCount = _stream.ReadInt();
			items.Clear();
			for(int i = 0; i < itemsCount; i++)
			{
				// C# evaluates arguments left to right, so the key int is read before the value
				// int, which matches Serialize.
				items.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
			}

			// Assigned Techs
			int techsCount = _stream.ReadInt();
			assignedTech.Clear();
			for(int i = 0; i < techsCount; i++)
			{
				assignedTech.Add(_stream.ReadInt(), _stream.ReadString());
			}

			// Tokens Drop
			int tokensDropCount = _stream.ReadInt();
			tokenDrops.Clear();
			for(int i = 0; i < tokensDropCount; i++)
			{
				tokenDrops.Add(_stream.ReadString(), _stream.ReadInt());
			}
			
			hasBoss = _stream.ReadBool();
		}

		[System.Serializable]
		public class ShipPartEntry
		{
			public string p;
			public int c;
		}

		public class json : TransactionV1Json
		{
			public double			cr;
			public double			dm;
			public List<ShipPartEntry>	sp = new List<ShipPartEntry>();
			public List<jsonIntInt>	it = new List<jsonIntInt>();
			public bool				bo;
			public List<jsonIntString>			te = new List<jsonIntString>();
			public List<jsonStringInt>			td = new List<jsonStringInt>();
			
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			// Each dictionary becomes a list of small entry objects because JsonUtility serializes
			// lists but not dictionaries.
			var j = new CompleteSectorTransaction_v2.json(this);
			j.cr = credits;
			j.dm = darkMatter;

			// converting ship parts list
			foreach(KeyValuePair<string, int> s in shipParts)
			{
				ShipPartEntry shipPart = new ShipPartEntry();
				shipPart.p = s.Key;
				shipPart.c = s.Value;
				j.sp.Add(shipPart);
			}

			// converting items list
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> i in items)
			{
				j.it.Add(new jsonIntInt((int)i.Key, i.Value));
			}

			// converting assigned techs list
			foreach(KeyValuePair<int, string> a in assignedTech)
			{
				j.te.Add(new jsonIntString(a.Key, a.Value));
			}

			// converting tokens drop list
			foreach(KeyValuePair<string, int> t in tokenDrops)
			{
				j.td.Add(new jsonStringInt(t.Key, t.Value));
			}
			j.bo = hasBoss;

			return(JsonUtility.ToJson(j));
		}
		public override void fromJson(string _json)
		{
			var d = JsonUtility.FromJson<json>(_json);
			// The overload that takes the parsed object fills the fields carried by the base json.
			// The fields of this class are copied after it.
			fromJson(d);
			credits = d.cr;
			darkMatter = d.dm;
			
			items.Clear();
			for(int i=0; i<d.it.Count; i++)
			{
				items.Add((WalletManager.ConsumableItemType)d.it[i].k, d.it[i].v);
			}
			
			shipParts.Clear();
			for(int i=0; i<d.sp.Count; i++)
			{
				shipParts.Add(d.sp[i].p, d.sp[i].c);
			}

			assignedTech.Clear();
			foreach (jsonIntString st in d.te)
			{
				assignedTech.Add(st.k, st.v);
			}

			tokenDrops.Clear();
			foreach (jsonStringInt s in d.td)
			{
				tokenDrops.Add(s.k, s.v);
			}
			
			hasBoss = d.bo;
		}

		public override bool CanBeMerged(TransactionV1 _other)
		{
			return(false);
		}
		public override void Merge(TransactionV1 _other)
		{
		}
		
		// TransactionV1 Logic:
		public override bool CheckPreConditions(TransactionDB _db)
		{
            return (true);
		}
		
		public override void Apply(TransactionDB _db, bool _reApply)
		{
			// apply credits
			_db.Inventory.Currencies.Credits += credits;
            _db.Statistics.currencies.Credits.AddSectorValue(credits);//Track sector val
            _db.Statistics.currencies.Credits.MergeSectorToDimension();//Merge sector to dimension

			// apply dark matter
			_db.Inventory.Currencies.CollectedDarkMatter += darkMatter;

			// apply ship parts
			foreach(KeyValuePair<string, int> pair in shipParts)
			{
				// Each part also raises the lifetime fragment statistic by its amount; for
				// example, parts {a:2, b:3} add 5.
				_db.ShipData.fragments.Add(pair.Key, pair.Value);
				_db.Statistics.ship.Fragments += (ulong)pair.Value;
			}
			
			// apply items
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> pair in items)
			{
				_db.Inventory.Consumables.AddItemToInventory(pair.Key, pair.Value);
				// Scrap is also counted in the ship statistics; other item types only reach the
				// inventory.
				if (pair.Key == WalletManager.ConsumableItemType.Scrap) {
					_db.Statistics.ship.Scrap += (ulong)pair.Value;
				}
				
				// Analytics calls run only when _reApply is false, so replaying a stored
				// transaction does not report the same rewards again.
				if(!_reApply)
				{
					tracking.TrackingUtility.TrackItemGiven("Sector_Completed", pair.Key, pair.Value);
				}
			}
			
			// apply assigned techs
			foreach(KeyValuePair<int, string> pair in assignedTech)
			{
                _db.ShipData.techs.AssignTech(pair.Key, pair.Value);
			}

			// apply boss drop (ud token)
			foreach(KeyValuePair<string, int> pair in tokenDrops)
			{
				// CurrentSector is read here, before IncSector further down, so boss drops and the
				// tracking event are tied to the sector just finished.
				_db.Statistics.events.SetEventBossDrop(pair.Key, _db.Statistics.progress.CurrentSector, pair.Value);
			}

			// track sector completed
			if(!_reApply)
			{
				Dictionary<string, object> eventParams = new Dictionary<string, object>();
				eventParams.Add("sector",		_db.Statistics.progress.CurrentSector);
				eventParams.Add("dimension",  _db.Statistics.progress.Dimension);
				FacebookManager.Instance.TrackEvent("SectorCompleted_v3", eventParams, 1f);
			}
			
			// The sector advance has to stay after the drop and tracking code above, because that
			// code reads the old CurrentSector.
			_db.Statistics.progress.IncSector();
			
			// reset kills in sector
			_db.Statistics.progress.KilledEnemiesInSector = 0;
			
			// update boss kills
			if(hasBoss)
			{
				_db.Statistics.kills.boss += 1;
			}

			if(!_reApply)
			{
				FacebookManager.Instance.UpdateUserProperties();
			}
		}

		public override void Draw()
		{
		}
	}
}
