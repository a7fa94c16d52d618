/*
 * Copies the daily raffle state into Statistics.dailyRaffle as a one-time migration guarded by the
 * DAILY_RAFFLE key. The state is the last day, the current month and the count of rewards taken.
 * All three values are given to the constructor. They are saved as two DateTimes and an int on the
 * stream, or as three ints in JSON, and the transaction refuses to run once the key is set.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class MigrateDailyRaffleTransaction : TransactionV1
    {
        private DateTime lastDay;
        private DateTime currentMonth;
        private int rewardsTaken;

        public MigrateDailyRaffleTransaction()
        {
        }

        public MigrateDailyRaffleTransaction(DateTime _lastDay, DateTime _currentMonth, int _rewardsTaken)
        {
            lastDay = _lastDay;
            currentMonth = _currentMonth;
            rewardsTaken = _rewardsTaken;
        }

        public override int DBIncrement
        {
            get { return 1; }
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(lastDay);
            _stream.Write(currentMonth);
            _stream.Write(rewardsTaken);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            lastDay = _stream.ReadDateTime();
            currentMonth = _stream.ReadDateTime();
            rewardsTaken = _stream.ReadInt();
        }

        public override string ToJson()
        {
            json j = new json(this);
            // Both dates become whole seconds since 1970-01-01. Example: 1970-02-01 gives 2678400,
            // and sub-second parts are dropped.
            j.ld = (int)lastDay.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            j.cm = (int)currentMonth.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            j.rt = rewardsTaken;

            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            // Both dates are rebuilt from the same base, so values written by ToJson come back
            // exact to the second.
            lastDay = new DateTime(1970, 1, 1).AddSeconds(j.ld);
            currentMonth = new DateTime(1970, 1, 1).AddSeconds(j.cm);
            rewardsTaken = j.rt;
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
            return !_db.Statistics.migration.IsMigrated("DAILY_RAFFLE");
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.Statistics.dailyRaffle.LastDay = lastDay;
            _db.Statistics.dailyRaffle.CurrentMonth = currentMonth;
            _db.Statistics.dailyRaffle.RewardsTaken = rewardsTaken;

            // Marked after the three fields are set, so another instance is rejected by
            // CheckPreConditions.
            _db.Statistics.migration.SetMigrated("DAILY_RAFFLE");
        }

        public class json : TransactionV1Json
        {
            public int ld;
            public int cm;
            public int rt;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
