/*
 * Marks a ship part at a given tier as seen. The id and tier travel through the binary stream or
 * JSON and are handed to ShipData.markers.MarkShipPartSeen on Apply. It always passes its
 * precondition, and each instance is applied separately.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class MarkShipPartTransaction : TransactionV1
    {
        private string id;
        /// <summary>
        /// Stored as a plain int in both forms and passed unchanged to MarkShipPartSeen together
        /// with id.
        /// </summary>
        private int tier;
        
        public MarkShipPartTransaction()
        {
        }

        public MarkShipPartTransaction(string _id, int _tier)
        {
            id = _id;
            tier = _tier;
        }
        
        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            // Base data is written first, and Deserialize reads in the same order: base, id, tier.
            // A mismatch would shift every later value.
            base.Serialize(_stream);
            _stream.Write(id);
            _stream.Write(tier);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            id = _stream.ReadString();
            tier = _stream.ReadInt();
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.id = id;
            j.t = tier;

            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            // Restores the base fields from the JSON's shared part before id and tier are copied.
            fromJson(j);

            id = j.id;
            tier = j.t;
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
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // just mark seen
            _db.ShipData.markers.MarkShipPartSeen(id, tier);
        }

        public override void Draw()
        {
            // nop
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public string id;
            public int t;

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
