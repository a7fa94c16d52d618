using System;
using UnityEngine;

namespace aldetor.DevMsg {

  public class RestoreGameDBDevMsg : IDevMsg {

    [Serializable]
    public class Payload {
      public bool NewAccount;
      public string Env;
      public string User;
      public string Pass;
    }

    private Payload p = new Payload();

    public DevMsgType Type {
      get {
        return DevMsgType.RestoreGameDB;
      }
    }

    public void Apply(aldetor.transaction.DevMsgTransaction_v3 _transaction) {
      if (p.NewAccount) {
        bool stagingEnv = false;
#if STAGING || DEV
        stagingEnv = true;
#endif
        if (stagingEnv && p.Env != "Staging") {
          return;
        }
        if (!stagingEnv && p.Env != "Live") {
          return;
        }
      }
      util.InterSceneContext.Instance.Set("SYNCDOWN_WAIT_FOR_SYNC", true);
      if (p.NewAccount) {
        util.InterSceneContext.Instance.Set("SYNCDOWN_CHECK_CREDENTIALS_ENV", p.Env);
        util.InterSceneContext.Instance.Set("SYNCDOWN_CHECK_CREDENTIALS_USER", p.User);
        util.InterSceneContext.Instance.Set("SYNCDOWN_CHECK_CREDENTIALS_PASS", p.Pass);
        util.InterSceneContext.Instance.Set("SYNC_AUTH", "DEVMSG_CREDENTIALS");
      }
      else {
        util.InterSceneContext.Instance.Set("SYNC_AUTH", "SESSIONID");
      }
      Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
    }

    public string GetJson() {
      return JsonUtility.ToJson(p);
    }

    public void FromJson(string _json) {
      p = JsonUtility.FromJson<Payload>(_json);
    }
  }
}
