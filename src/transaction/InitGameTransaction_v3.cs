/*
 * Records the first transaction of a new game. It captures the version, A/B group, platform and
 * install referrer, and saves them either to a binary stream or as JSON. On Apply it writes the
 * install metadata and, for version 1, grants a starter kit. It runs only against an empty
 * transaction database and never merges, so it is applied once. Both saved forms write the base
 * data first and then the four fields, and each reader must read them back in that same order.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class InitGameTransaction_v3 : TransactionV1
    {
        /// <summary>
        /// Selects the starter setup in Apply. Only the value 1 grants the sector, dimension,
        /// upgrades and repair kits; any other value just writes the metadata.
        /// </summary>
        private int version;
        private string abGroup;
        private string installReferrer;
        private string platform;

        public InitGameTransaction_v3()
        {
        }

        public InitGameTransaction_v3(int _version, string _abGroup, string _platform, string _referrer)
        {
            version = _version;
            abGroup = _abGroup;
            platform = _platform;
            installReferrer = _referrer;
        }
        
        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(version);
            _stream.Write(abGroup);
            _stream.Write(platform);
            _stream.Write(installReferrer);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            version = _stream.ReadInt();
            abGroup = _stream.ReadString();
            platform = _stream.ReadString();
            installReferrer = _stream.ReadString();
        }

        public override string ToJson()
        {
            json j = new json(this);
            j.v = version;
            j.ab = abGroup;
            j.pl = platform;
            j.ir = installReferrer;

            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            // Restores the base transaction fields from the shared JSON part before the fields of
            // this type are copied.
            fromJson(j);

            version = j.v;
            abGroup = j.ab;
            platform = j.pl;
            installReferrer = j.ir;
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            return false;
        }

        public override void Merge(TransactionV1 _other)
        {
            // no mergin
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // Allowed only while _db.LatestTransaction is 0, so once any transaction exists this
            // one is rejected.
            if (_db.LatestTransaction == 0)
                return true;
            return false;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // InstallVersion comes from the inherited GameVersion, not from the version field,
            // which only picks the starter setup below.
            _db.Statistics.meta.InstallVersion = GameVersion;
            _db.Statistics.meta.ABGroup = abGroup;

            if (version == 1)
            {
                _db.Statistics.progress.SetSector(1);
                _db.Statistics.progress.Dimension = 1;
                _db.ShipData.upgrades.IncLevel(ShipPropertyType.Abilities, 1);
                _db.ShipData.upgrades.IncLevel(ShipPropertyType.Missile, 1);
                _db.ShipData.upgrades.IncLevel(ShipPropertyType.Hull, 1);
                _db.Inventory.Consumables.AddItemToInventory(WalletManager.ConsumableItemType.RepairKit, 3);

                // Tracking fires only on the first application. A replay with _reApply true
                // rebuilds the same inventory without reporting the three repair kits again.
                if (!_reApply)
                {
                    tracking.TrackingUtility.TrackItemGiven("Init", WalletManager.ConsumableItemType.RepairKit, 3);
                }
            }
        }

        public override void Draw()
        {
            // nop
        }

        public class json : TransactionV1Json
        {
            public int v;
            public string ab;
            public string ir;
            public string pl;

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
