/*
 * Records a cheat that sets the wallet's crystals to a whole-number amount. Unlike the credit and
 * dark matter records, it keeps the amount as an int. Serialize writes that int right after the
 * base data, and Deserialize reads it back with ReadInt. The JSON form stores the same int in co
 * of the nested Serializable json class. It is never merged, CheckPreConditions always returns
 * false, and Apply and Draw do nothing.
 */
using System;
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction records setting the crystals of the wallet.
        /// </summary>
        public class CHEAT_SetCrystalsTransaction : TransactionV1 {
            int amount;
            bool withEvent;

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public CHEAT_SetCrystalsTransaction() {
            }

            /// <summary>
            /// Stores the target amount and the flag; the parameterless constructor instead relies
            /// on Deserialize or fromJson to fill the fields.
            /// </summary>
            public CHEAT_SetCrystalsTransaction(int _amount, bool _withEvent = false) {
                amount = _amount;
                withEvent = _withEvent;
            }

            public  override int DBIncrement {
                get {
                    return 1;
                }
            }

            public override void Serialize(DataStream _stream) {
                base.Serialize(_stream);

                _stream.Write(amount);
            }

            public override void Deserialize(DataStream _stream) {
                base.Deserialize(_stream);

                // ReadInt pairs with the int overload of Write in Serialize, so changing the field
                // to another type means changing both lines together.
                amount = _stream.ReadInt();
            }

            public override string ToJson() {
                json data = new json(this);
                data.co = amount;
                return JsonUtility.ToJson(data);
            }

            public override void fromJson(string _json) {
                json data = JsonUtility.FromJson<json>(_json);
                fromJson(data);
                amount = data.co;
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

            public override void Draw() {
                
            }

            [Serializable]
            public class json : TransactionV1Json {
                public int co;

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
