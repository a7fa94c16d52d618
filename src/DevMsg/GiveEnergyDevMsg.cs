/*
 * Carries an energy type and an amount as a JSON payload and adds them to the given transaction
 * when applied. The timestamp passed along is taken at apply time, not read from the payload.
 */
using System;
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.DevMsg {

  public class GiveEnergyDevMsg : IDevMsg {

    [Serializable]
    public class Payload {
      public InventoryEnergy.EnergyTypes EnergyType;
      public int Amount;
    }

    private Payload p = new Payload();

    public DevMsgType Type {
      get {
        return DevMsgType.GiveEnergy;
      }
    }

    public void Apply(aldetor.transaction.DevMsgTransaction_v3 _transaction) {
      _transaction.Addenergy(p.EnergyType, p.Amount, DateTime.UtcNow);
    }

    public string GetJson() {
      return JsonUtility.ToJson(p);
    }

    public void FromJson(string _json) {
      p = JsonUtility.FromJson<Payload>(_json);
    }
  }
}
