/*
 * Records a reward granted through a developer message and applies it to a TransactionDB at most
 * once per message id. The reward can hold crystals, dark matter, consumable items, permanent
 * premium boosts and energy. Callers pass the message id to the constructor and fill the reward
 * with the Add methods. Serialize/Deserialize and ToJson/fromJson write and read the same fields
 * in matching order. CheckPreConditions rejects an id that is already acknowledged, and Apply
 * records the id after granting, so a later transaction for the same message is refused. Merging
 * is never allowed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using static aldetor.WalletManager;

using aldetor.config;
using aldetor.transaction.db;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.transaction {
    public class DevMsgTransaction_v3 : TransactionV1 {

        public DevMsgTransaction_v3():base() {}

        /// <summary>
        /// _withEvent is kept only in memory: neither Serialize nor ToJson writes it, so an
        /// instance restored by Deserialize or fromJson keeps the default false and its Apply
        /// raises no wallet notifications.
        /// </summary>
        public DevMsgTransaction_v3(string _msgId, bool _withEvent = false)
            : base() {

            messageId  = _msgId;
            withEvent = _withEvent;
        }

        /// <summary>
        /// Amounts accumulate, e.g. AddCrystals(5) then AddCrystals(3) stores 8.
        /// </summary>
        public void AddCrystals(double _crystals) {

            crystals += _crystals;
        }

        /// <summary>
        /// A repeated type adds to the existing entry (adding 2 then 3 stores 5), which keeps keys
        /// unique so Deserialize and fromJson can rebuild the dictionary with Add.
        /// </summary>
        public void AddItem(ConsumableItemType _type, int _amount) {

            if (items.ContainsKey(_type)) {

                items[_type] += _amount;
            }
            else {
                items.Add(_type, _amount);
            }
        }

        /// <summary>
        /// Amounts per type sum as in AddItem, but only one timestamp is kept: each call overwrites
        /// energyTime, so Apply adds every energy type with the timestamp of the last call.
        /// </summary>
        public void Addenergy(InventoryEnergy.EnergyTypes _type,int _amoumt,DateTime _timestamp) {
            if (energy.ContainsKey(_type)) {
                energy[_type] += _amoumt;
            } else {
                energy.Add(_type, _amoumt);
            }
            energyTime = _timestamp;

        }

        public void AddDarkMatter(double _darkMatter) {

            darkMatter += _darkMatter;
        }

        /// <summary>
        /// Duplicates are ignored, so the list acts as a set and each boost is written and applied
        /// once.
        /// </summary>
        public void AddPremiumBoost(PermanentPremiumBoostType _type) {

            if (!premiumBoosts.Contains(_type)) {

                premiumBoosts.Add(_type);
            }
        }

        #region implemented abstract members of Transaction

        public override int DBIncrement {
            get { return 1;}
        }

        /// <summary>
        /// Layout after the base fields: crystals, dark matter, item count with (type, amount) int
        /// pairs, boost count with type ints, energy count with (type, amount) pairs, energy
        /// timestamp, message id. Deserialize reads in exactly this order, so a change here must be
        /// mirrored there and stops older stored data from reading correctly.
        /// </summary>
        public override void Serialize(DataStream _stream) {

            base.Serialize(_stream);

            _stream.Write(crystals);
            _stream.Write(darkMatter);

            // Each collection is prefixed by its count so Deserialize knows how many entries
            // follow.
            _stream.Write(items.Count);

            foreach (KeyValuePair<ConsumableItemType, int> _p in items) {

                _stream.Write((int)_p.Key);
                _stream.Write(_p.Value);
            }

            _stream.Write(premiumBoosts.Count);

            foreach (PermanentPremiumBoostType _boost in premiumBoosts) {

                _stream.Write((int)_boost);
            }

            _stream.Write(energy.Count);

            foreach (KeyValuePair<InventoryEnergy.EnergyTypes, int> _p in energy) {

                _stream.Write((int)_p.Key);
                _stream.Write(_p.Value);
            }
            _stream.Write(energyTime);

            _stream.Write(messageId);
        }

        public override void Deserialize(DataStream _stream) {

            base.Deserialize(_stream);

            crystals = _stream.ReadDouble();
            darkMatter = _stream.ReadDouble();

            int _count = _stream.ReadInt();
            // Clearing first makes deserializing into a used instance replace its entries; without
            // it Dictionary.Add would throw on a key already present.
            items.Clear();

            for (int i = 0; i < _count; ++i) {

                // C# evaluates arguments left to right, so the key is read before the amount,
                // matching the order Serialize wrote them.
                items.Add((ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
            }

            int _boostcount = _stream.ReadInt();
            premiumBoosts.Clear();

            for (int i = 0; i < _boostcount; ++i) {
                premiumBoosts.Add((PermanentPremiumBoostType)_stream.ReadInt());
            }
            
            int _boostcountEnergy = _stream.ReadInt();

            energy.Clear();

            for (int i = 0; i < _boostcountEnergy; ++i) {
                energy.Add((InventoryEnergy.EnergyTypes)_stream.ReadInt(), _stream.ReadInt());
            }
            energyTime = _stream.ReadDateTime();

            messageId = _stream.ReadString();
        }

        /// <summary>
        /// JSON uses short keys: cr, dm, it as a list of it/co pairs, pb as boost ints, en as
        /// energy it/co pairs, etime as Unix time and id.
        /// </summary>
        public override string ToJson() {

            json _json = new json(this);
            _json.cr = crystals;
            _json.dm = darkMatter;

            foreach (KeyValuePair<ConsumableItemType, int> _p in items) {

                jsonData _data = new jsonData();
                _data.it = (int)_p.Key;
                _data.co = _p.Value;

                _json.it.Add(_data);
            }

            foreach (PermanentPremiumBoostType _boost in premiumBoosts) {

                _json.pb.Add((int)_boost);
            }
            
            foreach (KeyValuePair<InventoryEnergy.EnergyTypes, int> _p in energy) {

                jsonData _data = new jsonData();
                _data.it = (int)_p.Key;
                _data.co = _p.Value;
                _json.en.Add(_data);
            }

            _json.etime = DateTimeUtil.ToUnixtime(energyTime);
            _json.id = messageId;
            return JsonUtility.ToJson( _json);
        }

        public override void fromJson(string _json) {

            json _data = JsonUtility.FromJson<json>(_json);

            // The overload taking the parsed object restores the fields shared through
            // TransactionV1Json before this type's own fields are copied.
            fromJson(_data);

            crystals = _data.cr;
            darkMatter = _data.dm;

            // Each collection is cleared before refilling so parsing into a used instance replaces
            // rather than adds.
            items.Clear();

            foreach (jsonData _jsonData in _data.it) {

                items.Add((ConsumableItemType)_jsonData.it, _jsonData.co);
            }

            premiumBoosts.Clear();

            foreach (int _boost in _data.pb) {

                premiumBoosts.Add((PermanentPremiumBoostType)_boost);
            }

            energy.Clear();

            foreach (jsonData _jsonData in _data.en) {
                energy.Add((InventoryEnergy.EnergyTypes)_jsonData.it, _jsonData.co);
            }

            energyTime = DateTimeUtil.FromUnixtime(_data.etime);
            messageId = _data.id;
        }

        public override bool CanBeMerged(TransactionV1 _other) {

            return false;
        }

        public override void Merge(TransactionV1 _other) {
        }

        /// <summary>
        /// Apply adds messageId to the acknowledged list, so once a message has been granted any
        /// further transaction with that id fails here.
        /// </summary>
        public override bool CheckPreConditions(TransactionDB _db) {
            if (_db.Messages.devMessages.hasAckedMsgId(messageId))
            {
                return false;
            }
                     
            return true;
        }

        /// <summary>
        /// _reApply only suppresses tracking; all inventory, boost and energy changes happen on
        /// both first and repeated application. Crystals are tracked only when positive, items for
        /// every entry.
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reApply) {

            _db.Inventory.Currencies.Crystals += crystals;
            if (!_reApply && crystals>0)
            {
                TrackingUtility.TrackCrystalsGiven("DevMsg", crystals);
            }
                     
            _db.Inventory.Currencies.DarkMatter += darkMatter;
            foreach (KeyValuePair<ConsumableItemType,int>  _p in items ) {

                _db.Inventory.Consumables.AddItemToInventory(_p.Key,_p.Value);
                if (!_reApply)
                {
                    TrackingUtility.TrackItemGiven( "DevMsg", _p.Key, _p.Value);
                }
                     
            }

            foreach (PermanentPremiumBoostType _boost in premiumBoosts) {

                _db.ShipData.boosts.SetPremiumBoost(_boost);
            }
            
            foreach (KeyValuePair<InventoryEnergy.EnergyTypes,int> _p in energy ) {
               
                _db.Inventory.energy.AddEnergy(_p.Key, _p.Value, energyTime);
            }           
            
            // Recording the id is what makes CheckPreConditions refuse the same message
            // afterwards.
            _db.Messages.devMessages.AddMsgId(messageId);
            
            // notify ...
            if (withEvent)
            {
                WalletManager.Instance.NotifyCrystalsIncreased(crystals);
                WalletManager.Instance.NotifyDarkMatterIncreased(darkMatter);
                WalletManager.Instance.NotifyInventoryChanged();
            }
        }

        public override void Draw() {}

        #endregion

        #region json types

        [Serializable]
        public class jsonData {

            public int it;
            public int co;
        }

        [Serializable]
        public class json : TransactionV1Json {

            public double cr;
            public double dm;
            public List<jsonData> it = new List<jsonData>();
            public List<int> pb = new List<int>();
            public List<jsonData> en = new List<jsonData>();
            public int etime;
            public string id;

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }

        #endregion

        #region members

        private double crystals;
        private double darkMatter;

        private Dictionary<ConsumableItemType, int> items = new Dictionary<ConsumableItemType, int>();
        private List<PermanentPremiumBoostType> premiumBoosts = new List<PermanentPremiumBoostType>();
        private Dictionary<InventoryEnergy.EnergyTypes, int> energy = new Dictionary<InventoryEnergy.EnergyTypes, int>();

        private DateTime energyTime;
        private string messageId;
        private bool withEvent;

        #endregion
    }
}
