/*
 * Records a purchase of ship property upgrades paid in credits, keeping upgrade steps per property
 * type and a total cost. Consecutive purchases can be merged into one entry by summing steps and
 * cost. The merge count becomes the database increment, so one stored entry can stand for many
 * purchases. The transaction is stored in a binary form and a JSON form that carry the same
 * fields. Apply checks the credits again, deducts the cost, raises the levels and can fire UI
 * notifications.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

namespace aldetor.transaction
{

    /// <summary>
    /// Transaction class to replay a property type upgrade
    /// </summary>
    public class UpgradeShipPropertyTransaction : TransactionV1
    {
        /// <summary>
        /// One JSON upgrade entry: t holds the property type as an integer and s holds the number
        /// of steps.
        /// </summary>
        [System.Serializable]
        public class jsonData
        {
            public Int32 t;
            public Int32 s;
        }

        /// <summary>
        /// JSON form of the transaction: dbi carries mergeCount, co carries cost, and up lists the
        /// upgrades.
        /// </summary>
        [System.Serializable]
        public class json : TransactionV1Json
        {
            public byte dbi;
            public double co;

            public List<jsonData> up = new List<jsonData>();

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }

        /// <summary>
        /// The upgrades to replay
        /// Key represents the property type
        /// Value represents the number of upgrade steps
        /// </summary>
        private Dictionary<ShipPropertyType, int> upgrades = new Dictionary<ShipPropertyType, int>();

        /// <summary>
        /// the cost
        /// </summary>
        private double cost;

        /// <summary>
        /// Property defining how many times a transaction was merged together
        /// Db receives this number of increments - as this number of upgrades
        /// are being represented.
        /// </summary>
        private byte mergeCount = 1;

        /// <summary>
        /// Flag to indicate if events should be fired after player interaction
        /// </summary>
        private bool withEvents = false;

        /// <summary>
        /// A merged entry reports how many purchases it stands for, rather than 1.
        /// </summary>
        public override int DBIncrement
        {
            get
            {
                return this.mergeCount;
            }
        }

        public UpgradeShipPropertyTransaction() { }

        /// <summary>
        /// The dictionary is empty when the constructor runs, so the first branch is never taken
        /// here. The cost likewise starts at 0, so += just stores _cost.
        /// </summary>
        public UpgradeShipPropertyTransaction(
            ShipPropertyType _type, 
            int _upgradeSteps, 
            double _cost,
            bool _withEvents = false)
        {
            if( this.upgrades.ContainsKey(_type) )
            {
                this.upgrades[_type] += _upgradeSteps;
            }
            else
            {
                this.upgrades.Add(_type, _upgradeSteps);
            }

            this.cost += _cost;
            // withEvents is not written by Serialize or ToJson, so an instance rebuilt from
            // storage applies without notifications.
            this.withEvents = _withEvents;
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            // Binary layout: count as int, then for each entry a property-type byte and a steps
            // int, then the cost double and the mergeCount byte. Deserialize reads the same order.
            // The byte cast requires property type values from 0 to 255.
            _stream.Write(upgrades.Count);
            foreach (var item in upgrades)
            {
                _stream.Write((byte)item.Key);
                _stream.Write(item.Value);
            }
            _stream.Write(cost);
            _stream.Write(mergeCount);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            int count = _stream.ReadInt();
            // Existing entries are cleared, so deserializing into a reused object does not add to
            // old values.
            this.upgrades.Clear();
            for (int i = 0; i < count; i++)
            {
                ShipPropertyType type = (ShipPropertyType)_stream.ReadByte();
                int steps = _stream.ReadInt();
                this.upgrades.Add(type, steps);
            }
            this.cost = _stream.ReadDouble();
            this.mergeCount = _stream.ReadByte();
        }

        public override string ToJson()
        {
            // The base json constructor takes the fields common to all transactions from this
            // instance.
            var json = new json(this);

            foreach (var u in this.upgrades)
            {
                var jsonData = new jsonData();
                jsonData.t = (Int32)u.Key;
                jsonData.s = u.Value;

                json.up.Add( jsonData );
            }

            json.dbi = this.mergeCount;
            json.co = this.cost;

            return JsonUtility.ToJson( json );
        }

        public override void fromJson(string _json)
        {
            var json = JsonUtility.FromJson<json>(_json);

            // Restores the fields held by the base class before the subclass fields.
            base.fromJson(json);

            this.upgrades.Clear();
            for( int i = 0; i < json.up.Count; i++)
            {
                // Add throws if the JSON lists the same property type twice.
                this.upgrades.Add(
                    (ShipPropertyType)json.up[i].t,
                    json.up[i].s);
            }

            this.cost = json.co;
            this.mergeCount = json.dbi;
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            UpgradeShipPropertyTransaction other = _other as UpgradeShipPropertyTransaction;
            if (other == null)
            {
                return false;
            }

            // mergeCount is a byte, so merges stop before the sum would pass 255. For example, 200
            // + 60 = 260 is refused, while a sum of exactly 255 is allowed.
            if (other.mergeCount + this.mergeCount > byte.MaxValue)
            {
                // if passed - the db upgrades would exceed its capabilities
                return false;
            }

            return true;
        }

        public override void Merge(TransactionV1 _other)
        {
            UpgradeShipPropertyTransaction other = _other as UpgradeShipPropertyTransaction;
            if (other != null)
            {
                // Merge does not check the byte limit itself; it relies on CanBeMerged having
                // approved the pair first.
                this.mergeCount += other.mergeCount;
                this.cost += other.cost;
                foreach (var upgrade in other.upgrades)
                {
                    if (this.upgrades.ContainsKey(upgrade.Key))
                    {
                        this.upgrades[upgrade.Key] += upgrade.Value;
                    }
                    else
                    {
                        this.upgrades.Add(
                            upgrade.Key,
                            upgrade.Value);
                    }
                }
            }
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // A cost exactly equal to the credits held is allowed.
            return _db.Inventory.Currencies.Credits >= this.cost;
        }

        public override void Apply( TransactionDB _db, bool _reApply)
        {
            // Apply repeats the credit check. If credits are short, nothing is deducted or
            // upgraded and no error is reported.
            if( _db.Inventory.Currencies.Credits >= this.cost)
            {
                _db.Inventory.Currencies.Credits -= this.cost;

                foreach (var u in upgrades)
                {
                    _db.ShipData.upgrades.IncLevel(u.Key, u.Value);
                }

                // Upgraded properties change ship damage, so the DPS value is marked for
                // recalculation.
                ShipManager.Instance.SetDpsDirty();

                // Notifications are sent only when the instance was built with _withEvents true,
                // which holds only for instances created through the constructor.
                if (this.withEvents)
                {
                    // update UI
                    foreach (var item in upgrades)
                    {
                        ShipManager.Instance.NotifyShipPropertyUpgraded(item.Key);
                    }

                    WalletManager.Instance.NotifyCreditsDecreased();
                }
            }
        }

        public override void Draw()
        {
        }

    }
}
