/*
 * Awards credits for killed enemies and folds many kills into one transaction. Instances with the
 * same Context can be merged, which sums the enemies, credits, elapsed time and database
 * increment. Apply adds the credits to the inventory and sector statistics, raises the kill
 * counters and reduces temporary boost time by the elapsed time. DBIncrement reports dbInc, so a
 * merged transaction counts as the number of transactions it absorbed.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class KillLevelEnemyTransaction : TransactionV1
    {
        private double amountCredits;
        private Context context;
        private int enemies = 1;
        /// <summary>
        /// Byte counter of how many transactions this one stands for. It starts at 1 and grows only
        /// through Merge.
        /// </summary>
        private byte dbInc = 1;
        private double timeElpased;
        private bool withEvent;

        public KillLevelEnemyTransaction()
        {
        }

        public KillLevelEnemyTransaction(double _amountCreditsCredits, bool _withEvent = false)
        {
            context = Context.Default;
            amountCredits = _amountCreditsCredits;
            enemies = 1;
            withEvent = _withEvent;
        }

        public KillLevelEnemyTransaction(int _enemies, double _amountCreditsCredits, Context _context, bool _withEvent = false)
        {
            context = _context;
            amountCredits = _amountCreditsCredits;
            enemies = _enemies;
            withEvent = _withEvent;
        }

        /// <summary>
        /// Stores the float as a double. The value is serialized, summed on merge, and subtracted
        /// from temporary boost time in Apply.
        /// </summary>
        public void SetTimeElapsed(float _timeElapsed)
        {
            timeElpased = _timeElapsed;
        }
        
        public override int DBIncrement => dbInc;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(amountCredits);
            _stream.Write(enemies);
            // Context is written as one byte, so its enum values double as the saved format.
            _stream.Write((byte) context);
            _stream.Write(dbInc);
            _stream.Write(timeElpased);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            amountCredits = _stream.ReadDouble();
            enemies = _stream.ReadInt();
            context = (Context) _stream.ReadByte();
            dbInc = _stream.ReadByte();
            timeElpased = _stream.ReadDouble();
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.cr = amountCredits;
            j.en = enemies;
            j.c = (byte) context;
            j.dbi = dbInc;
            j.te = timeElpased;
            
            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            amountCredits = j.cr;
            enemies = j.en;
            context = (Context) j.c;
            dbInc = j.dbi;
            timeElpased = j.te;
        }

        /// <summary>
        /// Merging needs the other object to be this type with the same Context, and the summed
        /// dbInc to stay below 255. The byte sum is computed as an int: 200 and 54 give 254 and
        /// merge, while 200 and 55 give 255 and are refused, so dbInc stays within a byte.
        /// </summary>
        public override bool CanBeMerged(TransactionV1 _other)
        {
            KillLevelEnemyTransaction o = _other as KillLevelEnemyTransaction;
            if (o == null)
                return false;
            
            // different context? not allowed
            // (HyperDrive and BaseDrive are different!)
            if (context != o.context)
                return false;

            // ensure db inc stays at max 255
            return (o.dbInc + dbInc) < byte.MaxValue;
        }

        /// <summary>
        /// Relies on CanBeMerged having returned true, which keeps the dbInc sum below 255.
        /// withEvent and context keep this object's values.
        /// </summary>
        public override void Merge(TransactionV1 _other)
        {
            KillLevelEnemyTransaction o = _other as KillLevelEnemyTransaction;
            if (o != null)
            {
                enemies += o.enemies;
                amountCredits += o.amountCredits;
                dbInc += o.dbInc;
                timeElpased += o.timeElpased;
            }
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // always true
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.Inventory.Currencies.Credits += amountCredits;
            _db.Statistics.currencies.Credits.AddSectorValue(amountCredits);
            _db.Statistics.progress.KilledEnemiesInSector += enemies;
            // The lifetime total is a ulong while the sector count is an int, so the same enemies
            // value is cast before it is added here.
            _db.Statistics.kills.enemies += (ulong) enemies;
            _db.ShipData.boosts.ReduceTemporaryBoostTime(timeElpased);

            if (withEvent)
            {
                WalletManager.Instance.NotifyCreditsIncreased(amountCredits);
                GameProgressManager.Instance.NotifySectorProgressChanged();
            }
        }

        public override void Draw()
        {
            // nop
        }

        public enum Context
        {
            Default,
            HyperDrive,
            BountyRush
        }
        [System.Serializable]
        public class json : TransactionV1Json
        {
            public byte dbi;
            public double cr;
            public int en;
            public byte c;
            public double te;

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
