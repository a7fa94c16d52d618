/*
 * Carries sector progress into the transaction database once: current sector, highest sector,
 * enemies killed in the current sector, and dimension. The constructor makes the highest sector at
 * least the current one. Apply writes all four values to Statistics.progress and sets the PROG
 * migration key, after which CheckPreConditions rejects further instances. The stream and JSON
 * forms both store the four ints in the same order.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class MigrateProgressTransaction : TransactionV1
    {
        private int sector;
        private int highestSector;
        private int killedEnemiesInSector;
        private int dimension;

        public MigrateProgressTransaction()
        {
        }

        public MigrateProgressTransaction(int _sector, int _highestSector, int _killedEnemies, int _dimension)
        {
            sector = _sector;
            // Uses the sector field assigned just above. Example: sector 5 with _highestSector 3
            // stores 5, while sector 3 with _highestSector 7 keeps 7.
            highestSector = Mathf.Max(_highestSector, sector);
            killedEnemiesInSector = _killedEnemies;
            dimension = _dimension;
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(sector);
            _stream.Write(highestSector);
            _stream.Write(killedEnemiesInSector);
            _stream.Write(dimension);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            // Read back as stored, with no clamping, so the highest-sector rule holds only for
            // data first built by the constructor.
            sector = _stream.ReadInt();
            highestSector = _stream.ReadInt();
            killedEnemiesInSector = _stream.ReadInt();
            dimension = _stream.ReadInt();
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.se = sector;
            j.hs = highestSector;
            j.ke = killedEnemiesInSector;
            j.di = dimension;

            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            sector = j.se;
            highestSector = j.hs;
            killedEnemiesInSector = j.ke;
            dimension = j.di;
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
            return !_db.Statistics.migration.IsMigrated("PROG");
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // Overwrites whatever progress the database held, including the kill count for the
            // sector.
            _db.Statistics.progress.SetSector(sector);
            _db.Statistics.progress.SetHighestSector(highestSector);
            _db.Statistics.progress.KilledEnemiesInSector = killedEnemiesInSector;
            _db.Statistics.progress.Dimension = dimension;
            
            // Set last, so the PROG key is written only after all four values.
            _db.Statistics.migration.SetMigrated("PROG");
        }

        public override void Draw()
        {
            // nop
        }

        public class json : TransactionV1Json
        {
            public int se;
            public int hs;
            public int ke;
            public int di;

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
