/*
 * Spends consumables to raise a techtree node by one level. The caller names the node in the
 * constructor and adds each cost with AddCost. CheckPreConditions requires every cost to be
 * covered by the TransactionDB inventory, and Apply deducts each cost and then calls AddLevel with
 * 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
	public class TechtreeUpgradeTransaction : TransactionV1
	{
		private string	techtreeId;
		private Dictionary<WalletManager.ConsumableItemType, int> cost	= new Dictionary<WalletManager.ConsumableItemType, int>();

		public TechtreeUpgradeTransaction() {}
		public TechtreeUpgradeTransaction(string _id)
		{
			this.techtreeId	= _id;
		}

		/// <summary>
		/// Repeated types sum, e.g. AddCost(t, 10) then AddCost(t, 5) stores t=15, so the check and
		/// the deduction see one total per type.
		/// </summary>
		public void AddCost(WalletManager.ConsumableItemType _type, int _amount)
		{
			if (this.cost.ContainsKey(_type))
				this.cost[_type]	+= _amount;
			else
				this.cost.Add(_type, _amount);
		}

		public override int DBIncrement
		{
			get
			{
				return 1;
			}
		}


		/// <summary>
		/// Writes the node id, the number of cost entries, then each type as int with its amount;
		/// Deserialize reads the same sequence.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(this.techtreeId);
			_stream.Write(this.cost.Count);
			foreach (KeyValuePair<WalletManager.ConsumableItemType,int> kvp in this.cost)
			{
				_stream.Write((int)kvp.Key);
				_stream.Write(kvp.Value);
			}
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			this.techtreeId	= _stream.ReadString();
			int count	= _stream.ReadInt();
			this.cost.Clear();
			for (int i=0; i<count; i++)
				this.cost.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
		}

		public override string ToJson()
		{
			json jdata	= new json(this);
			jdata.id	= this.techtreeId;
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in this.cost)
				jdata.co.Add(new jsonIntInt((int)kvp.Key, kvp.Value));

			return JsonUtility.ToJson(jdata);
		}
		public override void fromJson(string _json)
		{
			json jdata	= JsonUtility.FromJson<json>(_json);
			base.fromJson(jdata);
			this.techtreeId	= jdata.id;
			this.cost.Clear();
			foreach (jsonIntInt i in jdata.co)
				this.cost.Add((WalletManager.ConsumableItemType)i.k, i.v);
		}

		public override bool CanBeMerged(TransactionV1 _other)
		{
			return false;
		}

		public override void Merge(TransactionV1 _other)
		{
		}

		/// <summary>
		/// Each cost is checked on its own: with cost {A:3, B:2} and inventory A=5, B=1, the check
		/// fails at B. An empty cost always passes.
		/// </summary>
		public override bool CheckPreConditions(TransactionDB _db)
		{
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in this.cost)
				if (_db.Inventory.Consumables.GetItemCount(kvp.Key) < kvp.Value)
					return false;
			return true;
		}

		/// <summary>
		/// There is no tracking and no branch on _reapply, so replays redo the deduction and the
		/// level-up exactly.
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reapply)
		{
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in this.cost)
				_db.Inventory.Consumables.ReduceItemCount(kvp.Key, kvp.Value);
			_db.ShipData.techtree.AddLevel(this.techtreeId, 1);
		}




		public class json : TransactionV1Json
		{
			public string id;
			public List<jsonIntInt> co	= new List<jsonIntInt>();
			
			public json(TransactionV1 _transaction) : base(_transaction) {}
		}
	}
}
