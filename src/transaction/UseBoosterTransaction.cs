/*
 * Records using booster items: it removes consumable items by type and credits ship-part fragments
 * by string id. Amounts are gathered with AddCost and AddShipPart. Merge adds another
 * transaction's amounts into this one and raises dbInc, so one stored entry can stand for several
 * uses. Apply reduces each consumable and adds each fragment count to the ship data and
 * statistics. It sends spending tracking only on the first application, not when replaying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class UseBoosterTransaction : TransactionV1
    {

        [System.Serializable]
        public class jsonCosts
        {
            /// <summary>
            /// it is the consumable item type as an integer and co is the amount consumed.
            /// </summary>
            public int it;
            public int co;
        }

        [System.Serializable]
        public class jsonShipPart
        {
            /// <summary>
            /// id is the ship-part id and co is the number of fragments granted.
            /// </summary>
            public string id;
            public int co;
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            /// <summary>
            /// dbi carries dbInc, co lists the item costs and pa lists the ship parts.
            /// </summary>
            public byte dbi;
            public List<jsonCosts> co = new List<jsonCosts>();
            public List<jsonShipPart> pa = new List<jsonShipPart>();

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }

        private Dictionary<WalletManager.ConsumableItemType, int> costs = new Dictionary<WalletManager.ConsumableItemType, int>();

        private Dictionary<string, int> shipParts = new Dictionary<string, int>();

        /// <summary>
        /// The number of uses this entry stands for, raised by merges and reported as DBIncrement.
        /// </summary>
        private byte dbInc = 1;

        public override int DBIncrement
        {
            get
            {
                return dbInc;
            }
        }

        public UseBoosterTransaction() { }

        /// <summary>
        /// Repeated calls for the same type add up; for example, AddCost(X, 2) followed by
        /// AddCost(X, 3) stores 5 for X.
        /// </summary>
        public void AddCost(WalletManager.ConsumableItemType _type, int _amount)
        {
            if (this.costs.ContainsKey(_type))
            {
                this.costs[_type] += _amount;
            }
            else
            {
                this.costs.Add(_type, _amount);
            }
        }

        /// <summary>
        /// Amounts for the same part id add up, as in AddCost.
        /// </summary>
        public void AddShipPart(string _id, int _amount)
        {
            if( this.shipParts.ContainsKey(_id) )
            {
                this.shipParts[_id] += _amount;
            }
            else
            {
                this.shipParts.Add(_id, _amount);
            }
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            // Each map is written as its count followed by its entries, so Deserialize knows how
            // many pairs to read.
            _stream.Write(costs.Count);
            foreach (var item in costs)
            {
                // Item types are stored as 4-byte ints here and part ids as strings, dbInc last. The
                // write order must match Deserialize.
                _stream.Write((Int32)item.Key);
                _stream.Write(item.Value);
            }

            _stream.Write(this.shipParts.Count);
            foreach( var item in this.shipParts)
            {
                _stream.Write(item.Key);
                _stream.Write(item.Value);
            }
            _stream.Write(dbInc);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            // Each dictionary is cleared before refilling, so a reused object holds only the
            // deserialized values.
            int count = _stream.ReadInt();
            this.costs.Clear();
            for (int i = 0; i < count; i++)
            {
                WalletManager.ConsumableItemType type = (WalletManager.ConsumableItemType)_stream.ReadInt();
                int amout = _stream.ReadInt();
                this.costs.Add(type, amout);
            }

            // The same count variable is reused for the second map, whose count follows the last
            // cost entry.
            count = _stream.ReadInt();
            this.shipParts.Clear();
            for( int i = 0; i < count; i++)
            {
                string t = _stream.ReadString();
                int amount = _stream.ReadInt();
                this.shipParts.Add(t, amount);
            }
            // dbInc is the last field written, so it is read last.
            dbInc = _stream.ReadByte();
        }

        public override string ToJson()
        {
            var json = new json(this);

            foreach (var item in this.costs)
            {
                var costJson = new jsonCosts();
                costJson.it = (Int32)item.Key;
                costJson.co = item.Value;
                json.co.Add(costJson);
            }

            foreach (var item in this.shipParts)
            {
                var partJson = new jsonShipPart();
                partJson.id = item.Key;
                partJson.co = item.Value;
                json.pa.Add(partJson);
            }

            json.dbi = this.dbInc;

            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            var json = JsonUtility.FromJson<json>(_json);
            // The overload taking the parsed json object restores the base-class fields.
            fromJson(json);
            this.dbInc = json.dbi;
            this.costs.Clear();
            for (int i = 0; i < json.co.Count; i++)
            {
                this.costs.Add(
                    (WalletManager.ConsumableItemType)json.co[i].it,
                    json.co[i].co
                    );
            }
            // Add throws if the JSON lists the same part id twice, or if the id is already present
            // in this instance.
            for( int i = 0; i < json.pa.Count; i++)
            {
                this.shipParts.Add(
                    json.pa[i].id,
                    json.pa[i].co);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            UseBoosterTransaction other = _other as UseBoosterTransaction;
            if (other == null)
            {
                return false;
            }

            // Strictly less than 255 means merged sums can reach at most 254. For example, 200 +
            // 54 = 254 is allowed, while 200 + 55 = 255 is refused.
            return other.dbInc + this.dbInc < byte.MaxValue;
        }

        public override void Merge(TransactionV1 _other)
        {
            UseBoosterTransaction other = _other as UseBoosterTransaction;
            if (other != null)
            {
                // Costs for the same item type are summed; new types are added.
                foreach (var c in other.costs)
                {
                    if (this.costs.ContainsKey(c.Key))
                    {
                        this.costs[c.Key] += c.Value;
                    }
                    else
                    {
                        this.costs.Add(c.Key, c.Value);
                    }
                }

                foreach( var p in other.shipParts)
                {
                    if( this.shipParts.ContainsKey(p.Key))
                    {
                        this.shipParts[p.Key] += p.Value;
                    }
                    else
                    {
                        this.shipParts.Add(p.Key, p.Value);
                    }
                }

                // Stays within a byte only if CanBeMerged approved the pair first.
                this.dbInc += other.dbInc;
            }
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // The check fails if any single item type is short. With no costs it returns true.
            foreach (var item in this.costs)
            {
                if (_db.Inventory.Consumables.GetItemCount(item.Key) < item.Value)
                {
                    return false;
                }
            }
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            foreach (var item in this.costs)
            {
                // Apply does not repeat the count check; it relies on CheckPreConditions.
                _db.Inventory.Consumables.ReduceItemCount(item.Key, item.Value);

                // Send tracking only when the transaction is initial created!!!
                if (!_reApply)
                {
                    aldetor.tracking.TrackingUtility.TrackItemSpent("Booster", item.Key, item.Value);
                }
            }

            foreach( var part in this.shipParts)
            {
                // Each part's count goes both to the ship's fragment store and to the lifetime
                // fragment statistic.
                _db.ShipData.fragments.Add(part.Key, part.Value);
                _db.Statistics.ship.Fragments += (ulong)(part.Value);
            }
        }

        public override void Draw()
        {
        }
    }
}
