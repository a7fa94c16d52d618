/*
 * Marks an achievement rank as seen. It stores an achievement id and rank and, on Apply, records
 * that rank in the achievement statistics. It is always accepted and never merged, and it saves
 * the rank as an int both on the binary stream and in JSON.
 */
using aldetor.config;
using UnityEngine;

namespace aldetor.transaction
{
    public class MarkAchievementTransaction : TransactionV1
    {
        private string achievementId;
        private AchievementRank rank;

        public MarkAchievementTransaction()
        {
        }

        public MarkAchievementTransaction(string _achievementId, AchievementRank _rank)
        {
            achievementId = _achievementId;
            rank = _rank;
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(achievementId);
            // Rank is saved as its int value, and Apply passes that same int, so renumbering
            // AchievementRank changes what stored data means.
            _stream.Write((int)rank);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            achievementId = _stream.ReadString();
            rank = (AchievementRank)_stream.ReadInt();
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.id = achievementId;
            j.ra = (int) rank;
            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            achievementId = j.id;
            rank = (AchievementRank) j.ra;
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
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // Every instance is applied on its own. What happens when the stored rank is lower
            // than one already seen depends on SetSeenRank.
            _db.Statistics.achievements.SetSeenRank(achievementId, (int)rank);
        }

        public class json : TransactionV1Json
        {
            public string id;
            public int ra;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
