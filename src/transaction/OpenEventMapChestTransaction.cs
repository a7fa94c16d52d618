/*
 * Records opening a chest on an event map: the event id, the progress value seen when the
 * transaction was built, and a table of consumable rewards summed per item type.
 * CheckPreConditions accepts the transaction only while the stored progress for that event still
 * equals the recorded value. Apply then calls IncEventProgress for the event and adds every item
 * to the inventory. Serialize/Deserialize and ToJson/fromJson carry the same three pieces of data
 * in matching order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{

public class OpenEventMapChestTransaction : TransactionV1
{
    [Serializable]
    public class json : TransactionV1Json
    {
        public string id;
        public int ep;
        public List<jsonIntInt> it = new List<jsonIntInt>();
        public json(TransactionV1 _transaction) : base(_transaction) {}
    }


    string eventId;
    int    eventProgress;

    Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();


    public OpenEventMapChestTransaction() {}

    public OpenEventMapChestTransaction(string _eventId, int _eventProgress)
    {
        this.eventId = _eventId;
        this.eventProgress = _eventProgress;
    }


    /// <summary>
    /// Repeated types add up: Scrap 3 followed by Scrap 2 leaves one entry of 5.
    /// </summary>
    public void AddItem(WalletManager.ConsumableItemType _type, int _amount)
    {
        if (this.items.ContainsKey(_type) == true)
        {
            this.items[_type] += _amount;
        }
        else
        {
            this.items.Add(_type, _amount);
        }
    }



    public override int DBIncrement { get { return 1; } }


    public override void Serialize(DataStream _stream)
    {
        base.Serialize(_stream);
        
        _stream.Write(this.eventId);
        _stream.Write(this.eventProgress);
        
        // The count comes first so Deserialize knows how many key/value pairs follow.
        _stream.Write(this.items.Count);
        foreach (var item in this.items)
        {
            _stream.Write((int)item.Key);
            _stream.Write(item.Value);
        }
    }


    public override void Deserialize(DataStream _stream)
    {
        base.Deserialize(_stream);
        
        this.eventId = _stream.ReadString();
        this.eventProgress = _stream.ReadInt();
        
        int count = _stream.ReadInt();

        this.items.Clear();
        for (int c = 0; c < count; c++)
        {
            // Arguments evaluate left to right, so the key is read before the value, as Serialize
            // wrote them. A type repeated in the stream makes Dictionary.Add throw.
            this.items.Add( (WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
        }
        
    }


    public override string ToJson()
    {
        json j = new json(this);
        j.id = this.eventId;
        j.ep = this.eventProgress;

        foreach (var item in this.items)
        {
            j.it.Add( new jsonIntInt(((int)item.Key), item.Value) );
        }

        return JsonUtility.ToJson(j);
    }


    public override void fromJson(string _json)
    {
        json j = JsonUtility.FromJson<json>(_json);

        fromJson(j);

        this.eventId = j.id;
        this.eventProgress = j.ep;

        this.items.Clear();
        // Each jsonIntInt holds the item type as int in k and the count in v, as ToJson built
        // them.
        foreach (var item in j.it)
        {
            this.items.Add((WalletManager.ConsumableItemType)item.k, item.v);
        }
    }


    public override bool CanBeMerged(TransactionV1 _other) { return false; }

    public override void Merge(TransactionV1 _other) {}


    public override bool CheckPreConditions(TransactionDB _db)
    {
        // A transaction built at progress 3 passes only while the stored progress for its event is
        // exactly 3.
        return _db.Statistics.eventProgress.getEventProgress(this.eventId) == this.eventProgress;
    }


    public override void Apply(TransactionDB _db, bool _reapply)
    {
        _db.Statistics.eventProgress.IncEventProgress(this.eventId);
        
        foreach (var item in this.items)
        {
            _db.Inventory.Consumables.AddItemToInventory(item.Key, item.Value);
        }
            
        
    }
}

}
