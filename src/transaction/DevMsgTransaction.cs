/*
 * Grants the rewards attached to a developer message: crystals, dark matter and consumable items,
 * summed by the Add methods before the transaction is applied. CheckPreConditions refuses it once
 * devMessages reports the message id as acknowledged. Apply adds that id to devMessages after
 * crediting the rewards. When withEvent is set, Apply also notifies WalletManager of the crystal,
 * dark matter and inventory changes.
 */
using System;
using System.Collections.Generic;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class DevMsgTransaction : TransactionV1
	{
		double									crystals;
		double									darkMatter;
		Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();
		string									messageId;
		bool withEvent;

		// <<<< PRIVATE METHODS >>>>
		public DevMsgTransaction()
		{
		}
		public DevMsgTransaction(string _msgId, bool _withEvent = false)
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
		
		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			
			// Crystals && DM
			_stream.Write(crystals);
			// The layout is crystals, dark matter, a count-prefixed item block, then the message
			// id; Deserialize reads the same order.
			_stream.Write(darkMatter);
			
			// Items
			_stream.Write(items.Count);
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> pair in items)
			{
				_stream.Write((int)pair.Key);
				_stream.Write(pair.Value);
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
			public string id;
			
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			var j = new DevMsgTransaction.json(this);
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
