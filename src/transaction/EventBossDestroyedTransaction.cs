/*
 * Records the defeat of an event boss. Apply advances the event's progress, sets the stored boss
 * damage to 0, adds the experience points as Christmas_2017_EP consumables and deducts energy when
 * a positive amount was set. SetEP and SetEnergyUsage fill the fields after construction.
 * Serialize/Deserialize and ToJson/fromJson carry the same five fields in matching order.
 * Preconditions always pass and merging is never allowed.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using static aldetor.WalletManager;

using aldetor.transaction.db;
using aldetor.util;

namespace aldetor.transaction {
    public class EventBossDestroyedTransaction : TransactionV1 {

        public EventBossDestroyedTransaction():base() {}

        public EventBossDestroyedTransaction(string _id):base() {

            eventId = _id;
        }

        /// <summary>
        /// Overwrites any earlier value; Apply grants exactly this many Christmas_2017_EP items.
        /// </summary>
        public void SetEP(int _ep) {

            experiencePoints = _ep;
        }

        /// <summary>
        /// If this is never called, energyAmount stays 0 and Apply skips the energy deduction.
        /// </summary>
        public void SetEnergyUsage(InventoryEnergy.EnergyTypes _type, float _amount, DateTime _timestamp) {

            energyType = _type;
            energyAmount = _amount;
            energyTimestamp = _timestamp;
        }

        #region implemented abstract members of Transaction

        public override int DBIncrement {
            get { return 1; }
        }

        /// <summary>
        /// Order must match Deserialize: event id, EP, energy type as int, amount, timestamp.
        /// </summary>
        public override void Serialize(DataStream _stream) {

            base.Serialize(_stream);

            _stream.Write(eventId);
            _stream.Write(experiencePoints);
            _stream.Write((int)energyType);
            _stream.Write(energyAmount);
            _stream.Write(energyTimestamp);
        }

        public override void Deserialize(DataStream _stream) {

            base.Deserialize(_stream);

            eventId = _stream.ReadString();
            experiencePoints = _stream.ReadInt();
            energyType = (InventoryEnergy.EnergyTypes)_stream.ReadInt();
            energyAmount = _stream.ReadFloat();
            energyTimestamp = _stream.ReadDateTime();
        }

        public override string ToJson() {

            json _json = new json(this);

            _json.id = eventId;
            _json.ep = experiencePoints;
            _json.et = energyType;
            _json.ea = energyAmount;
            _json.etime = DateTimeUtil.ToUnixtime(energyTimestamp);

            return JsonUtility.ToJson( _json);
        }

        public override void fromJson(string _json) {

            json _data = JsonUtility.FromJson<json>(_json);

            fromJson( _data);
            eventId = _data.id;
            experiencePoints = _data.ep;
            energyType = _data.et;
            energyAmount = _data.ea;
            energyTimestamp = DateTimeUtil.FromUnixtime(_data.etime);
        }

        public override bool CanBeMerged(TransactionV1 _other) {

            return false; 
        }

        public override void Merge(TransactionV1 _other) {

            // no merge allowed ...
        }

        public override bool CheckPreConditions(TransactionDB _db) {

            return true; 
        }

        public override void Apply(TransactionDB _db, bool _reapply) {

            // event progress...
            _db.Statistics.eventProgress.IncEventProgress(eventId);
            // Damage recorded by EventBossDamageTransaction for this event is set back to 0 once
            // the boss is destroyed.
            _db.Statistics.eventProgress.SetBossDamage(eventId, 0);

            _db.Inventory.Consumables.AddItemToInventory(ConsumableItemType.Christmas_2017_EP, experiencePoints);
            // Only a positive amount is deducted, so a transaction without energy usage leaves
            // energy untouched.
            if (energyAmount > 0)
            {
                _db.Inventory.energy.ReduceEnergy(energyType,energyAmount,energyTimestamp );
            }
        }

        #endregion

        #region json types

        public class json : TransactionV1Json {

            public string id;
            public int ep;
            public InventoryEnergy.EnergyTypes et;
            public float ea;
            public int etime;

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }

        #endregion

        #region members

        private string eventId;
        private int experiencePoints;
        private InventoryEnergy.EnergyTypes energyType ;
        private float energyAmount ;
        private DateTime energyTimestamp;

        #endregion
    }
}
