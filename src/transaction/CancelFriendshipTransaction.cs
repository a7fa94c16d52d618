/*
 * Removes a user from both the outgoing invites and the friends list, then counts the deletion
 * against the day derived from the local time. Nothing is checked beforehand and the transaction
 * never merges, so each cancellation adds one database increment and one deletion count.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class CancelFriendshipTransaction : TransactionV1
    {
        string userId;
        DateTime localTime;

        public CancelFriendshipTransaction()
        {

        }

        public CancelFriendshipTransaction(string _userId, DateTime _localTime)
        {
            userId = _userId;
            // Stored as the value GetDayDateTime returns, which is the key later passed to
            // deleteCount.
            localTime = util.DateTimeUtil.GetDayDateTime(_localTime);
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(userId);
            _stream.Write(localTime);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            userId = _stream.ReadString();
            localTime = _stream.ReadDateTime();
        }

        public override string ToJson()
        {
            json json = new json(this);
            json.id = userId;
            // JSON keeps the time as a Unix time int, while the binary stream writes the DateTime.
            json.ltime = util.DateTimeUtil.ToUnixtime(localTime);
            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);
            userId = json.id;
            localTime = util.DateTimeUtil.FromUnixtime(json.ltime);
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

        public override void Apply(TransactionDB _db, bool _reapply)
        {
            // Both removals always run, so one call covers a pending invite and an existing
            // friendship alike.
            _db.Inventory.friends.RemoveOutgoingInvite(userId);
            _db.Inventory.friends.RemoveFriend(userId);
            _db.Inventory.friends.deleteCount.IncCount(localTime);
        }

        public override void Draw()
        {
        }

        public class json : TransactionV1Json
        {
            public string id;
            public int ltime;

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
