/*
 * Records assignments of tech ids to ship slots and writes them into the transaction database when
 * applied. Assignments live in a dictionary keyed by slot, so a slot holds one id and a later
 * value replaces an earlier one. CanBeMerged and Merge fold consecutive instances together and add
 * up mergeCount, which DBIncrement reports. The same state round-trips through a binary stream and
 * through JSON, and each reader clears the dictionary before refilling it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class AssignTechTransaction : TransactionV1
    {
        /// <summary>
        /// Serialize and ToJson do not write this flag, so an instance rebuilt by Deserialize or
        /// fromJson keeps false and raises no notifications in Apply.
        /// </summary>
        bool withEvents = false;

        Dictionary<int, string> assignments = new Dictionary<int, string>();
        /// <summary>
        /// Counts how many transactions have been folded into this one. It starts at 1 and is held
        /// in a byte, which is why CanBeMerged caps the sum at 255.
        /// </summary>
        byte mergeCount = 1;

        public AssignTechTransaction()
        {
        }

        public AssignTechTransaction(int _slot, string _id, bool _withEvents = false)
        {
            // A null or empty id is stored as the literal marker "<empty>", so neither the
            // dictionary nor the stream ever holds null.
            if (string.IsNullOrEmpty(_id))
            {
                _id = "<empty>";
            }

            if (assignments.ContainsKey(_slot))
            {
                assignments[_slot] = _id;
            }
            else
            {
                assignments.Add(_slot, _id);
            }

            withEvents = _withEvents;
        }

        public override int DBIncrement => mergeCount;

        /// <summary>
        /// The field order here is the binary layout: base fields, pair count, each slot and id,
        /// then mergeCount as one byte. Deserialize must read in the same order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(assignments.Count);
            foreach (var kv in assignments)
            {
                _stream.Write(kv.Key);
                _stream.Write(kv.Value);
            }

            _stream.Write(mergeCount);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            int count = _stream.ReadInt();
            assignments.Clear();
            for (var i = 0; i < count; i++)
            {
                int key = _stream.ReadInt();
                string value = _stream.ReadString();
                // Dictionary.Add throws on a repeated slot, so the stream must hold each slot only
                // once, as Serialize produces from a dictionary.
                assignments.Add(key, value);
            }

            mergeCount = _stream.ReadByte();
        }

        public override string ToJson()
        {
            json json = new json(this);
            json.dbi = mergeCount;

            foreach (var kv in assignments)
            {
                jsonData td = new jsonData();
                td.s = kv.Key;
                td.id = kv.Value;
                json.te.Add(td);
            }

            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            // The base fields are restored first and the assignments after. The merge count is
            // read back from dbi.
            fromJson(json);
            mergeCount = (byte)json.dbi;

            assignments.Clear();
            for (var i = 0; i < json.te.Count; i++)
            {
                assignments.Add(json.te[i].s, json.te[i].id);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            AssignTechTransaction other = _other as AssignTechTransaction;
            if (other == null)
                return false;

            // For example, 200 + 55 = 255 still fits a byte and merges, while 200 + 56 = 256 is
            // refused so mergeCount cannot wrap around.
            if (other.mergeCount + this.mergeCount > byte.MaxValue)
                return false;

            return true;
        }

        public override void Merge(TransactionV1 _other)
        {
            AssignTechTransaction other = _other as AssignTechTransaction;
            if (other != null)
            {
                this.mergeCount += other.mergeCount;
                // The other transaction's ids win on shared slots. For example, this {1:"a"}
                // merged with {1:"b", 2:"c"} gives {1:"b", 2:"c"} and mergeCount 2.
                foreach (var kv in other.assignments)
                {
                    if (assignments.ContainsKey(kv.Key))
                    {
                        assignments[kv.Key] = kv.Value;
                    }
                    else
                    {
                        assignments.Add(kv.Key, kv.Value);
                    }
                }
            }
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // Every assignment is written to the ship data before any notification is sent, so
            // listeners see all slots already updated. _reApply is not consulted.
            foreach (var kv in assignments)
            {
                _db.ShipData.techs.AssignTech(kv.Key, kv.Value);
            }

            if (withEvents)
            {
                foreach (var kv in assignments)
                {
                    config.AbilityManager.Instance.NotifyTechAssigned(kv.Key, kv.Value);
                }
            }
        }

        public override void Draw()
        {
        }

        [System.Serializable]
        public class jsonData
        {
            public int s;
            public string id;
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public int dbi;
            public List<jsonData> te = new List<jsonData>();

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
