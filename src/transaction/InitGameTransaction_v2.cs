/*
 * Starts a brand new game database and records the AB group alongside the install version. It
 * round-trips through binary and JSON with version and abGroup, cannot merge, and passes its
 * precondition only while LatestTransaction is 0. Apply stores GameVersion and abGroup. For
 * version 1 it then seeds the starting sector, dimension, upgrades and three repair kits, and
 * tracks the kits under the Init label unless the transaction is being reapplied.
 */
using aldetor.transaction.db;
using UnityEngine;
using aldetor.transaction;
using aldetor.tracking;

namespace aldetor.transaction
{
public class InitGameTransaction_v2 : TransactionV1
{
    int version;
	string abGroup;

    #region Setup
    public InitGameTransaction_v2()
    {
    }

    public InitGameTransaction_v2(int _version, string _abGroup)
    {
        version = _version;
		abGroup = _abGroup;
    }
    #endregion

    #region Transaction API
    public override int DBIncrement
    {
        get
        {
            return 1; // do not add own DB setup
        }
    }

    public override void Serialize(DataStream _stream)
    {
        base.Serialize(_stream);

        _stream.Write(version);
		// abGroup follows version here and in Deserialize, and the order must stay identical in
		// both.
		_stream.Write(abGroup);
    }

    public override void Deserialize(DataStream _stream)
    {
        base.Deserialize(_stream);

        version = _stream.ReadInt();
		abGroup = _stream.ReadString();
    }

    public class json : TransactionV1Json
    {
        public int v;
		public string ab;

        public json(TransactionV1 _transaction)
            : base(_transaction)
        {
        }
    }

    public override string ToJson()
    {
        var data = new json(this);
        data.v = version;
		data.ab = abGroup;
        return JsonUtility.ToJson(data);
    }

    public override void fromJson(string _json)
    {
        json data = JsonUtility.FromJson<json>(_json);
        fromJson(data);

        version = data.v;
		abGroup = data.ab;
    }

    public override bool CanBeMerged(TransactionV1 _other)
    {
        return false;
    }

    public override void Merge(TransactionV1 _other)
    {
        // no merge
    }

    public override bool CheckPreConditions(TransactionDB _db)
    {
        return (_db.LatestTransaction == 0) ? true : false;
    }

    public override void Apply(TransactionDB _db, bool _reApply)
    {
		_db.Statistics.meta.InstallVersion = GameVersion;
		// Stored for every version, before the version check runs.
		_db.Statistics.meta.ABGroup = abGroup;

        // Any other version leaves only the install version and AB group set.
        if (version == 1)  
        {
            _db.Statistics.progress.SetSector(1);
            _db.Statistics.progress.Dimension = 1;
            _db.ShipData.upgrades.IncLevel(ShipPropertyType.Abilities, 1);
            _db.ShipData.upgrades.IncLevel(ShipPropertyType.Missile, 1);
            _db.ShipData.upgrades.IncLevel(ShipPropertyType.Hull, 1);
            _db.Inventory.Consumables.AddItemToInventory(WalletManager.ConsumableItemType.RepairKit, 3);

			// Tracking is skipped on reapply, while the seeded state is still written.
			if (!_reApply)
			{
				TrackingUtility.TrackItemGiven("Init", WalletManager.ConsumableItemType.RepairKit, 3d);
			}
        }
    }

    public override void Draw()
    {
    }
    #endregion
}
}
