/*
 * Records a cheat that resets one event's progress, holding the event id and the moment of the
 * reset. The binary form writes both after the base class data, and Deserialize reads them back in
 * the same order. The JSON form keeps the id under id and the time as Unix time in an int field.
 * It is never merged, its CheckPreConditions always returns false and Apply has no body, so the
 * object only stores and moves this data.
 */
using System;
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction records resetting the progress of an event.
        /// </summary>
        public class CHEAT_ResetEventProgressTransaction : TransactionV1 {
            string eventId;
            DateTime timestamp;

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public CHEAT_ResetEventProgressTransaction() {
            }

            public CHEAT_ResetEventProgressTransaction(string _eventId, DateTime _timestamp) {
                eventId = _eventId;
                timestamp = _timestamp;
            }

            public  override int DBIncrement {
                get {
                    return 1;
                }
            }

            public override void Serialize(DataStream _stream) {
                base.Serialize(_stream);

                _stream.Write(eventId);
                _stream.Write(timestamp);
            }

            public override void Deserialize(DataStream _stream) {
                base.Deserialize(_stream);

                eventId = _stream.ReadString();
                // Read back with the DateTime reader, which pairs with the DateTime overload of
                // Write used in Serialize.
                timestamp = _stream.ReadDateTime();
            }

            public override string ToJson() {
                json data = new json(this);
                data.id = eventId;
                data.time = DateTimeUtil.ToUnixtime(timestamp);
            return JsonUtility.ToJson(data);
            }

            public override void fromJson(string _json) {
                json data = JsonUtility.FromJson<json>(_json);
                fromJson(data);
                eventId = data.id;
                // Turns the Unix time written by ToJson back into a DateTime, so the two JSON
                // methods must keep using the same DateTimeUtil pair.
                timestamp = DateTimeUtil.FromUnixtime(data.time);
            }

            public override bool CanBeMerged(TransactionV1 _other) {
                return false;
            }

            public override void Merge(TransactionV1 _other) {
                
            }

            public override bool CheckPreConditions(TransactionDB _db) {
                return false;
            }

            public override void Apply(TransactionDB _db, bool _reapply) {
            }

            public class json : TransactionV1Json  {
                public string id;
                public int time;

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
