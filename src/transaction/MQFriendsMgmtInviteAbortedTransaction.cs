/*
 * Carries a user id and a message id. On apply it clears both the incoming invite and the friend
 * entry for that user and then records the message id with AddMsgId. Its code matches the
 * friendship-canceled transaction: same fields, same DataStream and JSON layouts, same effects.
 * Only the class name tells the two apart.
 */
using UnityEngine;

namespace aldetor.transaction {
    public class MQFriendsMgmtInviteAbortedTransaction : TransactionV1 {
        private string userId;
        private string messageId;

        public MQFriendsMgmtInviteAbortedTransaction() {
        }
        
        public MQFriendsMgmtInviteAbortedTransaction(string _userId, string _messageId) {
            this.userId = _userId;
            this.messageId = _messageId;
        }
        
        public override int DBIncrement => 1;

        /// <summary>
        /// Order is base fields, userId, messageId. Deserialize relies on this exact sequence
        /// because the stream carries no field names.
        /// </summary>
        public override void Serialize(DataStream _stream) {
            base.Serialize(_stream);
            _stream.Write(userId);
            _stream.Write(messageId);
        }

        public override void Deserialize(DataStream _stream) {
            base.Deserialize(_stream);
            userId = _stream.ReadString();
            messageId = _stream.ReadString();
        }

        [System.Serializable]
        public class json : TransactionV1Json {
            public string id;
            public string msg;
            public json(TransactionV1 _transaction) : base(_transaction) {
            }
        }
        
        public override string ToJson() {
            return JsonUtility.ToJson(new json(this) {
                id = userId,
                msg = messageId
            });
        }

        /// <summary>
        /// The overload taking the parsed json object restores the shared transaction fields, and
        /// the two strings are then copied from the short keys id and msg.
        /// </summary>
        public override void fromJson(string _json) {
            json js = JsonUtility.FromJson<json>(_json);
            fromJson(js);
            
            this.userId = js.id;
            this.messageId = js.msg;
        }

        public override bool CanBeMerged(TransactionV1 _other) {
            return false;
        }

        public override void Merge(TransactionV1 _other) {
        }

        public override bool CheckPreConditions(TransactionDB _db) {
            return true;
        }

        /// <summary>
        /// Apply does not test whether an invite or friendship exists before the removals.
        /// CheckPreConditions returns true, so the calls run on every apply, and _reapply changes
        /// nothing.
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reapply) {
            _db.Inventory.friends.RemoveIncomingInvite(userId);
            _db.Inventory.friends.RemoveFriend(userId);
            
            _db.MQMessages.AddMsgId(messageId);
        }

        public override void Draw() {
            
        }
    }
}
