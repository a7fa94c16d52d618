/*
 * Sets up a brand new game database as its very first transaction. It can be stored in binary and
 * JSON, never merges, and CheckPreConditions accepts it only while the database's
 * LatestTransaction is 0. Apply stores the inherited GameVersion as the install version. Only when
 * version is 1 does it also seed sector and dimension 1, one level each of three ship upgrades,
 * and three repair kits.
 */
using aldetor.transaction.db;
using UnityEngine;
using aldetor.transaction;
using aldetor.tracking;

namespace aldetor.transaction
{
public class InitGameTransaction : TransactionV1
{
    int version;

    #region Setup
    public InitGameTransaction()
    {
    }

    public InitGameTransaction(int _version)
    {
        version = _version;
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

        // version is the only field written after the base data, and Deserialize reads it back as
        // an int.
        _stream.Write(version);
    }

    public override void Deserialize(DataStream _stream)
    {
        base.Deserialize(_stream);

        version = _stream.ReadInt();
    }

    public class json : TransactionV1Json
    {
        public int v;

        public json(TransactionV1 _transaction)
            : base(_transaction)
        {
        }
    }

    public override string ToJson()
    {
        var data = new json(this);
        data.v = version;

        return JsonUtility.ToJson(data);
    }

    public override void fromJson(string _json)
    {
        json data = JsonUtility.FromJson<json>(_json);
        fromJson(data);

        version = data.v;
    }

    /// <summary>
    /// Never merged, so it always stays a separate single step.
    /// </summary>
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
        // GameVersion is an inherited member, not the version field; version only decides whether
        // starting content is seeded.
        _db.Statistics.meta.InstallVersion = GameVersion;

        // Any value other than 1 records only the install version.
        if (version == 1)
        {
            _db.Statistics.progress.SetSector(1);
            _db.Statistics.progress.Dimension = 1;
            _db.ShipData.upgrades.IncLevel(ShipPropertyType.Abilities, 1);
            _db.ShipData.upgrades.IncLevel(ShipPropertyType.Missile, 1);
            _db.ShipData.upgrades.IncLevel(ShipPropertyType.Hull, 1);
            _db.Inventory.Consumables.AddItemToInventory(WalletManager.ConsumableItemType.RepairKit, 3);
        }
    }

    public override void Draw()
    {
    }
    #endregion
}
}
