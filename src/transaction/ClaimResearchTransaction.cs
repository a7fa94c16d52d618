/*
 * Claims a finished research in the named timer category and raises that research's tech-tree
 * level by one. CheckPreConditions approves only when three things hold: the category has a timer
 * entry, no time is left on it at the recorded timestamp, and the entry's id is the one being
 * claimed. Apply then clears the timer and adds the level. Category, id and timestamp travel in
 * the binary stream in that order, and in JSON as ca, id and Unix time.
 */
using System;
using aldetor.transaction;
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction claims a finished research.
        /// </summary>
        public class ClaimResearchTransaction : TransactionV1 {
            string category;
            string id;
            DateTime timestamp;

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public ClaimResearchTransaction() {
            }

            public ClaimResearchTransaction(string _category, string _id, DateTime _timestap) {
                category = _category;
                id = _id;
                timestamp = _timestap;
            }

            public  override int DBIncrement {
                get {
                    return 1;
                }
            }

            public override void Serialize(DataStream _stream) {
                base.Serialize(_stream);

                _stream.Write(category);
                _stream.Write(id);
                _stream.Write(timestamp);
            }

            public override void Deserialize(DataStream _stream) {
                base.Deserialize(_stream);

                category = _stream.ReadString();
                id = _stream.ReadString();
                timestamp = _stream.ReadDateTime();
            }

            public override string ToJson() {
                json data = new json(this);
                data.ca = category;
                data.id = id;
                data.time = DateTimeUtil.ToUnixtime(timestamp);
            return JsonUtility.ToJson(data);
            }

            public override void fromJson(string _json) {
                json data = JsonUtility.FromJson<json>(_json);
                fromJson(data);
                category = data.ca;
                id = data.id;
                timestamp = DateTimeUtil.FromUnixtime(data.time);
            }

            public override bool CanBeMerged(TransactionV1 _other) {
                return false;
            }

            public override void Merge(TransactionV1 _other) {
                
            }

            public override bool CheckPreConditions(TransactionDB _db) {
                // With no entry there is nothing to claim, and GetTimeLeft and GetId are never
                // reached.
                if(!_db.Statistics.timers.HasEntry(category)) {
                    return false;
                }

                TimeSpan left = _db.Statistics.timers.GetTimeLeft(category, timestamp);
                string itemId = _db.Statistics.timers.GetId(category);

                // Example: a timer ending at 12:00, checked with a timestamp of 12:00:05, leaves
                // -5 seconds and passes if the stored id equals id; checked at 11:59, it leaves 60
                // seconds and fails.
                return left.TotalSeconds <= 0.0d && id == itemId;
            }

            public override void Apply(TransactionDB _db, bool _reapply) {

                // Apply checks nothing itself and ignores _reapply, so it relies on
                // CheckPreConditions having passed first.
                _db.Statistics.timers.ClearEntry(category);
                _db.ShipData.techtree.AddLevel(id, 1);
            }

            public class json : TransactionV1Json  {
                public string ca;
                public string id;
                public int time;

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
