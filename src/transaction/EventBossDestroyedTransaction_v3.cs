/*
 * Records a finished elite boss fight as a transaction that can be stored and replayed against a
 * TransactionDB. A caller builds it with the event id constructor and the Set and Add methods. The
 * fields travel either as a binary stream through Serialize and Deserialize or as compact JSON
 * through ToJson and fromJson. Apply then writes them into event progress, consumables, energy and
 * the friends counter. Both formats carry the same field set, and the binary read order must match
 * the write order exactly.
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
public class EventBossDestroyedTransaction_v3 : TransactionV1
{
	private string eventId;
	private int experiencePoints;
	private WalletManager.ConsumableItemType epItemType;
	private InventoryEnergy.EnergyTypes energyType;
	private float energyAmount;
	private DateTime energyTimestamp;
	/// <summary>
	/// Rewards keyed by item type. AddItemReward sums repeated types, so adding 5 and then 3 of one
	/// type leaves a single entry of 8.
	/// </summary>
	Dictionary<WalletManager.ConsumableItemType, int> itemRewards = new Dictionary<WalletManager.ConsumableItemType, int>();
	private int bossRewardInc;
	/// <summary>
	/// Sentinel meaning no friend. Apply skips the friend counter while the value is this string or
	/// null.
	/// </summary>
	string friendId = "<empty>";
	public DateTime friendTime;

    #region Setup
    public EventBossDestroyedTransaction_v3()
	{
	}

	public EventBossDestroyedTransaction_v3(string _id)
	{
		eventId = _id;
	}

	/// <summary>
	/// Sets EP given by destroying boss ship
	/// </summary>
	/// <param name="_ep">EP amount.</param>
	public void SetEP(int _ep, WalletManager.ConsumableItemType _epItemType)
	{
		experiencePoints = _ep;
		epItemType = _epItemType;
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
	public void AddItemReward(WalletManager.ConsumableItemType _type, int _amount)
	{
		if (itemRewards.ContainsKey(_type))
		{
			itemRewards[_type] += _amount;
		} else {
			itemRewards.Add (_type, _amount);
		}
	}

	/// <summary>
	/// Sets the boss reward increment.
	/// </summary>
	/// <param name="_val">Value.</param>
	public void SetBossRewardInc(int _val)
	{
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
    /// <summary>
    /// Each instance counts as one step, since CanBeMerged never allows combining.
    /// </summary>
    public override int DBIncrement
	{
		get
		{
			return 1;
		}
	}

	/// <summary>
	/// The field order here is the wire format. Deserialize reads the same values in the same
	/// order, so a field added or moved in one method must change the same way in the other.
	/// </summary>
	public override void Serialize (DataStream _stream)
	{
		base.Serialize (_stream);

		_stream.Write (eventId);
		_stream.Write (experiencePoints);
		_stream.Write ((int)epItemType);
		_stream.Write ((int)energyType);
		_stream.Write (energyAmount);
		_stream.Write (energyTimestamp);
	    // Rewards are written as a count followed by that many key and value int pairs, which
	    // tells Deserialize how many pairs to read.
	    _stream.Write(itemRewards.Count);
	    foreach (var item in itemRewards)
	    {
	        _stream.Write((int)item.Key);
            _stream.Write(item.Value);
	    }
	    _stream.Write (bossRewardInc);
		_stream.Write (friendId);
		_stream.Write (friendTime);
	}

	public override void Deserialize(DataStream _stream)
	{
		base.Deserialize (_stream);

		eventId = _stream.ReadString ();
		experiencePoints = _stream.ReadInt ();
		epItemType = (WalletManager.ConsumableItemType)_stream.ReadInt ();
		energyType = (InventoryEnergy.EnergyTypes)_stream.ReadInt ();
		energyAmount = _stream.ReadFloat ();
		energyTimestamp = _stream.ReadDateTime ();

	    var count = _stream.ReadInt();
		// Cleared first so a reused instance holds only the stream's rewards. Dictionary.Add
		// throws if the stream repeats a key.
		itemRewards.Clear();
	    for (int i = 0; i < count; i++)
	    {
            itemRewards.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
	    }

	    bossRewardInc  = _stream.ReadInt();
        friendId = _stream.ReadString();
		friendTime = _stream.ReadDateTime ();
	}

	/// <summary>
	/// JSON shape with short field names. JsonUtility writes the enum fields as their numeric
	/// values, and the timestamps are stored as int Unix times.
	/// </summary>
	public class json : TransactionV1Json
	{
		public string id;
		public WalletManager.ConsumableItemType epit;
		public int ep;
		public InventoryEnergy.EnergyTypes et;
		public float ea;
		public int etime;
		public List<jsonIntInt> ir = new List<jsonIntInt>();
		public int bri;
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
		json.epit = epItemType;
		json.et = energyType;
		json.ea = energyAmount;
		// DateTimeUtil turns the timestamps into int Unix time, and fromJson turns them back
		// through DateTimeUtil.FromUnixtime.
		json.etime = DateTimeUtil.ToUnixtime (energyTimestamp);
        foreach (var need in itemRewards)
        {
            json.ir.Add(new jsonIntInt((int)need.Key, need.Value));
        }
	    json.bri = bossRewardInc;
		json.fid = friendId;
		json.ftime = DateTimeUtil.ToUnixtime (friendTime);

		return JsonUtility.ToJson (json);
	}

	public override void fromJson (string _json)
	{
		// The parsed object is first passed to the fromJson overload that takes the JSON base
		// type, and only then are this class's own fields copied.
		json data = JsonUtility.FromJson<json> (_json);
		fromJson (data);

		eventId = data.id;
		experiencePoints = data.ep;
		epItemType = data.epit;
		energyType = data.et;
		energyAmount = data.ea;
		energyTimestamp = DateTimeUtil.FromUnixtime (data.etime);
	    itemRewards.Clear();
		foreach (var item in data.ir)
	    {
            itemRewards.Add((WalletManager.ConsumableItemType)item.k, item.v);
	    }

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
        return true;
	}

	public override void Apply (TransactionDB _db, bool _reapply)
	{
		// Read before IncEventProgress, so the tracking call at the end of Apply reports the
		// progress value from before this kill.
		var eliteCount = _db.Statistics.eventProgress.getEventProgress(eventId);
		// update progress
		_db.Statistics.eventProgress.IncEventProgress(eventId);
		// Boss damage for this event is reset to zero once the boss is destroyed.
		_db.Statistics.eventProgress.SetBossDamage(eventId, 0);

		// add rewards to inventory
		_db.Inventory.Consumables.AddItemToInventory(epItemType, experiencePoints);
		// _reapply only suppresses tracking. Inventory and progress changes run on every call.
		if (!_reapply)
		{
			TrackingUtility.TrackItemGiven ("Elite_Boss", epItemType, experiencePoints);
		}

		// A zero or negative energyAmount, which is the default when SetEnergyUsage is never
		// called, leaves energy untouched.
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

		// Called with eventId and bossRewardInc even when the increment is zero.
		_db.Statistics.eventProgress.IncTakenBossReward (eventId, bossRewardInc);

	    // Both checks are needed: the field starts as the sentinel, but SetFriendId or fromJson
	    // can leave it null. The counter key is the id prefixed with useship_.
	    if (friendId != null && friendId != "<empty>")
	    {
			_db.Inventory.friends.friendsCounter.IncCount ("useship_" + friendId, friendTime);
	    }

		// Tracking uses the event config's name when EventConfigManager knows the id, and falls
		// back to the raw eventId otherwise.
		if (!_reapply)
		{
			var trackingEventId = eventId;
			var eventConfig = EventConfigManager.Instance.GetById (eventId);
			if (eventConfig != null)
			{
				trackingEventId = eventConfig.name;
			}
			TrackingUtility.TrackEliteBossActivity (trackingEventId, true, eliteCount);
		}
	}

	public override void Draw ()
	{
	}
    #endregion
}
}
