/*
 * Marks broadcast messages as viewed by id. Several of these transactions can be merged; ids are
 * deduplicated, while the byte dbInc adds up how many transactions were combined. DBIncrement
 * therefore advances the database counter once per original transaction, even when ids collapse.
 * Both the id list and dbInc are stored in binary and JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class ViewBroadcastTransaction : TransactionV1
    {
        private List<string> messages = new List<string>();

        /// <summary>
        /// Number of original transactions this one stands for; 1 until merges add to it.
        /// </summary>
        private byte dbInc = 1;
        public ViewBroadcastTransaction()
        {
        }

        public void AddMessage(string _msgId)
        {
            messages.Add(_msgId);
        }
        
        public override int DBIncrement
        {
            get { return dbInc; }
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(messages.Count);
            foreach (var msg in messages)
            {
                _stream.Write(msg);
            }

            // dbInc is written after the messages, so Deserialize reads it last.
            _stream.Write(dbInc);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            int cnt = _stream.ReadInt();
            messages.Clear();
            for (int i = 0; i < cnt; i++)
            {
                messages.Add(_stream.ReadString());
            }

            dbInc = _stream.ReadByte();
        }

        public override string ToJson()
        {
            json json = new json(this);
            foreach (var m in messages)
            {
                json.me.Add(m);
            }

            json.dbi = dbInc;
            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);
            this.messages.Clear();
            foreach (var m in json.me)
            {
                this.messages.Add(m);
            }

            dbInc = json.dbi;
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            var other = _other as ViewBroadcastTransaction;
            if (other == null)
                return false;

            // Keeps the sum within byte range: 200 + 54 may merge, 200 + 55 is refused.
            return this.dbInc + other.dbInc < 255;
        }

        public override void Merge(TransactionV1 _other)
        {
            var other = _other as ViewBroadcastTransaction;
            if (other != null)
            {
                foreach (var t in other.messages)
                {
                    // Duplicate ids are dropped, but dbInc still grows, so the counter advance
                    // reflects every merged transaction.
                    if (!messages.Contains(t))
                        messages.Add(t);
                }

                dbInc += other.dbInc;
            }
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            foreach (var m in this.messages)
            {
                _db.Messages.broadcast.AddViewed(m);
            }
        }
        
        [Serializable]
        public new class json : TransactionV1Json
        {
            public byte dbi;

            public List<String> me = new List<string>();
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
