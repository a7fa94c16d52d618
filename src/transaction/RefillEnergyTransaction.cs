/*
 * Buys energy of one type for crystals: the precondition checks the crystal balance, and Apply
 * takes the crystals and adds the energy at the stored time. The fields travel in the binary
 * stream in a fixed order and in JSON with the time as a Unix time, so both paths restore the
 * cost, type, amount and time.
 */
using System;
using aldetor.transaction.db;
using aldetor.tracking;
using aldetor.util;
using UnityEngine;

namespace aldetor.transaction
{
    public class RefillEnergyTransaction : TransactionV1
    {
        public RefillEnergyTransaction() { }
        
        
        public RefillEnergyTransaction(int _crystals, InventoryEnergy.EnergyTypes _type, int _amount, DateTime _timestamp) {
            crystals = _crystals;
            type = _type;
            amount = _amount;
            timestamp = _timestamp;
        }

        int crystals;
        InventoryEnergy.EnergyTypes type;
        int amount;
        /// <summary>
        /// Time the energy is credited at; it is handed to AddEnergy and, unlike the other fields,
        /// is public.
        /// </summary>
        public DateTime timestamp;
        
        
        public override int DBIncrement { get { return 1; } }


        public override void Serialize(DataStream _stream) {
            base.Serialize(_stream);
            _stream.Write(crystals);
            _stream.Write((int)type);
            _stream.Write(amount);
            _stream.Write(timestamp);
        }
		
		
        public override void Deserialize(DataStream _stream) {
            base.Deserialize(_stream);
            crystals = _stream.ReadInt();
            type = (InventoryEnergy.EnergyTypes)_stream.ReadInt();
            amount = _stream.ReadInt();
            // Reads in the same order Serialize writes: crystals, type, amount, timestamp.
            timestamp = _stream.ReadDateTime();
        }
        
        public override string ToJson() {
            json _json = new json(this);
            _json.cr = crystals;
            _json.et = type;
            _json.ea = amount;
            // Converted to an int Unix time for JSON; fromJson turns it back with
            // DateTimeUtil.FromUnixtime.
            _json.etime = DateTimeUtil.ToUnixtime(timestamp);
            return JsonUtility.ToJson(_json); 
        }
        
        public override void fromJson(string _json) {
            json _data = JsonUtility.FromJson<json>(_json);
            fromJson (_data);
            crystals = _data.cr;
            type = _data.et;
            amount = _data.ea;
            timestamp = DateTimeUtil.FromUnixtime(_data.etime);
        }
        
        public override bool CanBeMerged(TransactionV1 _other) {
            return false;
        }


        public override void Merge(TransactionV1 _other) {
			
        }


        public override bool CheckPreConditions(TransactionDB _db) {
            // Example: a cost of 50 with a balance of 120 passes and Apply leaves 70; a balance of
            // 40 refuses the refill.
            return _db.Inventory.Currencies.Crystals >= crystals;
        }

        public override void Apply(TransactionDB _db, bool _reapply) {
            _db.Inventory.Currencies.Crystals -= crystals;
            _db.Inventory.energy.AddEnergy(type, amount, timestamp);

            // Tracking fires only on the first apply, not when the transaction is re-applied, so
            // the spend is counted once.
            if(!_reapply) TrackingUtility.TrackCrystalsSpent("Energy_refill", crystals);
        }
        
        
        public new class json : TransactionV1Json
        {
            public int cr;
            public InventoryEnergy.EnergyTypes et;
            public int ea;
            public int etime;
            
            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
