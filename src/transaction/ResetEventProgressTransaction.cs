/*
 * Resets the stored progress of one event, identified by an id string, at a given time. The
 * precondition and Apply hand the same id and timestamp to the database's event progress, which
 * decides whether a reset is allowed and then performs it. The stream keeps the DateTime, while
 * JSON holds it as an int Unix time through the ToUnixtime and FromUnixtime extensions.
 */
namespace aldetor.transaction
{
    using aldetor.tracking;
    using aldetor.util;
    using System;
    using UnityEngine;

    public class ResetEventProgressTransaction : TransactionV1
    {
        private string eventId;
        private DateTime timestamp;

        public ResetEventProgressTransaction() { }

        public ResetEventProgressTransaction(string _id, DateTime _timestamp)
        {
            eventId = _id;
            timestamp = _timestamp;
        }

        public override int DBIncrement { get { return 1; } }


        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(eventId);
            _stream.Write(timestamp);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            eventId = _stream.ReadString();
            // Must read the id and then the timestamp, matching the write order in Serialize.
            timestamp = _stream.ReadDateTime();
        }

        public override string ToJson()
        {
            var json = new Json(this);
            json.id = eventId;
            json.time = timestamp.ToUnixtime();
            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            var json = JsonUtility.FromJson<Json>(_json);
            fromJson(json);
            eventId = json.id;
            timestamp = json.time.FromUnixtime();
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
            // The decision is left to CanResetProgress; Apply then uses these same two values for
            // the reset.
            return _db.Statistics.eventProgress.CanResetProgress(this.eventId, this.timestamp);
        }

        public override void Apply(TransactionDB _db, bool _reapply)
        {
            _db.Statistics.eventProgress.ResetProgress(this.eventId, this.timestamp);
        }

        public new class Json : TransactionV1Json
        {
            public string id;
            public int time;

            public Json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
