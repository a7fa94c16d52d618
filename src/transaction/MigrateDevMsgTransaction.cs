/*
 * Migrates the ids of acknowledged developer messages once. Callers add ids with AddDevMsg, and
 * Apply hands each id to Messages.devMessages.AddMsgId before setting the MF_DEVMSG migration key
 * that blocks further instances. The list goes to the stream as a count followed by the strings,
 * and to JSON as the msg array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class MigrateDevMsgTransaction : TransactionV1
    {
        private List<string> acks = new List<string>();

        public MigrateDevMsgTransaction()
        {
        }

        public void AddDevMsg(string _id)
        {
            // No duplicate check here, so a repeated id is stored and later passed to AddMsgId
            // twice.
            acks.Add(_id);
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(acks.Count);
            foreach (string item in acks)
            {
                _stream.Write(item);
            }
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            int count = _stream.ReadInt();
            // Cleared before reading, so a reused object holds only what the stream contains.
            acks.Clear();
            for (int counter = 0; counter < count; counter++)
            {
                acks.Add(_stream.ReadString());
            }
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.msg.AddRange(acks);
            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);
            
            // Replaces the list with the JSON array. An empty array leaves no ids to apply, though
            // Apply still sets the migration key.
            acks.Clear();
            acks.AddRange(j.msg);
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
            return !_db.Statistics.migration.IsMigrated("MF_DEVMSG");
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            foreach (string item in acks)
            {
                _db.Messages.devMessages.AddMsgId(item);
            }

            _db.Statistics.migration.SetMigrated("MF_DEVMSG");
        }
        [System.Serializable]
        public class json : TransactionV1Json
        {
            public List<string> msg = new List<string>();
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
