/*
 * Marks a tech entry as seen by id. The id is stored on the binary stream or in JSON and, on
 * Apply, passed to ShipData.markers.MarkTechSeen. There is no precondition and no merging, so each
 * instance is applied on its own.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class MarkTechTransaction : TransactionV1
    {
        private string id;

        public MarkTechTransaction()
        {
        }
        
        public MarkTechTransaction(string _id)
        {
            id = _id;
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            // The id is the only payload after the base data, so Deserialize reads exactly one
            // string after base.Deserialize.
            _stream.Write(id);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            id = _stream.ReadString();
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.id = id;
            
            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            id = j.id;
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            // direct events
            return false;
        }

        public override void Merge(TransactionV1 _other)
        {
            // no mergin
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // Always accepted, so marking an id more than once reaches MarkTechSeen again each
            // time.
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.ShipData.markers.MarkTechSeen(id);
        }

        public override void Draw()
        {
            // nop
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public string id;

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
