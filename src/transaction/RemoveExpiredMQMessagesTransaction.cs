/*
 * Asks the database's message queue to remove every entry before an int cutoff. It has no
 * precondition, and Apply does nothing but pass that cutoff to RemoveAllBefore.
 */
namespace aldetor.transaction
{
    using UnityEngine;
    using System;

    public class RemoveExpiredMQMessagesTransaction : TransactionV1
    {
        /// <summary>
        /// The cutoff handed to RemoveAllBefore; it is stored as-is with no date conversion, so the
        /// stream and JSON copies hold the same number.
        /// </summary>
        int time;

        public RemoveExpiredMQMessagesTransaction() { }

        public RemoveExpiredMQMessagesTransaction(int _time)
        {
            time = _time;
        }

        public override int DBIncrement { get { return 1; } }



        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(time);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            time = _stream.ReadInt();
        }

        public override string ToJson()
        {
            json _json = new json(this);
            _json.time = time;
            return JsonUtility.ToJson(_json);
        }

        public override void fromJson(string _json)
        {
            json _data = JsonUtility.FromJson<json>(_json);
            fromJson(_data);
            time = _data.time;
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
            // Always accepted; Apply runs whatever the message queue currently holds.
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reapply)
        {
            _db.MQMessages.RemoveAllBefore(time);
        }

        public override void Draw()
        {

        }

        [Serializable]
        public new class json : TransactionV1Json
        {
            public int time;

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
