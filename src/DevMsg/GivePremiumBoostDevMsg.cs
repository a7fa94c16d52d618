/*
 * Carries a permanent premium boost type as a JSON payload and grants it through the given
 * transaction when applied. FromJson replaces the payload wholesale; until then it holds the
 * enum's zero value.
 */
using System;
using aldetor.config;
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.DevMsg {

  public class GivePremiumBoostDevMsg : IDevMsg {

    [Serializable]
    public class Payload {
      public PermanentPremiumBoostType BoostType;
    }

    private Payload p = new Payload();

    public DevMsgType Type {
      get {
        return DevMsgType.GivePremiumBoost;
      }
    }

    public void Apply(aldetor.transaction.DevMsgTransaction_v3 _transaction) {
      _transaction.AddPremiumBoost(p.BoostType);
    }

    public string GetJson() {
      return JsonUtility.ToJson(p);
    }

    public void FromJson(string _json) {
      p = JsonUtility.FromJson<Payload>(_json);
    }
  }
}
