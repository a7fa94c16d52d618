/*
 * Records an event boss defeat together with its rewards. Like EventBossDestroyedTransaction,
 * Apply advances event progress, sets boss damage to 0, adds EP items and deducts energy. It also
 * grants a set of item rewards, raises the taken boss reward count by a stored increment and
 * counts the use of a friend's ship. Callers fill the fields with the setters and AddItemReward.
 * Serialize/Deserialize and ToJson/fromJson carry every field in the same order. Preconditions
 * always pass and merging is never allowed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using static aldetor.WalletManager;

using aldetor.transaction.db;
using aldetor.util;

namespace aldetor.transaction {
    public class EventBossDestroyedTransaction_v2 : TransactionV1 {

        public EventBossDestroyedTransaction_v2():base() {}

        public EventBossDestroyedTransaction_v2(string _id):base() {

            eventId = _id;
        }

        public void SetEP(int _ep) {

            experiencePoints = _ep;
        }

        public void SetEnergyUsage(InventoryEnergy.EnergyTypes _type, float _amount, DateTime _timestamp) {

            energyType = _type;
            energyAmount = _amount;
            energyTimestamp = _timestamp;
        }

        /// <summary>
        /// A repeated type adds to its existing amount, keeping keys unique for the Add calls in
        /// Deserialize and fromJson.
        /// </summary>
        public void AddItemReward(ConsumableItemType _type, int _amount) {

            if (itemRewards.ContainsKey(_type)) {

                itemRewards[_type] += _amount;
            }
            else {
                itemRewards.Add(_type, _amount);
            }
        }

        /// <summary>
        /// Overwrites; Apply passes this value to IncTakenBossReward, and it stays 0 if never set.
        /// </summary>
        public void SetBossRewardInc(int _val) {

            bossRewardInc = _val;
        }

        public void SetFriendId(string _id, DateTime _timestamp)
        {
            friendId = _id;
            friendTime = _timestamp;
        }

        #region implemented abstract members of Transaction

        public override int DBIncrement {
            get { return 1; }
        }

        /// <summary>
        /// Order must match Deserialize: event id, EP, energy type, amount, timestamp, reward count
        /// with (type, amount) pairs, reward increment, friend id, friend time.
        /// </summary>
        public override void Serialize(DataStream _stream) {

            base.Serialize(_stream);

            _stream.Write(eventId);
            _stream.Write(experiencePoints);
            _stream.Write((int)energyType);
            _stream.Write(energyAmount);
            _stream.Write(energyTimestamp);
            _stream.Write(itemRewards.Count);
            foreach(KeyValuePair<ConsumableItemType,int> _kvp in itemRewards)
            {
                _stream.Write((int)_kvp.Key);
                _stream.Write(_kvp.Value);
            }
            _stream.Write(bossRewardInc);
            _stream.Write(friendId);
            _stream.Write(friendTime);
        }

        public override void Deserialize(DataStream _stream) {

            base.Deserialize(_stream);

            eventId = _stream.ReadString();
            experiencePoints = _stream.ReadInt();
            energyType = (InventoryEnergy.EnergyTypes)_stream.ReadInt();
            energyAmount = _stream.ReadFloat();
            energyTimestamp = _stream.ReadDateTime();
            int _count = _stream.ReadInt();
            // Clearing first lets deserialization replace the rewards instead of throwing on a key
            // already present.
            itemRewards.Clear();
            for (int i = 0;i<_count;++i)
            {
                // Arguments are evaluated left to right, so the type is read before the amount, as
                // Serialize wrote them.
                itemRewards.Add((ConsumableItemType)_stream.ReadInt(),_stream.ReadInt());
            }
            bossRewardInc = _stream.ReadInt();
            friendId = _stream.ReadString();
            friendTime = _stream.ReadDateTime();
        }

        public override string ToJson() {

            json _json = new json(this);

            _json.id = eventId;
            _json.ep = experiencePoints;
            _json.et = energyType;
            _json.ea = energyAmount;
            _json.etime = DateTimeUtil.ToUnixtime(energyTimestamp);
            foreach(KeyValuePair<ConsumableItemType,int> _kvp in itemRewards)
            {
                // Each reward becomes a jsonIntInt whose k is the item type and v the amount, read
                // back the same way in fromJson.
                _json.ir.Add(new jsonIntInt((int)_kvp.Key,_kvp.Value));
            }
            _json.bri =  bossRewardInc;

            _json.fid = friendId;
            _json.ftime = DateTimeUtil.ToUnixtime(friendTime);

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
            itemRewards.Clear();
            foreach(jsonIntInt _v2 in _data.ir)
            {
                itemRewards.Add((ConsumableItemType)_v2.k,_v2.v);
            }
            bossRewardInc = _data.bri;
            friendId = _data.fid;
            friendTime = DateTimeUtil.FromUnixtime(_data.ftime);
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

        /// <summary>
        /// _reapply does not change anything here: every step runs identically on first and
        /// repeated application.
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reapply) {

            // event progress...
            _db.Statistics.eventProgress.IncEventProgress(eventId);
            _db.Statistics.eventProgress.SetBossDamage(eventId, 0);
            // EP items are added before the item rewards; a Christmas_2017_EP entry in itemRewards
            // is added on top.
            _db.Inventory.Consumables.AddItemToInventory(ConsumableItemType.Christmas_2017_EP, experiencePoints);

            // Only a positive amount is deducted, so energy is untouched when SetEnergyUsage was
            // not called.
            if (energyAmount > 0)
            {
                _db.Inventory.energy.ReduceEnergy(energyType,energyAmount,energyTimestamp );
            }

            foreach(KeyValuePair<ConsumableItemType,int> _kvp in itemRewards)
            {
                _db.Inventory.Consumables.AddItemToInventory(_kvp.Key,_kvp.Value);
            }

            _db.Statistics.eventProgress.IncTakenBossReward(eventId, bossRewardInc);

            // Null and the "<empty>" default both mean no friend; otherwise the counter key is
            // "useship_" plus the id.
            if(friendId != null && friendId != "<empty>")
            {
                _db.Inventory.friends.friendsCounter.IncCount("useship_" + friendId, friendTime);
            }

        }

        public override void Draw()
        {

        }


        #endregion

        #region json types

        public class json : TransactionV1Json {

            public string id;
            public int ep;
            public InventoryEnergy.EnergyTypes et;
            public float ea;
            public int etime;
            public List<jsonIntInt> ir = new List<jsonIntInt>();
            public int bri;
            public string fid;
            public int ftime;

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }

        #endregion

        #region members

        private string eventId;
        private int experiencePoints;
        private InventoryEnergy.EnergyTypes energyType ;
        private float energyAmount ;
        private DateTime energyTimestamp;

        private Dictionary<ConsumableItemType,int> itemRewards = new Dictionary<ConsumableItemType, int>();
        private int bossRewardInc;
        /// <summary>
        /// "&lt;empty&gt;" marks no friend and is serialized like any other id.
        /// </summary>
        private string friendId = "<empty>";
        public DateTime friendTime;

        #endregion
    }
}
