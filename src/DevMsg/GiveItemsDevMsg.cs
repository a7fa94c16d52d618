/*
 * Carries a consumable item type and count as a JSON payload and adds them to the given
 * transaction when applied. FromJson replaces the whole payload; before that, the enum's zero
 * value is applied with amount 0.
 */
using System;
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.DevMsg {

  public class GiveItemsDevMsg : IDevMsg {

    [Serializable]
    public class Payload {
      public WalletManager.ConsumableItemType ItemType;
      public int Amount;
    }

    private Payload p = new Payload();

    public DevMsgType Type {
      get {
        return DevMsgType.GiveItems;
      }
    }

    public void Apply(aldetor.transaction.DevMsgTransaction_v3 _transaction) {
      _transaction.AddItem(p.ItemType, p.Amount);
    }

    public string GetJson() {
      return JsonUtility.ToJson(p);
    }

    public void FromJson(string _json) {
      p = JsonUtility.FromJson<Payload>(_json);
    }
  }
}
