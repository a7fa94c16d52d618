/*
 * A developer message that reports its DevMsgType, applies itself to a transaction, and reads and
 * writes JSON.
 */
using UnityEngine;

namespace aldetor.DevMsg
{
    public interface IDevMsg
    {
        DevMsgType Type { get; }

        void Apply(transaction.DevMsgTransaction_v3 _transaction);

        void FromJson(string _json);

        string GetJson();
    }
}
