/*
 * Carries a dark matter amount as a JSON payload and adds it to the given developer-message
 * transaction when applied. FromJson replaces the payload wholesale; until then the amount is 0.
 */
using System;
using UnityEngine;

namespace aldetor.DevMsg {

  public class GiveDarkMatterDevMsg : IDevMsg {

    [Serializable]
    public class Payload {
      public double Amount;
    }

    private Payload p = new Payload();

    public DevMsgType Type {
      get {
        return DevMsgType.GiveDarkMatter;
      }
    }

    public void Apply(aldetor.transaction.DevMsgTransaction_v3 _transaction) {
      _transaction.AddDarkMatter(p.Amount);
    }

    public string GetJson() {
      return JsonUtility.ToJson(p);
    }

    public void FromJson(string _json) {
      p = JsonUtility.FromJson<Payload>(_json);
    }
  }
}
