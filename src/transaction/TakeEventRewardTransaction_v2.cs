/*
 * Takes an event reward by spending event tokens, as one transaction. Callers construct it with
 * the event id, name and reward index, set the tokens spent with SetUsedTokens, and accumulate
 * item, fragment and currency grants through the Add methods. CheckPreConditions requires the
 * event's taken-reward value to equal rewardIdx and enough tokens in the TransactionDB. Apply
 * deducts the tokens, credits each grant, sends tracking on first application, and finally calls
 * IncTakenReward. Both the binary and the JSON form carry every field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
	public class TakeEventRewardTransaction_v2 : TransactionV1
	{
		private string eventId;
		private string eventName;
		private int rewardIdx;
		public WalletManager.ConsumableItemType	eventToken;
		public int tokenAmount;
		/// <summary>
		/// Each map holds one summed amount per key, so Serialize writes at most one pair per key
		/// and the keyed Add calls in Deserialize and fromJson do not collide.
		/// </summary>
		private Dictionary<WalletManager.ConsumableItemType, int>	items		= new Dictionary<WalletManager.ConsumableItemType, int>();
		private Dictionary<string, int>								fragments	= new Dictionary<string, int>();
		private Dictionary<WalletManager.Currency, double>			currencies	= new Dictionary<WalletManager.Currency, double>();

		public TakeEventRewardTransaction_v2() {}
		public TakeEventRewardTransaction_v2(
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
		/// <summary>
		/// Sums into an existing entry, e.g. AddCurrency(Crystals, 50) then AddCurrency(Crystals,
		/// 25) stores 75 as a single grant.
		/// </summary>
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
		/// The field order here is the wire format: base fields, id, name, index, token type and
		/// amount, then counted pairs for items, fragments and currencies. Any change must be
		/// mirrored in Deserialize.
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

			// Key and value are read in argument order, left to right, matching Serialize.
			// Clearing first drops any entries left from earlier use of this instance.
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

		/// <summary>
		/// The dictionaries are rewritten as lists of jsonIntInt, jsonStringInt and jsonIntDouble
		/// because JsonUtility does not serialize Dictionary.
		/// </summary>
		public override string ToJson()
		{
			json jdata	= new json(this);
			jdata.id	= this.eventId;
			jdata.na	= this.eventName;
			jdata.idx	= this.rewardIdx;
			jdata.tt	= (int)eventToken;
			jdata.ta	= tokenAmount;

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

			this.items.Clear();
			foreach (jsonIntInt v in jdata.it)
				this.items.Add((WalletManager.ConsumableItemType)v.k, v.v);

			this.fragments.Clear();
			foreach (jsonStringInt v in jdata.fr)
				this.fragments.Add(v.k, v.v);

			// A repeated key in the JSON list makes Dictionary.Add throw instead of summing.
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
		/// Example: if the db reports 1 for this event and the player holds 3 tokens, rewardIdx 1
		/// with tokenAmount 3 passes, while rewardIdx 0 or tokenAmount 4 fails.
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
			// Tokens are removed first, on every call including replays. The tracking calls below
			// run only when _reapply is false, so replayed history is not reported twice.
			_db.Inventory.Consumables.ReduceItemCount(this.eventToken, this.tokenAmount);
			if (!_reapply)
				tracking.TrackingUtility.TrackItemSpent("event_"+this.eventName, this.eventToken, this.tokenAmount);

			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in this.items)
			{
				_db.Inventory.Consumables.AddItemToInventory(kvp.Key, kvp.Value);
				if (!_reapply)
					tracking.TrackingUtility.TrackItemGiven("event_"+this.eventName, kvp.Key, kvp.Value);
			}

			// Fragments are added without tracking on any path.
			foreach (KeyValuePair<string, int> kvp in this.fragments)
				_db.ShipData.fragments.Add(kvp.Key, kvp.Value);

			// Credits, Crystals and DarkMatter are the only currencies credited, and only crystals
			// are tracked; other keys fall through untouched.
			foreach (KeyValuePair<WalletManager.Currency, double> kvp in this.currencies)
			{
				if (kvp.Key == WalletManager.Currency.Credits)
					_db.Inventory.Currencies.Credits	+= kvp.Value;
				else if (kvp.Key == WalletManager.Currency.Crystals)
				{
					_db.Inventory.Currencies.Crystals	+= kvp.Value;
					if (!_reapply)
						tracking.TrackingUtility.TrackCrystalsGiven("event_"+this.eventName, kvp.Value);
				}
				else if (kvp.Key == WalletManager.Currency.DarkMatter)
					_db.Inventory.Currencies.DarkMatter	+= kvp.Value;
			}

			// This is the last step, so the value CheckPreConditions compares with rewardIdx moves
			// on only after every grant has been applied.
			_db.Statistics.events.IncTakenReward(this.eventId);
		}

		public override void Draw()
		{
		}




		/// <summary>
		/// Field names double as JSON keys; renaming one leaves previously stored JSON unread for
		/// that field.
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
