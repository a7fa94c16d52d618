/*
 * Carries an opaque payload string through the transaction stream without changing any database
 * section. Apply does nothing, but DBIncrement is 1, so applying it still advances the database
 * counter. The payload is stored in both the binary and the JSON form, and these transactions are
 * never merged.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class UserBehaviourTransaction : TransactionV1
    {
        string payload;
        public UserBehaviourTransaction()
        {
            
        }

        public UserBehaviourTransaction(string _payload)
        {
            payload = _payload;
        }
        public override int DBIncrement
        {
            get { return 1; }
        }
        
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            // Only the payload follows the base fields; Deserialize reads it back in the same
            // position.
            _stream.Write(payload);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            payload = _stream.ReadString();
        }

        public override string ToJson()
        {
            return JsonUtility.ToJson(new json(this)
            {
                pa = payload
            });
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);
            payload = json.pa;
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
            // Always applicable, as Apply touches no state that could be missing.
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reapply)
        {
        }
        

        public new class json : TransactionV1Json
        {
            public string pa;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
