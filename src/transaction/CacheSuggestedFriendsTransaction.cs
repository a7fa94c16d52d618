/*
 * Stores a cached list of suggested friend ids together with a day-based time, and writes both
 * into the friends inventory on apply. It never merges, always passes its precondition and
 * round-trips through binary and JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class CacheSuggestedFriendsTransaction : TransactionV1
    {
        DateTime time;
        List<string> friends = new List<string>();

        public CacheSuggestedFriendsTransaction()
        {
        }

        public CacheSuggestedFriendsTransaction(DateTime _timestamp, List<string> _friends)
        {
            // The timestamp is passed through util.DateTimeUtil.GetDayDateTime before storage, so
            // the stored time is what that helper returns rather than the caller's raw time.
            time = util.DateTimeUtil.GetDayDateTime(_timestamp);
            // The caller's list itself is kept, not a copy, so later changes to that list show up
            // in this transaction's state.
            friends = _friends;
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(time);
            _stream.Write(friends.Count);
            // The count is written before the ids so that Deserialize knows how many strings to
            // read.
            for(var i = 0; i < friends.Count; i++)
            {
                _stream.Write(friends[i]);
            }
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            time = _stream.ReadDateTime();
            int count = _stream.ReadInt();
            friends.Clear();
            for(var i = 0; i < count; i++)
            {
                friends.Add(_stream.ReadString());
            }
        }

        public override string ToJson()
        {
            json json = new json(this);
            json.time = util.DateTimeUtil.ToUnixtime(time);
            // JSON carries the time as a Unix time int, and the ids list is shared with the json
            // object for serialization.
            json.ids = friends;
            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);
            time = util.DateTimeUtil.FromUnixtime(json.time);
            friends = json.ids;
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
            // Hands the day and the full id list to the suggested-friends cache in one call.
            _db.Inventory.friends.suggested.Update(time, friends);
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public int time;
            public List<string> ids = new List<string>();

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
