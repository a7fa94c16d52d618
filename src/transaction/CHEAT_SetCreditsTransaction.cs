/*
 * Records a cheat that sets the wallet's credits to a given amount, stored as a double. Serialize
 * appends the amount after the base data and Deserialize reads it with ReadDouble, so both sides
 * must keep the double type. ToJson and fromJson carry the amount in the co field of the nested
 * Serializable json class. Merging is refused, CheckPreConditions always returns false, and Apply
 * and Draw have empty bodies.
 */
using System;
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction records setting the credits of the wallet.
        /// </summary>
        public class CHEAT_SetCreditsTransaction : TransactionV1 {
            double amount;
            bool withEvent;

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public CHEAT_SetCreditsTransaction() {
            }

            /// <summary>
            /// _withEvent defaults to false, so a caller passing only an amount gets a record with
            /// that flag unset.
            /// </summary>
            public CHEAT_SetCreditsTransaction(double _amount, bool _withEvent = false) {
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

                // Must stay ReadDouble, because Serialize wrote a double; reading any other width
                // would shift whatever follows in the stream.
                amount = _stream.ReadDouble();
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
                public double co;

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
