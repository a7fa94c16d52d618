// Stand-in for the game's backend: one uploaded transaction, its header (TransactionV1Json: cmd, db, ts, gv, gh) and
// the JSON text as the game sent it.
namespace Server
{
    public class StoredTransaction
    {
        public int Cmd;
        public ulong Db;

        /// <summary>
        /// UTC ticks of the device clock when the transaction was made.
        /// </summary>
        public long Ts;
        public string GameVersion;
        public string GameHash;
        public string Json;
    }
}
