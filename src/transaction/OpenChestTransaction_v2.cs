/*
 * Records one opening of a chest that pays a single reward: a currency amount, a consumable item
 * count or timed energy. The reward is applied onto a TransactionDB. One of the three Set...Reward
 * methods picks the reward kind and sets rewardType to 0, 1 or 2. The fields of the other kinds
 * keep their defaults but are still carried by Serialize, Deserialize, ToJson and fromJson, each
 * in one fixed order. Apply bumps the chest and ad counters, then grants the reward chosen by
 * rewardType, and sends tracking events only when not reapplying.
 */
using System;
using aldetor.config;
using aldetor.transaction.db;
using aldetor.tracking;
using aldetor.util;
using UnityEngine;
using Random = UnityEngine.Random;

namespace aldetor.transaction
{
public class OpenChestTransaction_v2 : TransactionV1
{

    /// <summary>
    /// JSON shape for ToJson and fromJson. ad is adWatched, t the reward kind, and cu, it and et
    /// the enum values as ints. co is the amount, time the transaction timestamp and etime the
    /// energy timestamp, both as Unix time.
    /// </summary>
    [Serializable]
    public class json : TransactionV1Json
    {
        public bool ad;
        public byte t;
        public int  cu;
        public int  it;
        public int  et;
        public double co;
        public int time;
        public int etime;
        public json(TransactionV1 _transaction) : base(_transaction) {}
    }
    
    bool adWatched;
    /// <summary>
    /// 0 means currency, 1 consumable, 2 energy. Any other value makes Apply update the statistics
    /// but grant no reward.
    /// </summary>
    byte rewardType;
    
    WalletManager.Currency currency;
    WalletManager.ConsumableItemType itemType;
    aldetor.transaction.db.InventoryEnergy.EnergyTypes energyType;
    DateTime energyTime;
    /// <summary>
    /// Shared by all three reward kinds. Apply casts it to int for items and to float for energy.
    /// </summary>
    double amount;

    
    public OpenChestTransaction_v2() {}
    
    public OpenChestTransaction_v2(bool _adWatched) { adWatched = _adWatched; }
    
    public void SetCurrencyReward(WalletManager.Currency _currency,
                                  double                 _amount)
    {
        rewardType = 0;
        currency = _currency;
        amount = _amount;
    }
    
    public void SetItemReward(WalletManager.ConsumableItemType _type,
                              double                           _amount)
    {
        rewardType = 1;
        itemType = _type;
        amount = _amount;
    }

    public void SetEnergyReward(aldetor.transaction.db.InventoryEnergy.EnergyTypes _type,
                                double                                               _amount,
                                DateTime                                             _timestamp)
    {
        rewardType = 2;
        energyType = _type;
        amount     = _amount;
        energyTime = _timestamp;
    }
    
    public override int DBIncrement { get { return 1; } }

    
    /// <summary>
    /// Fields go out in a fixed order after the base part; Deserialize must read them back in
    /// exactly this order and with the same types.
    /// </summary>
    public override void Serialize(DataStream _stream)
    {
        base.Serialize(_stream);
        
        _stream.Write(this.adWatched);
        _stream.Write(this.rewardType);
        _stream.Write((int) this.currency);
        _stream.Write((int) this.itemType);
        _stream.Write((int) this.energyType);
        _stream.Write(this.energyTime);
        _stream.Write(this.amount);
    }



    public override void Deserialize(DataStream _stream)
    {
        base.Deserialize(_stream);
        
        this.adWatched = _stream.ReadBool();
        this.rewardType = _stream.ReadByte();
        this.currency = (WalletManager.Currency) _stream.ReadInt();
        this.itemType = (WalletManager.ConsumableItemType) _stream.ReadInt();
        this.energyType = (aldetor.transaction.db.InventoryEnergy.EnergyTypes)_stream.ReadInt();
        this.energyTime = _stream.ReadDateTime();
        this.amount = _stream.ReadDouble();
    }


    public override string ToJson()
    {
        // Timestamp is read as ticks through new DateTime(long). Both time and etime become Unix
        // time, and fromJson does not read time back.
        json j = new json(this)
        {
            ad = this.adWatched,
            t  = this.rewardType,
            cu = (int) this.currency,
            it = (int) this.itemType,
            et = (int) this.energyType,
            co = this.amount,
            etime = DateTimeUtil.ToUnixtime(this.energyTime),
            time = DateTimeUtil.ToUnixtime(new DateTime(this.Timestamp))
        };
        
        return JsonUtility.ToJson(j);

    }


    public override void fromJson(string _json)
    {
        json j = JsonUtility.FromJson<json>(_json);

        // The parsed object goes to the fromJson overload first; this type's own fields are then
        // copied from it.
        fromJson(j);
        
        this.adWatched  = j.ad;
        this.rewardType = j.t;
        this.currency = (WalletManager.Currency) j.cu;
        this.itemType = (WalletManager.ConsumableItemType) j.it;
        this.energyType = (aldetor.transaction.db.InventoryEnergy.EnergyTypes)j.et;
        this.amount = j.co;
        this.energyTime = DateTimeUtil.FromUnixtime(j.etime);
    }


    /// <summary>
    /// Chest openings are never merged, so Merge does nothing.
    /// </summary>
    public override bool CanBeMerged(TransactionV1 _other) { return false; }

    public override void Merge(TransactionV1 _other) {}


    public override bool CheckPreConditions(TransactionDB _db)
    {
        return true;
    }


    /// <summary>
    /// Statistics are updated on every call, reapply included; only the tracking calls are skipped
    /// when _reApply is true.
    /// </summary>
    public override void Apply(TransactionDB _db, bool _reApply)
    {
        if (this.adWatched) { _db.Statistics.ads.chest++; }

        _db.Statistics.chests.OpenedChests++;
        _db.Statistics.chests.MarkChestTaken(new DateTime(this.Timestamp));

        if (this.rewardType == 0)                                         // Currency
        {
            if (this.currency == WalletManager.Currency.Credits) // wir koennen nur erhalten
            {
                _db.Inventory.Currencies.Credits += this.amount;
                _db.Statistics.currencies.Credits.AddSectorValue(this.amount);
            }
            else if (this.currency == WalletManager.Currency.Crystals) // wir koennen nur erhalten
            {
                _db.Inventory.Currencies.Crystals += this.amount;
                // Tracking also needs a positive amount, so a zero crystal reward is added but not
                // reported.
                if (_reApply == false && this.amount > 0) { TrackingUtility.TrackCrystalsGiven("Flying_Chest", amount); } 
            }
            else if (this.currency == WalletManager.Currency.DarkMatter) { _db.Inventory.Currencies.DarkMatter += this.amount; }
        }
        else if (this.rewardType == 1)                                    // Consumable
        {
            // The double amount is truncated toward zero, so 2.9 adds 2 items. The Scrap counter
            // below casts the same value to ulong.
            _db.Inventory.Consumables.AddItemToInventory(this.itemType, (int)this.amount);

            if (this.itemType == WalletManager.ConsumableItemType.Scrap) { _db.Statistics.ship.Scrap += (ulong) this.amount; }

            if (_reApply == false) { TrackingUtility.TrackItemGiven("Flying_Chest", this.itemType, this.amount); } 
        } else if (this.rewardType == 2)
        {
            // Energy is added with the timestamp given to SetEnergyReward, not the transaction
            // timestamp.
            _db.Inventory.energy.AddEnergy(this.energyType, (float)this.amount, this.energyTime);
        }
        

    }

    public override void Draw() {}
}
}
