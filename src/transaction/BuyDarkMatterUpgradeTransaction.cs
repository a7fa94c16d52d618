/*
 * Spends dark matter on permanent boost upgrades. Callers accumulate upgrades and their total cost
 * with AddUpgrade before submitting. CheckPreConditions requires the balance to cover the summed
 * cost, and Apply deducts it, records it as spent and adds each boost amount. Consecutive
 * purchases merge by summing costs and amounts, and dbInc counts the purchases folded together and
 * is reported as DBIncrement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class BuyDarkMatterUpgradeTransaction : TransactionV1
    {
        double darkMatter;
        /// <summary>
        /// This flag is not written to the stream or JSON, so restored instances apply without
        /// wallet or boost notifications.
        /// </summary>
        bool withEvents = false;

        Dictionary<BoostType, int> upgrades = new Dictionary<BoostType, int>();
        /// <summary>
        /// Holds the purchase count in a byte. CanBeMerged keeps the merged sum below 255.
        /// </summary>
        byte dbInc = 1;

        public BuyDarkMatterUpgradeTransaction()
        {
        }

        public BuyDarkMatterUpgradeTransaction(bool _withEvents)
        {
            withEvents = _withEvents;
        }

        public void AddUpgrade(BoostType _type, int _amount, double _darkMatter)
        {
            // Repeated types add up. For example, AddUpgrade(t, 1, 50) called twice leaves
            // upgrades[t] = 2 and darkMatter = 100.
            if (upgrades.ContainsKey(_type))
            {
                upgrades[_type] += _amount;
            }
            else
            {
                upgrades.Add(_type, _amount);
            }
            darkMatter += _darkMatter;
        }

        public override int DBIncrement => dbInc;

        /// <summary>
        /// Binary layout: base fields, darkMatter, pair count, each boost type as an int with its
        /// amount, then dbInc as one byte. Deserialize must read in this order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(darkMatter);

            _stream.Write(upgrades.Count);
            foreach (var kv in upgrades)
            {
                _stream.Write((int)kv.Key);
                _stream.Write(kv.Value);
            }

            _stream.Write(dbInc);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            darkMatter = _stream.ReadDouble();

            int count = _stream.ReadInt();
            upgrades.Clear();
            for (var i = 0; i < count; i++)
            {
                BoostType type = (BoostType)_stream.ReadInt();
                int amount = _stream.ReadInt();
                upgrades.Add(type, amount);
            }

            dbInc = _stream.ReadByte();
        }

        public override string ToJson()
        {
            json json = new json(this);
            json.dbi = dbInc;
            json.dm = darkMatter;

            foreach (var kv in upgrades)
            {
                jsonData jd = new jsonData();
                jd.t = (int)kv.Key;
                jd.co = kv.Value;
                json.up.Add(jd);
            }

            return JsonUtility.ToJson(json);
        }
        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);

            dbInc = json.dbi;
            darkMatter = json.dm;

            upgrades.Clear();
            for (var i = 0; i < json.up.Count; i++)
            {
                upgrades.Add((BoostType)json.up[i].t, json.up[i].co);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            BuyDarkMatterUpgradeTransaction other = _other as BuyDarkMatterUpgradeTransaction;
            if (other == null)
                return false;

            // The test is strictly less than: 200 + 54 = 254 merges, but 200 + 55 = 255 is
            // refused.
            return dbInc + other.dbInc < byte.MaxValue;
        }

        public override void Merge(TransactionV1 _other)
        {
            BuyDarkMatterUpgradeTransaction other = _other as BuyDarkMatterUpgradeTransaction;
            if(other != null)
            {
                dbInc += other.dbInc;
                darkMatter += other.darkMatter;
                // Amounts for the same boost type are added rather than replaced, so merging {t:2}
                // with {t:3} yields {t:5}.
                foreach(var kv in other.upgrades)
                {
                    if(upgrades.ContainsKey(kv.Key))
                    {
                        upgrades[kv.Key] += kv.Value;
                    }
                    else
                    {
                        upgrades.Add(kv.Key, kv.Value);
                    }
                }
            }
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // The check compares against the total cost of all merged purchases, so a merged
            // transaction fails as a whole if the balance covers only part of it.
            return _db.Inventory.Currencies.DarkMatter >= darkMatter;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // The balance deduction and the spent statistic move by the same amount. _reApply is
            // not consulted here.
            _db.Inventory.Currencies.DarkMatter -= darkMatter;
            _db.Statistics.currencies.SpentDarkMatter += darkMatter;

            foreach (var kv in upgrades)
            {
                _db.ShipData.boosts.AddPermanentBoost(kv.Key, kv.Value);
            }

            if (withEvents)
            {
                BoostManager.Instance.NotifyUpdatedBoosts();
                WalletManager.Instance.NotifyDarkMatterDecreased();
            }
        }

        public override void Draw()
        {
        }

        [System.Serializable]
        public class jsonData
        {
            public int t;
            public int co;
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public byte dbi;
            public double dm;
            public List<jsonData> up = new List<jsonData>();

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
