/*
 * Records a destroyed elite boss as a replayable transaction that grants EP, charges EP for item
 * rewards, and can consume one EP doubler item. Setup methods fill the fields, which are stored in
 * binary through Serialize and Deserialize or as JSON through ToJson and fromJson.
 * CheckPreConditions requires a held doubler when one is named, and enough EP to cover the summed
 * cost once this fight's EP is added. Apply then updates event progress, including the last fight
 * time, and adjusts consumables, energy, reward progress and the friend counter. Tracking calls
 * happen only when the transaction is not being reapplied.
 */
using System;
using System.Collections.Generic;
using aldetor.transaction.db;
using aldetor.config;
using aldetor.util;
using aldetor.tracking;
using UnityEngine;
using aldetor.transaction;

namespace aldetor.transaction
{
public class EventBossDestroyedTransaction_v5 : TransactionV1
{
	string eventId;
	int experiencePoints;
	int epCost;
	WalletManager.ConsumableItemType epItemType;
	/// <summary>
	/// Item type consumed once per fight. WalletManager.ConsumableItemType.None means no doubler is
	/// used.
	/// </summary>
	WalletManager.ConsumableItemType epDoublerType;
	InventoryEnergy.EnergyTypes energyType;
	float energyAmount;
	DateTime energyTimestamp;
	Dictionary<WalletManager.ConsumableItemType, int> itemRewards = new Dictionary<WalletManager.ConsumableItemType, int>();
	string bossRewardId = "<empty>";
	int bossRewardInc;
	string friendId = "<empty>";
	public DateTime friendTime;

    #region Setup
    public EventBossDestroyedTransaction_v5()
	{
	}

	public EventBossDestroyedTransaction_v5(string _id)
	{
		eventId = _id;
	}

	/// <summary>
	/// Sets EP given by destroying boss ship
	/// </summary>
	/// <param name="_ep">EP amount.</param>
	public void SetEP(int _ep, WalletManager.ConsumableItemType _epItemType, WalletManager.ConsumableItemType _epDoublerType)
	{
		// experiencePoints is granted exactly as given; nothing in this class multiplies it by the
		// doubler.
		experiencePoints = _ep;
		epItemType = _epItemType;
		epDoublerType = _epDoublerType;
	}

	/// <summary>
	/// Sets energy usage (boss fight)
	/// </summary>
	/// <param name="_type">Energy type.</param>
	/// <param name="_amount">Amaount to remove.</param>
	/// <param name="_timestamp">Timestamp.</param>
	public void SetEnergyUsage(InventoryEnergy.EnergyTypes _type, float _amount, DateTime _timestamp)
	{
		energyType = _type;
		energyAmount = _amount;
		energyTimestamp = _timestamp;
	}

	/// <summary>
	/// Adds item reward to give player
	/// </summary>
	/// <param name="_type">Item type.</param>
	/// <param name="_amount">Amount.</param>
	public void AddItemReward(WalletManager.ConsumableItemType _type, int _amount, int _epcost)
	{
		if (itemRewards.ContainsKey(_type))
		{
			itemRewards[_type] += _amount;
		} else {
			itemRewards.Add (_type, _amount);
		}
		// epCost accumulates across calls and is never reset, so costs of 10 and 15 add up to 25.
		epCost += _epcost;
	}

	/// <summary>
	/// Sets the boss reward increment.
	/// </summary>
	/// <param name="_id">Reward event Id.</param>
	/// <param name="_val">Value.</param>
	public void SetBossRewardInc(string _id, int _val)
	{
		// A null id leaves the earlier or default bossRewardId in place, while the increment is
		// replaced every time.
		if (_id != null)
		{
			bossRewardId = _id;
		}
		bossRewardInc = _val;
	}

	/// <summary>
	/// Sets the friend identifier.
	/// </summary>
	/// <param name="_id">Identifier.</param>
	public void SetFriendId(string _id, DateTime _timestamp)
	{
		friendId = _id;
		friendTime = _timestamp;
	}
    #endregion

    #region Transaction API
    public override int DBIncrement
	{
		get
		{
			return 1;
		}
	}

	/// <summary>
	/// In the serialized order, epDoublerType follows epItemType, and Deserialize reads in exactly
	/// this order. Moving any write breaks reading of data already stored.
	/// </summary>
	public override void Serialize (DataStream _stream)
	{
		base.Serialize (_stream);

		_stream.Write (eventId);
		_stream.Write (experiencePoints);
		_stream.Write (epCost);
		_stream.Write ((int)epItemType);
		_stream.Write ((int)epDoublerType);
		_stream.Write ((int)energyType);
		_stream.Write (energyAmount);
		_stream.Write (energyTimestamp);
	    _stream.Write(itemRewards.Count);
	    foreach (var item in itemRewards)
	    {
	        _stream.Write((int)item.Key);
            _stream.Write(item.Value);
	    }
	    _stream.Write (bossRewardId);
	    _stream.Write(bossRewardInc);
        _stream.Write(friendId);
		_stream.Write (friendTime);
	}

	public override void Deserialize(DataStream _stream)
	{
		base.Deserialize (_stream);

		eventId = _stream.ReadString ();
		experiencePoints = _stream.ReadInt ();
		epCost = _stream.ReadInt ();
		epItemType = (WalletManager.ConsumableItemType)_stream.ReadInt ();
		epDoublerType = (WalletManager.ConsumableItemType)_stream.ReadInt ();
		energyType = (InventoryEnergy.EnergyTypes)_stream.ReadInt ();
		energyAmount = _stream.ReadFloat ();
		energyTimestamp = _stream.ReadDateTime ();

	    // Reward pairs are read back as count-prefixed type and amount ints into a cleared
	    // dictionary.
	    var count = _stream.ReadInt();
		itemRewards.Clear();
	    for (int i = 0; i < count; i++)
	    {
            itemRewards.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
	    }

	    bossRewardId  = _stream.ReadString();
		bossRewardInc  = _stream.ReadInt();
        friendId = _stream.ReadString();
		friendTime = _stream.ReadDateTime ();
	}

	/// <summary>
	/// JSON fields are matched by name, so epdt sitting among the energy fields does not affect
	/// reading. fromJson restores every field that ToJson writes.
	/// </summary>
	public class json : TransactionV1Json
	{
		public string id;
		public WalletManager.ConsumableItemType epit;
		public int ep;
		public int epc;
		public InventoryEnergy.EnergyTypes et;
		public WalletManager.ConsumableItemType epdt;
		public float ea;
		public int etime;
		public List<jsonIntInt> ir = new List<jsonIntInt>();
		public int bri;
		public string brid;
		public string fid;
		public int ftime;

		public json (TransactionV1 _transaction)
			: base(_transaction)
		{
		}
	}

	public override string ToJson ()
	{
		var json = new json (this);
		json.id = eventId;
		json.ep = experiencePoints;
		json.epc = epCost;
		json.epit = epItemType;
		json.epdt = epDoublerType;
		json.et = energyType;
		json.ea = energyAmount;
		json.etime = DateTimeUtil.ToUnixtime (energyTimestamp);
        foreach (var need in itemRewards)
        {
            json.ir.Add(new jsonIntInt((int)need.Key, need.Value));
        }
		json.brid = bossRewardId;
	    json.bri = bossRewardInc;
		json.fid = friendId;
		json.ftime = DateTimeUtil.ToUnixtime (friendTime);

		return JsonUtility.ToJson (json);
	}

	public override void fromJson (string _json)
	{
		json data = JsonUtility.FromJson<json> (_json);
		// The overload that takes the parsed JSON object restores the base fields first.
		fromJson (data);

		eventId = data.id;
		experiencePoints = data.ep;
		epCost = data.epc;
		epItemType = data.epit;
		epDoublerType = data.epdt;
		energyType = data.et;
		energyAmount = data.ea;
		energyTimestamp = DateTimeUtil.FromUnixtime (data.etime);
	    itemRewards.Clear();
		foreach (var item in data.ir)
	    {
            itemRewards.Add((WalletManager.ConsumableItemType)item.k, item.v);
	    }
		bossRewardId = data.brid;
	    bossRewardInc = data.bri;
		friendId = data.fid;
		friendTime = DateTimeUtil.FromUnixtime (data.ftime);
	}

	public override bool CanBeMerged (TransactionV1 _other)
	{
		return false;
	}

	public override void Merge (TransactionV1 _other)
	{
		// no merging
	}

	public override bool CheckPreConditions (TransactionDB _db)
	{
		// Fails when a doubler is named but the count held is zero or less, and this check runs
		// before the EP check. With None, the doubler is ignored.
		if (epDoublerType != WalletManager.ConsumableItemType.None && _db.Inventory.Consumables.GetItemCount(epDoublerType) <= 0)
		{
			return false;
		}
		// Current EP plus the EP earned must reach epCost. For example, 40 held and 10 earned
		// passes with a cost of 50 but fails with a cost of 51.
		var epCount = _db.Inventory.Consumables.GetItemCount (epItemType);
		return epCount + experiencePoints >= epCost;
	}

	public override void Apply (TransactionDB _db, bool _reapply)
	{
		// update progress
		_db.Statistics.eventProgress.IncEventProgress(eventId);
		_db.Statistics.eventProgress.SetBossDamage(eventId, 0);
		// The last fight time comes from the energy timestamp, so it stays at the default DateTime
		// when SetEnergyUsage was never called.
		_db.Statistics.eventProgress.SetLastFight(eventId, energyTimestamp);

		// add rewards to inventory
		_db.Inventory.Consumables.AddItemToInventory(epItemType, experiencePoints);
		if (!_reapply)
		{
			TrackingUtility.TrackItemGiven ("Elite_Boss", epItemType, experiencePoints);
		}

		// EP is added before the cost is removed, which is the same order CheckPreConditions
		// assumes.
		if (epCost > 0)
		{
			_db.Inventory.Consumables.ReduceItemCount (epItemType, epCost);
			if (!_reapply)
			{
				TrackingUtility.TrackItemGiven ("Elite_Boss_Reward", epItemType, epCost);
			}
		}

		// Exactly one doubler is consumed per fight, after the EP steps, and no tracking call is
		// made for it.
		if (epDoublerType != WalletManager.ConsumableItemType.None)
		{
			_db.Inventory.Consumables.ReduceItemCount (epDoublerType, 1);
		}

	    if (energyAmount > 0)
		{
			_db.Inventory.energy.ReduceEnergy (energyType, energyAmount, energyTimestamp);
		}

        foreach (var need in itemRewards)
        {
	        _db.Inventory.Consumables.AddItemToInventory(need.Key, need.Value);
			if (!_reapply)
			{
				TrackingUtility.TrackItemGiven ("Elite_Boss", need.Key, need.Value);
			}
        }

	    // Runs only for positive increments and is keyed by bossRewardId, which remains the
	    // sentinel when no id was set.
	    if (bossRewardInc > 0) {
			_db.Statistics.eventProgress.IncTakenBossReward (bossRewardId, bossRewardInc);
	    }

	    // Skipped for null or the sentinel. Otherwise the counter key is useship_ plus the id.
	    if (friendId != null && friendId != "<empty>")
	    {
			_db.Inventory.friends.friendsCounter.IncCount ("useship_" + friendId, friendTime);
	    }
	}

	public override void Draw ()
	{
	}
    #endregion
}
}
