/*
 * Records one fight against an event boss. It holds the event id, the damage dealt, the energy
 * spent and optionally the friend whose ship was used. Apply writes these into event progress, the
 * energy inventory and a friend usage counter. The setters fill the fields after construction, and
 * the binary and JSON forms carry all seven fields in the same order. Preconditions always pass
 * and merging is never allowed, so each fight stays its own transaction.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using static aldetor.WalletManager;

using aldetor.config;
using aldetor.tracking;
using aldetor.transaction.db;
using aldetor.util;

namespace aldetor.transaction {
    public class EventBossDamageTransaction : TransactionV1 {

        public EventBossDamageTransaction():base() {}

        public EventBossDamageTransaction(string _eventId):base() {

            eventId = _eventId;
        }

        /// <summary>
        /// Overwrites rather than adds; Apply passes this value to SetBossDamage unchanged.
        /// </summary>
        public void SetDamage(double _damage) {

            damage = _damage;
        }

        /// <summary>
        /// Unlike the destroyed-boss transactions, Apply here calls ReduceEnergy without checking
        /// the amount, so a zero amount is still passed through.
        /// </summary>
        public void SetEnergyUsage(InventoryEnergy.EnergyTypes _type, float _amount, DateTime _timestamp) {

            energyType = _type;
            energyAmount = _amount;
            energyTimestamp = _timestamp;
        }

        /// <summary>
        /// Leaving this uncalled keeps friendId at the "&lt;empty&gt;" default, which Apply treats
        /// as no friend.
        /// </summary>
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
        /// Field order must match Deserialize: event id, damage, energy type as int, amount, energy
        /// timestamp, friend id, friend time.
        /// </summary>
        public override void Serialize(DataStream _stream) {

            base.Serialize(_stream);

            _stream.Write(eventId);
            _stream.Write(damage);
            _stream.Write((int)energyType);
            _stream.Write(energyAmount);
            _stream.Write(energyTimestamp);
            _stream.Write(friendId);
            _stream.Write(friendTime);
        }

        public override void Deserialize(DataStream _stream) {

            base.Deserialize(_stream);

            eventId = _stream.ReadString();
            damage = _stream.ReadDouble();
            energyType = (InventoryEnergy.EnergyTypes)_stream.ReadInt();
            energyAmount = _stream.ReadFloat();
            energyTimestamp = _stream.ReadDateTime();
            friendId = _stream.ReadString();
            friendTime = _stream.ReadDateTime();
        }

        public override string ToJson() {

            json _json = new json(this);

            _json.id = eventId;
            _json.da = damage;
            _json.et = energyType;
            _json.ea = energyAmount;
            // Both timestamps are stored in JSON as Unix-time ints via DateTimeUtil and converted
            // back in fromJson.
            _json.etime = DateTimeUtil.ToUnixtime(energyTimestamp);
            _json.fid = friendId;
            _json.ftime = DateTimeUtil.ToUnixtime(friendTime);

            return JsonUtility.ToJson( _json);
        }

        public override void fromJson(string _json) {

            json _data = JsonUtility.FromJson<json>(_json);

            fromJson( _data);
            eventId = _data.id;
            damage = _data.da;
            energyType = _data.et;
            energyAmount = _data.ea;
            energyTimestamp = DateTimeUtil.FromUnixtime(_data.etime);
            friendId = _data.fid;
            friendTime = DateTimeUtil.FromUnixtime(_data.ftime);
        }

        public override bool CanBeMerged(TransactionV1 _other) {

            return false; // other created events not allowed
        }

        public override void Merge(TransactionV1 _other) {

            // no merge allowed ...
        }

        public override bool CheckPreConditions(TransactionDB _db) {

            return true; 
        }

        public override void Apply(TransactionDB _db, bool _reapply) {
    
            // Last-fight time and the energy deduction both use energyTimestamp; damage is stored
            // after them.
            _db.Statistics.eventProgress.SetLastFight(eventId, energyTimestamp);
            _db.Inventory.energy.ReduceEnergy(energyType, energyAmount, energyTimestamp);
            _db.Statistics.eventProgress.SetBossDamage(eventId, damage);

            // Null and the "<empty>" default both mean no friend ship. Otherwise the counter key
            // is "useship_" plus the id, e.g. id abc gives "useship_abc".
            if(friendId != null && friendId != "<empty>")
            {
                _db.Inventory.friends.friendsCounter.IncCount("useship_" + friendId, friendTime);
            }

            // Tracking runs only on the first application. It uses the configured event name when
            // a config exists and falls back to the raw event id.
            if (!_reapply)
            {
                string _eventName = eventId;
                EventConfig _config = EventConfigManager.Instance.GetById(eventId);
                if(_config!=null)
                {
                    _eventName = _config.name;
                }
                // Progress is read after SetBossDamage, so the tracked value includes this fight's
                // damage.
                TrackingUtility.TrackEliteBossActivity(
                    _eventName,
                    false,
                    _db.Statistics.eventProgress.getEventProgress(eventId));
            }
        }

        public override void Draw()
        {

        }

        #endregion

        #region json types

        public class json : TransactionV1Json {

            public string id;
            public double da;
            public InventoryEnergy.EnergyTypes et;
            public float ea;
            public int etime;
            public string fid;
            public int ftime;

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }

        #endregion

        #region members

        private string eventId;
        private double damage;
        private InventoryEnergy.EnergyTypes energyType ;
        private float energyAmount ;
        private DateTime energyTimestamp;

        /// <summary>
        /// "&lt;empty&gt;" is the marker for no friend and is serialized like any other id.
        /// </summary>
        private string friendId = "<empty>";
        private DateTime friendTime;

        #endregion
    }
}
