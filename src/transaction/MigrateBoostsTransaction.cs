/*
 * Carries permanent boost levels into the transaction database as a one-time migration. Callers
 * fill it with SetBoost before it is stored. Apply sets each boost and then marks the migration
 * key BOO, and CheckPreConditions rejects the transaction once that key is set. Boosts are written
 * to the stream as a count followed by type and level pairs, or to JSON as a list of bt and co
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class MigrateBoostsTransaction : TransactionV1
    {
        private Dictionary<BoostType, int> boosts = new Dictionary<BoostType, int>();

        public MigrateBoostsTransaction()
        {
        }

        /// <summary>
        /// Last call wins: setting the same type twice keeps only the later level, which also keeps
        /// the keys unique for Deserialize.
        /// </summary>
        public void SetBoost(BoostType _type, int _level)
        {
            if (boosts.ContainsKey(_type))
                boosts[_type] = _level;
            else
                boosts.Add(_type, _level);
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(boosts.Count);
            foreach (KeyValuePair<BoostType, int> item in boosts)
            {
                _stream.Write((int)item.Key);
                _stream.Write(item.Value);
            }
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            int count = _stream.ReadInt();
            boosts.Clear();
            for (int counter = 0; counter < count; counter++)
            {
                // C# evaluates arguments left to right, so the type is read before the level,
                // matching Serialize. Add throws on a repeated type, which data written from the
                // dictionary never holds.
                boosts.Add((BoostType)_stream.ReadInt(), _stream.ReadInt());
            }
        }

        public override string ToJson()
        {
            json j = new json(this);
            foreach (KeyValuePair<BoostType, int> item in boosts)
            {
                jsonData d = new jsonData();
                d.bt = (int)item.Key;
                d.co = item.Value;
                j.bo.Add(d);
            }
            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);
            // Clearing first replaces any boosts set earlier, so the object reflects only the JSON
            // content.
            boosts.Clear();
            foreach (jsonData item in j.bo)
            {
                boosts.Add((BoostType)item.bt, item.co);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            return false;
        }

        public override void Merge(TransactionV1 _other)
        {
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            return !_db.Statistics.migration.IsMigrated("BOO");
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            foreach (KeyValuePair<BoostType, int> item in boosts)
            {
                _db.ShipData.boosts.SetPermanentBoost(item.Key, item.Value);
            }
          
            // Marked after all boosts are set, so a second instance fails CheckPreConditions.
            _db.Statistics.migration.SetMigrated("BOO");
        }

        public override void Draw()
        {
        }

        [System.Serializable]
        public class jsonData
        {
            public int bt;
            public int co;
        }
        [System.Serializable]
        public class json : TransactionV1Json
        {
            public List<jsonData> bo = new List<jsonData>();
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
