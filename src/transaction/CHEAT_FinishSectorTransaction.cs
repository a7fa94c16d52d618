/*
 * Records a cheat that finishes the current sector, holding an enemy kill count and a credit
 * amount, and carries them through the binary stream format and a JSON form. Serialize and
 * Deserialize work in step: both handle the base class data first, then the same fields in the
 * same order. ToJson and fromJson map those fields onto the short names of the nested json class.
 * The transaction is never merged, its CheckPreConditions always returns false and its Apply does
 * nothing, so the object only carries this data.
 */
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction records finishing the current sector.
        /// </summary>
        public class CHEAT_FinishSectorTransaction : TransactionV1 {
            int killedEnemies;
            double credits;
            bool withEvents;

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public CHEAT_FinishSectorTransaction() {
            }

            /// <summary>
            /// Constructor for creating the record at runtime; the parameterless one leaves all
            /// fields at their defaults until Deserialize or fromJson fills them.
            /// </summary>
            public CHEAT_FinishSectorTransaction(int _killedEnemies, double _credits, bool _withEvents = false) {
                killedEnemies = _killedEnemies;
                credits = _credits;
                withEvents = _withEvents;
            }

            public  override int DBIncrement {
                get {
                    return 1;
                }
            }

            public override void Serialize(DataStream _stream) {
                base.Serialize(_stream);

                // Order matters here: Deserialize reads an int and then a double, so swapping
                // these two writes would misread every stored record of this kind.
                _stream.Write(killedEnemies);
                _stream.Write(credits);
            }

            public override void Deserialize(DataStream _stream) {
                base.Deserialize(_stream);

                killedEnemies = _stream.ReadInt();
                credits = _stream.ReadDouble();
            }

            public override string ToJson() {
                json data = new json(this);
                data.en = killedEnemies;
                data.cr = credits;
                return JsonUtility.ToJson(data);
            }

            public override void fromJson(string _json) {
                json data = JsonUtility.FromJson<json>(_json);
                fromJson(data);
                killedEnemies = data.en;
                credits = data.cr;
            }

            public override bool CanBeMerged(TransactionV1 _other) {
                return false;
            }

            public override void Merge(TransactionV1 _other) {

            }

            public override bool CheckPreConditions(TransactionDB _db) {
                return false;
            }

            public override void Apply(TransactionDB _db, bool _reApply) {
                
            }

            public class json : TransactionV1Json {
                public int en;
                public double cr;

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
