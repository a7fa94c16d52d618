/*
 * Records that the player sent an invite to a user id. On Apply it adds an outgoing invite stamped
 * with serverTime and increments the invite counter for localTime. Both times pass through
 * DateTimeUtil.GetDayDateTime only in the constructor, so the stream and JSON paths store and
 * restore the values already converted. Each invite is its own transaction and is always accepted.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class InviteFriendTransaction : TransactionV1
    {
        private string userId;
        private DateTime serverTime;
        private DateTime localTime;

        public InviteFriendTransaction()
        {
        }
        
        public InviteFriendTransaction(string _userId, DateTime _serverTime, DateTime _localTime)
        {
            userId = _userId;
            // Converted once here. Deserialize and fromJson take the stored value as it is and do
            // not convert it again.
            serverTime = util.DateTimeUtil.GetDayDateTime(_serverTime);
            localTime = util.DateTimeUtil.GetDayDateTime(_localTime);
        }
        
        public override int DBIncrement
        {
            get { return 1; }
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(userId);
            _stream.Write(serverTime);
            _stream.Write(localTime);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            userId = _stream.ReadString();
            serverTime = _stream.ReadDateTime();
            localTime = _stream.ReadDateTime();
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.id = userId;
            // JSON holds both times as int Unix time through DateTimeUtil, and fromJson turns them
            // back with FromUnixtime.
            j.time = util.DateTimeUtil.ToUnixtime(serverTime);
            j.ltime = util.DateTimeUtil.ToUnixtime(localTime);
            
            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            userId = j.id;
            serverTime = util.DateTimeUtil.FromUnixtime(j.time);
            localTime = util.DateTimeUtil.FromUnixtime(j.ltime);
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            // direct events, do not allow mergin
            return false;
        }

        public override void Merge(TransactionV1 _other)
        {
            // no mergin
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // Always accepted, so a repeated invite to the same id is applied again.
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reapply)
        {
            // serverTime goes with the invite record while localTime drives the per-day counter,
            // so when the two clocks differ they can fall on different days.
            _db.Inventory.friends.AddOutgoingInvite(userId, serverTime);
            _db.Inventory.friends.inviteCount.IncCount(localTime);
        }

        public override void Draw()
        {
        }

        public class json : TransactionV1Json
        {
            public string id;
            public int time;
            public int ltime;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
