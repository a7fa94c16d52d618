/*
 * Records uses of techs by id, each entry with a timestamp, and on Apply increments a per-id usage
 * statistic once per entry. Several such transactions can be merged into one. Because DBIncrement
 * equals the entry count, a merged transaction advances the database counter as far as the
 * separate ones would have. Entries round-trip through a binary stream and through JSON, where
 * timestamps become whole seconds since 1970-01-01.
 */
using System;
using System.Collections.Generic;
using aldetor.config;

namespace aldetor.transaction
{
    public class UseTechTransaction : TransactionV1
    {
        public class TechEntry
        {
            public DateTime timestamp;
            public string id;
        }

        /// <summary>
        /// Starts empty for the parameterless constructor; until filled by Deserialize, fromJson or
        /// Merge, DBIncrement is 0.
        /// </summary>
        private List<TechEntry> usedTechs = new List<TechEntry>();
        /// <summary>
        /// Not serialized and not taken over by Merge; only this instance's own value decides
        /// notification.
        /// </summary>
        private bool withEvents;
        public UseTechTransaction()
        {
        }

        public UseTechTransaction(string _id, DateTime _timestamp, bool _withEvents)
        {
            TechEntry entry = new TechEntry();
            entry.timestamp = _timestamp;
            entry.id = _id;
            
            usedTechs.Add(entry);
            withEvents = _withEvents;
        }

        public override int DBIncrement
        {
            // Two merged single-entry transactions give 2, the same advance two separate applies
            // would make.
            get { return usedTechs.Count; }
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            // Count first, then one timestamp and id pair per entry, in list order.
            _stream.Write(usedTechs.Count);
            for (int i = 0; i < usedTechs.Count; i++)
            {
                _stream.Write(usedTechs[i].timestamp);
                _stream.Write(usedTechs[i].id);
            }
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            int cnt = _stream.ReadInt();
            // Cleared first, so deserializing into a used instance does not keep old entries.
            usedTechs.Clear();
            for (int i = 0; i < cnt; i++)
            {
                TechEntry entry = new TechEntry();
                entry.timestamp = _stream.ReadDateTime();
                entry.id = _stream.ReadString();
                usedTechs.Add(entry);
            }
        }

        [Serializable]
        public class jsonData
        {
            public string id;
            /// <summary>
            /// Whole seconds since 1970-01-01.
            /// </summary>
            public int ts;
        }

        [Serializable]
        public new class json : TransactionV1Json
        {
            public List<jsonData> te = new List<jsonData>();

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
        
        public override string ToJson()
        {
            json j = new json(this);

            for (int i = 0; i < usedTechs.Count; i++)
            {
                jsonData data = new jsonData();
                // The int cast drops sub-second parts, so a round trip through JSON loses them.
                data.ts =( int) usedTechs[i].timestamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                data.id = usedTechs[i].id;
                j.te.Add(data);
            }

            return UnityEngine.JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json json = UnityEngine.JsonUtility.FromJson<json>(_json);
            fromJson(json);
            usedTechs.Clear();
            for (int i = 0; i < json.te.Count; i++)
            {
                jsonData data = json.te[i];
                TechEntry entry = new TechEntry();
                // Rebuilds the timestamp from the seconds count.
                entry.timestamp = new DateTime(1970, 1, 1).AddSeconds(data.ts);
                entry.id = data.id;
                usedTechs.Add(entry);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            UseTechTransaction other = _other as UseTechTransaction;
            if (other == null)
            {
                return false;
            }

            // The combined count must stay below 255: 200 + 54 entries may merge, 200 + 55 may
            // not.
            return other.usedTechs.Count + usedTechs.Count < 255;
        }

        public override void Merge(TransactionV1 _other)
        {
            UseTechTransaction other = _other as UseTechTransaction;
            if (other != null)
            {
                // The other transaction's entries are appended as they are; duplicate ids stay,
                // and each counts separately in Apply.
                usedTechs.AddRange(other.usedTechs);
            }
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            for (int i = 0; i < usedTechs.Count; i++)
            {
                // An id listed twice is incremented twice.
                _db.Statistics.techsUsed.IncUsedTech(usedTechs[i].id,1);
            }

            if (withEvents)
            {
                AbilityManager.Instance.NotifyTechUsed();
            }
        }

        public override void Draw()
        {
            
        }
    }
}
