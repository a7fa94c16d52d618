/*
 * Moves player context into the transaction database once: install version, A/B group, name and
 * rating-prompt state. Callers set the data with SetVersionData and SetRatingData before storing
 * the transaction. Apply copies everything into Statistics.meta and Statistics.rating and marks
 * the migration key CTX, after which CheckPreConditions rejects further instances. The binary and
 * JSON forms carry the same six fields, with the rating time stored as a DateTime on the stream
 * and as int seconds since 1970-01-01 in JSON.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class MigrateContextTransaction : TransactionV1
    {
        private string installVersion;
        private string abGroup;
        private string name;
        private DateTime ratingTimestamp;
        private bool ratingAnswered;
        private int ratingCount;

        public MigrateContextTransaction()
        {
        }

        /// <summary>
        /// Null or empty inputs get defaults, so values set through this method are never empty.
        /// Example: an empty name becomes Player.
        /// </summary>
        public void SetVersionData(string _installVersion, string _abGroup, string _name)
        {
            if (string.IsNullOrEmpty(_installVersion))
                _installVersion = "<UNKNOWN>";
            if (string.IsNullOrEmpty(_abGroup))
                _abGroup = "default";
            if (string.IsNullOrEmpty(_name))
                _name = "Player";

            installVersion = _installVersion;
            abGroup = _abGroup;
            name = _name;
        }

        public void SetRatingData(DateTime _ts, int _count, bool _answered)
        {
            ratingTimestamp = _ts;
            ratingCount = _count;
            ratingAnswered = _answered;
        }
        
        public override int DBIncrement
        {
            get { return 1; }
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(installVersion);
            _stream.Write(abGroup);
            _stream.Write(name);
            _stream.Write(ratingTimestamp);
            _stream.Write(ratingAnswered);
            _stream.Write(ratingCount);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            installVersion = _stream.ReadString();
            abGroup = _stream.ReadString();
            name = _stream.ReadString();
            ratingTimestamp = _stream.ReadDateTime();
            ratingAnswered = _stream.ReadBool();
            ratingCount = _stream.ReadInt();
        }

        public override string ToJson()
        {
            json j = new json(this);

            j.iv = installVersion;
            j.ab = abGroup;
            j.na = name;
            j.ra = ratingAnswered;
            j.rc = ratingCount;
            // Whole seconds only. Example: 1970-01-01 00:01:30 gives 90, and any fraction is cut
            // by the cast.
            j.rts = (int)ratingTimestamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            installVersion = j.iv;
            abGroup = j.ab;
            name = j.na;
            ratingAnswered = j.ra;
            ratingCount = j.rc;
            // Rebuilt from the same 1970-01-01 base used in ToJson, so only the sub-second part is
            // lost.
            ratingTimestamp = new DateTime(1970, 1, 1).AddSeconds(j.rts);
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
            return !_db.Statistics.migration.IsMigrated("CTX");
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.Statistics.meta.InstallVersion = installVersion;
            _db.Statistics.meta.ABGroup = abGroup;
            _db.Statistics.meta.Name = name;
            
            _db.Statistics.rating.Timestamp = ratingTimestamp;
            _db.Statistics.rating.Count = ratingCount;
            
            // Only a yes or no flag is migrated, so an answered state maps to Yes and anything
            // else to NoAnswer. No other RatingResult value can come from here.
            if (ratingAnswered)
                _db.Statistics.rating.Answer = ui.RatingPopupScreen.RatingResult.Yes;
            else
                _db.Statistics.rating.Answer = ui.RatingPopupScreen.RatingResult.NoAnswer;

            // Set last, after all fields are written, so the CTX key follows the complete set of
            // values.
            _db.Statistics.migration.SetMigrated("CTX");
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public string iv;
            public string ab;
            public string na;
            public int rts;
            public int rc;
            public bool ra;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
