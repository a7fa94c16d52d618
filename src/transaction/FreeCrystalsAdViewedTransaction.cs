/*
 * Records rewarded ad views that grant crystals, as a transaction that several views can share.
 * Each instance holds view timestamps, a crystal total and a step count dbInc that starts at 1.
 * Merge folds another instance into this one, and DBIncrement reports the combined count. Apply
 * logs every timestamp as a free crystal view and adds the total crystals in one step. withEvents
 * is neither serialized nor merged, so it only affects an instance built by the constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.transaction.db;
using aldetor.transaction;

namespace aldetor.transaction
{
public class FreeCrystalsAdViewedTransaction : TransactionV1
{
    double crystals;
	bool withEvents;
    /// <summary>
    /// Grows by the other instance's value on each Merge. CanBeMerged keeps the sum within byte
    /// range.
    /// </summary>
    byte dbInc = 1;
    List<DateTime> timestamps = new List<DateTime>();

    #region Setup
    public FreeCrystalsAdViewedTransaction()
    {
    }

    public FreeCrystalsAdViewedTransaction(DateTime _time, double _crystals, bool _withEvents = false)
    {
        timestamps.Add(_time);
        crystals = _crystals;
		withEvents = _withEvents;
    }
    #endregion

    #region Transaction API
    public override int DBIncrement
    {
        get
        {
            return dbInc;
        }
    }

    public override void Serialize(DataStream _stream)
    {
        base.Serialize(_stream);

        // dbInc is written as a single byte and read back with ReadByte; the timestamps follow as
        // a count-prefixed list.
        _stream.Write(dbInc);
        _stream.Write(crystals);
        _stream.Write(timestamps.Count);
        for (int i = 0; i < timestamps.Count; ++i)
        {
            _stream.Write(timestamps[i]);
        }
    }

    public override void Deserialize(DataStream _stream)
    {
        base.Deserialize(_stream);

        dbInc = _stream.ReadByte();
        crystals = _stream.ReadDouble();
        int c = _stream.ReadInt();
        timestamps.Clear();
        for (int i = 0; i < c; ++i)
        {
            timestamps.Add(_stream.ReadDateTime());
        }
    }

    [Serializable]
    public class json : TransactionV1Json
    {
        public byte dbi;
        public double cr;
        public List<int> tl = new List<int>();

        public json(TransactionV1 _transaction)
            : base(_transaction)
        {
        }
    }

    public override string ToJson()
    {
        var json = new json(this);
        json.cr = crystals;
        for (int i = 0; i < timestamps.Count; ++i)
        {
            // Timestamps become whole seconds since the Unix epoch, cast to int, so fractional
            // seconds are dropped.
            json.tl.Add((int)((timestamps[i]).Subtract(new DateTime(1970, 1, 1))).TotalSeconds);
        }
        json.dbi = dbInc;
        return JsonUtility.ToJson(json);
    }

    public override void fromJson(string _json)
    {
        json data = JsonUtility.FromJson<json>(_json);
        fromJson(data);

        crystals = data.cr;
        timestamps.Clear();
        for (int i = 0; i < data.tl.Count; ++i)
        {

            // Read back by adding the seconds to the epoch. The resulting DateTime has Kind
            // Unspecified, whatever the Kind of the original value was.
            DateTime jsonDateTime = new DateTime(1970, 1, 1).AddSeconds(data.tl[i]);
            timestamps.Add(jsonDateTime);
        }
        dbInc = data.dbi;
    }

    public override bool CanBeMerged(TransactionV1 _other)
    {
        var other = _other as FreeCrystalsAdViewedTransaction;
        if (other == null)
        {
            return false;
        }
        // Merging is allowed only while the summed count stays below 255, so the byte cannot wrap.
        // For example, 200 + 54 = 254 merges, but 200 + 55 = 255 does not.
        return dbInc + other.dbInc < byte.MaxValue;
    }

    public override void Merge(TransactionV1 _other)
    {
        var other = _other as FreeCrystalsAdViewedTransaction;
        if (other != null)
        {
            // Crystals are summed and timestamps appended, so Apply still logs each view
            // separately.
            timestamps.AddRange(other.timestamps);
            crystals += other.crystals;
            dbInc += other.dbInc;
        }
    }

    public override bool CheckPreConditions(TransactionDB _db)
    {
		return true;
    }

    public override void Apply(TransactionDB _db, bool _reApply)
    {
        for (int i = 0; i < timestamps.Count; ++i)
        {
            _db.Statistics.ads.AddFreeCrystalView(timestamps[i]);
        }
        _db.Inventory.Currencies.Crystals += crystals;
        // Tracking is skipped for zero crystal amounts and on reapplication.
        if (!_reApply && crystals > 0)
        {
            aldetor.tracking.TrackingUtility.TrackCrystalsGiven("Crystal_Ad", crystals);
        }
		// True only on a constructor-built instance that asked for it. Deserialized instances keep
		// the default of false.
		if (withEvents)
		{
			WalletManager.Instance.NotifyCrystalsIncreased (crystals);
		}
    }
    #endregion
}
}
