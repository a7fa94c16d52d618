/*
 * Hands out one event reward as a transaction. The caller builds it with the event id, name and
 * reward index, records the spent token type and amount with SetUsedTokens, and fills the item,
 * fragment and currency maps through the Add methods. CheckPreConditions gates it on the event's
 * taken-reward value and on the token count in the TransactionDB. Apply then credits each map into
 * the db and calls IncTakenReward for the event. Serialize/Deserialize and ToJson/fromJson
 * round-trip every field, with each map flattened into a count plus pairs, or into a list of
 * pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
	public class TakeEventRewardTransaction : TransactionV1
	{
		private string eventId;
		private string eventName;
		private int rewardIdx;
		public WalletManager.ConsumableItemType	eventToken;
		public int tokenAmount;
		/// <summary>
		/// These are keyed totals: repeated Add calls for one key sum into a single entry, which
		/// keeps keys unique for the Add calls in Deserialize and fromJson.
		/// </summary>
		private Dictionary<WalletManager.ConsumableItemType, int>	items		= new Dictionary<WalletManager.ConsumableItemType, int>();
		private Dictionary<string, int>								fragments	= new Dictionary<string, int>();
		private Dictionary<WalletManager.Currency, double>			currencies	= new Dictionary<WalletManager.Currency, double>();

		public TakeEventRewardTransaction() {}
		public TakeEventRewardTransaction(
			string _eventId,
			string _eventName,
			int _rewardIdx)
		{
			eventId		= _eventId;
			eventName	= _eventName;
			rewardIdx	= _rewardIdx;
		}


		public void SetUsedTokens(WalletManager.ConsumableItemType _tokenType, int _amount)
		{
			this.eventToken	= _tokenType;
			this.tokenAmount	= _amount;
		}
		/// <summary>
		/// Accumulates per type, e.g. AddItem(t, 3) then AddItem(t, 2) leaves one entry t=5;
		/// negative amounts are summed the same way.
		/// </summary>
		public void AddItem(WalletManager.ConsumableItemType _type, int _amount)
		{
			if (this.items.ContainsKey(_type))
				this.items[_type]	+= _amount;
			else
				this.items.Add(_type, _amount);
		}
		public void AddFragments(string _id, int _amount)
		{
			if (this.fragments.ContainsKey(_id))
				this.fragments[_id]	+= _amount;
			else
				this.fragments.Add(_id, _amount);
		}
		public void AddCurrency(WalletManager.Currency _currency, double _amount)
		{
			if (this.currencies.ContainsKey(_currency))
				this.currencies[_currency]	+= _amount;
			else
				this.currencies.Add(_currency, _amount);
		}

		public override int DBIncrement
		{
			get
			{
				return 1;
			}
		}


		/// <summary>
		/// The layout after the base fields is id, name, reward index, token type as int and token
		/// amount, then for each map its count followed by key/value pairs; Deserialize reads
		/// exactly this sequence.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(this.eventId);
			_stream.Write(this.eventName);
			_stream.Write(this.rewardIdx);
			_stream.Write((int)this.eventToken);
			_stream.Write(this.tokenAmount);

			_stream.Write(this.items.Count);
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in this.items)
			{
				_stream.Write((int)kvp.Key);
				_stream.Write(kvp.Value);
			}

			_stream.Write(this.fragments.Count);
			foreach (KeyValuePair<string, int> kvp in this.fragments)
			{
				_stream.Write(kvp.Key);
				_stream.Write(kvp.Value);
			}

			_stream.Write(this.currencies.Count);
			foreach (KeyValuePair<WalletManager.Currency, double> kvp in this.currencies)
			{
				_stream.Write((int)kvp.Key);
				_stream.Write(kvp.Value);
			}
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			this.eventId		= _stream.ReadString();
			this.eventName		= _stream.ReadString();
			this.rewardIdx		= _stream.ReadInt();
			this.eventToken	= (WalletManager.ConsumableItemType)_stream.ReadInt();
			this.tokenAmount	= _stream.ReadInt();

			// Arguments are evaluated left to right, so each Add reads the key before the value,
			// matching the write order. Clearing first means a reused instance holds only the
			// stream's entries.
			int count	= _stream.ReadInt();
			this.items.Clear();
			for (int i=0; i<count; i++)
				this.items.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());

			count = _stream.ReadInt();
			this.fragments.Clear();
			for (int i=0; i<count; i++)
				this.fragments.Add(_stream.ReadString(), _stream.ReadInt());

			count = _stream.ReadInt();
			this.currencies.Clear();
			for (int i=0; i<count; i++)
				this.currencies.Add((WalletManager.Currency)_stream.ReadInt(), _stream.ReadDouble());
		}

		public override string ToJson()
		{
			json jdata	= new json(this);
			jdata.id	= this.eventId;
			jdata.na	= this.eventName;
			jdata.idx	= this.rewardIdx;
			jdata.tt	= (int)eventToken;
			jdata.ta	= tokenAmount;

			// JsonUtility does not serialize Dictionary, so each map becomes a list of pair
			// objects, with enum keys stored as ints.
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in this.items)
				jdata.it.Add(new jsonIntInt((int)kvp.Key, kvp.Value));

			foreach (KeyValuePair<string, int> kvp in this.fragments)
				jdata.fr.Add(new jsonStringInt(kvp.Key, kvp.Value));

			foreach (KeyValuePair<WalletManager.Currency, double> kvp in this.currencies)
				jdata.cu.Add(new jsonIntDouble((int)kvp.Key, kvp.Value));

			return JsonUtility.ToJson(jdata);
		}
		public override void fromJson(string _json)
		{
			json jdata	= JsonUtility.FromJson<json>(_json);
			base.fromJson(jdata);
			this.eventId		= jdata.id;
			this.eventName		= jdata.na;
			this.rewardIdx		= jdata.idx;
			this.eventToken	= (WalletManager.ConsumableItemType)jdata.tt;
			this.tokenAmount	= jdata.ta;

			// Dictionary.Add throws on a repeated key, so JSON with two pairs for one key fails
			// here instead of merging them.
			this.items.Clear();
			foreach (jsonIntInt v in jdata.it)
				this.items.Add((WalletManager.ConsumableItemType)v.k, v.v);

			this.fragments.Clear();
			foreach (jsonStringInt v in jdata.fr)
				this.fragments.Add(v.k, v.v);

			this.currencies.Clear();
			foreach (jsonIntDouble v in jdata.cu)
				this.currencies.Add((WalletManager.Currency)v.k, v.v);
		}

		public override bool CanBeMerged(TransactionV1 _other)
		{
			return false;
		}

		public override void Merge(TransactionV1 _other)
		{
		}

		/// <summary>
		/// The db's taken-reward value for this event must equal rewardIdx, e.g. with 2 stored only
		/// rewardIdx 2 passes. The player must also hold at least tokenAmount of eventToken.
		/// </summary>
		public override bool CheckPreConditions(TransactionDB _db)
		{
			if (_db.Statistics.events.GetTakenReward(this.eventId) != this.rewardIdx)
				return false;

			if (_db.Inventory.Consumables.GetItemCount(this.eventToken) < this.tokenAmount)
				return false;

			return true;
		}

		public override void Apply(TransactionDB _db, bool _reapply)
		{
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in this.items)
				_db.Inventory.Consumables.AddItemToInventory(kvp.Key, kvp.Value);

			foreach (KeyValuePair<string, int> kvp in this.fragments)
				_db.ShipData.fragments.Add(kvp.Key, kvp.Value);

			// Only Credits, Crystals and DarkMatter are credited; any other currency key is
			// skipped without error.
			foreach (KeyValuePair<WalletManager.Currency, double> kvp in this.currencies)
			{
				if (kvp.Key == WalletManager.Currency.Credits)
					_db.Inventory.Currencies.Credits	+= kvp.Value;
				else if (kvp.Key == WalletManager.Currency.Crystals)
					_db.Inventory.Currencies.Crystals	+= kvp.Value;
				else if (kvp.Key == WalletManager.Currency.DarkMatter)
					_db.Inventory.Currencies.DarkMatter	+= kvp.Value;
			}

			// This runs after all grants, so the taken-reward value that CheckPreConditions
			// compares against moves only once the reward has been credited.
			_db.Statistics.events.IncTakenReward(this.eventId);
		}

		public override void Draw()
		{
		}




		/// <summary>
		/// Field names are the JSON keys, so renaming one stops existing JSON from filling it.
		/// </summary>
		public class json : TransactionV1Json
		{
			public string id;
			public string na;
			public int idx;
			public int tt;
			public int ta;
			public List<jsonIntInt>			it	= new List<jsonIntInt>();
			public List<jsonStringInt>		fr	= new List<jsonStringInt>();
			public List<jsonIntDouble>		cu	= new List<jsonIntDouble>();

			public json(TransactionV1 _transaction) : base(_transaction) {}
		}
	}
}
