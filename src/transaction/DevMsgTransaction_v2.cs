/*
 * Grants the rewards attached to a developer message: crystals, dark matter, consumable items and
 * permanent premium boosts, gathered through the Add methods before the transaction is applied.
 * CheckPreConditions refuses it once devMessages reports the message id as acknowledged. Apply
 * credits everything, sets each boost on the ship, and then adds the id to devMessages. With
 * withEvent set, WalletManager is told about the crystal, dark matter and inventory changes. The
 * stream and JSON forms both carry a boost list alongside the amounts, items and message id.
 */
using System;
using System.Collections.Generic;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class DevMsgTransaction_v2 : TransactionV1
	{
		double									crystals;
		double									darkMatter;
		Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();
		/// <summary>
		/// Permanent boosts to grant; AddPremiumBoost keeps each type at most once.
		/// </summary>
		List<PermanentPremiumBoostType>			premiumBoosts = new List<PermanentPremiumBoostType>();
		string									messageId;
		bool withEvent;

		// <<<< PRIVATE METHODS >>>>
		public DevMsgTransaction_v2()
		{
		}
		public DevMsgTransaction_v2(string _msgId, bool _withEvent = false)
		{
			messageId = _msgId;
			withEvent = _withEvent;
		}
		
		// <<<< PUBLIC METHODS >>>>
		public void AddCrystals(double _crystals)
		{
			// Calls accumulate: AddCrystals(10) followed by AddCrystals(5) gives 15.
			crystals += _crystals;
		}
		public void AddItem(WalletManager.ConsumableItemType _type, int _amount)
		{
			// A repeated item type adds to its existing count instead of replacing it.
			if(items.ContainsKey(_type))
				items[_type] += _amount;
			else
				items.Add(_type, _amount);
		}
		public void AddDarkMatter(double _darkMatter)
		{
			darkMatter += _darkMatter;
		}
		public void AddPremiumBoost(PermanentPremiumBoostType _type)
		{
			// A boost that is already listed is ignored, so adding the same type twice still
			// grants it once.
			if(!premiumBoosts.Contains(_type))
			{
				premiumBoosts.Add(_type);
			}
		}

		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			
			// Crystals && DM
			_stream.Write(crystals);
			_stream.Write(darkMatter);
			
			// Items
			_stream.Write(items.Count);
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> pair in items)
			{
				_stream.Write((int)pair.Key);
				_stream.Write(pair.Value);
			}

			// The boost block is written between the items and the message id. Deserialize reads
			// it at the same point, so the two orders must stay identical.
			_stream.Write(premiumBoosts.Count);
			foreach(PermanentPremiumBoostType i in premiumBoosts)
			{
				_stream.Write((int)i);
			}

			// Message id
			_stream.Write(messageId);
		}
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			
			// Crystals & DM
			crystals = _stream.ReadDouble();
			darkMatter = _stream.ReadDouble();
			
			// Items
			int itemsCount = _stream.ReadInt();
			items.Clear();
			for(int i = 0; i < itemsCount; i++)
			{
				// The key is read before the value because arguments are evaluated left to right,
				// which matches Serialize. A repeated type in the stream makes Add throw.
				items.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
			}

			int premiumBoostCount = _stream.ReadInt();
			// Deserialize does not repeat the duplicate check, so it keeps whatever list the
			// stream holds.
			premiumBoosts.Clear();
			for(int i = 0; i < premiumBoostCount; i++)
			{
				premiumBoosts.Add((PermanentPremiumBoostType)_stream.ReadInt());
			}

			// Message id
			messageId = _stream.ReadString();
		}

		[System.Serializable]
		public class jsonData
		{
			/// <summary>
			/// it holds the item type as an int, and co holds its count.
			/// </summary>
			public int	it;
			public int	co;
			
			public jsonData()
			{
			
			}
		}

		[System.Serializable]
		public class json : TransactionV1Json
		{
			public double cr;
			public double dm;
			public List<jsonData> it = new List<jsonData>();
			/// <summary>
			/// Boost types as ints, in list order; fromJson casts them back in the same order.
			/// </summary>
			public List<int> pb = new List<int>();
			public string id;
			
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			var j = new DevMsgTransaction_v2.json(this);
			j.cr = crystals;
			j.dm = darkMatter;

			// converting items list
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> i in items)
			{
				jsonData jData = new jsonData();
				jData.it = (int)i.Key;
				jData.co = i.Value;
				j.it.Add(jData);
			}

			foreach(PermanentPremiumBoostType pb in premiumBoosts)
			{
				j.pb.Add((int)pb);
			}

			j.id = messageId;
			
			return(JsonUtility.ToJson(j));
		}
		public override void fromJson(string _json)
		{
			var d = JsonUtility.FromJson<json>(_json);
			fromJson(d);
			crystals = d.cr;
			darkMatter = d.dm;
			
			// populating items list
			items.Clear();
			for(int i=0; i<d.it.Count; i++)
			{
				items.Add((WalletManager.ConsumableItemType)d.it[i].it, d.it[i].co);
			}

			premiumBoosts.Clear();
			for(int i = 0; i < d.pb.Count; i++)
			{
				premiumBoosts.Add((PermanentPremiumBoostType)d.pb[i]);
			}

			messageId = d.id;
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
			// This query and the AddMsgId call in Apply both use devMessages with the same
			// messageId.
			return(!_db.Messages.devMessages.hasAckedMsgId(messageId));
		}
		
		public override void Apply(TransactionDB _db, bool _reApply)
		{
			// apply crystals && dm
			_db.Inventory.Currencies.Crystals += crystals;
			_db.Inventory.Currencies.DarkMatter += darkMatter;
			
			// apply items
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> pair in items)
			{
				_db.Inventory.Consumables.AddItemToInventory(pair.Key, pair.Value);
			}

			foreach(PermanentPremiumBoostType pb in premiumBoosts)
			{
				// Each listed boost is set on the ship's boost data. Boosts are not covered by the
				// withEvent notifications below.
				_db.ShipData.boosts.SetPremiumBoost(pb);
			}

			// apply message
			_db.Messages.devMessages.AddMsgId(messageId);

			// Notify delta changed
			if(withEvent)
			{
				// The notifications pass this message's totals, even when a total is zero.
				WalletManager.Instance.NotifyCrystalsIncreased(crystals);
				WalletManager.Instance.NotifyDarkMatterIncreased(darkMatter);
				WalletManager.Instance.NotifyInventoryChanged();
			}
		}

		public override void Draw()
		{
		}
	}
}
