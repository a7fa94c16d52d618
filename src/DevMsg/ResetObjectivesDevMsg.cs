/*
 * Resets the objectives manager and restarts into the main scene by way of a clearing scene,
 * ignoring both the incoming JSON and the transaction. The next-scene name is stored in
 * InterSceneContext before the clearing scene starts loading asynchronously.
 */
using System;
using aldetor.objectives;
using aldetor.util;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace aldetor.DevMsg {

  public class ResetObjectivesDevMsg : IDevMsg {

    [Serializable]
    public class Payload {
    }

    public DevMsgType Type {
      get {
        return DevMsgType.ResetObjectives;
      }
    }

    public void Apply(aldetor.transaction.DevMsgTransaction_v3 _transaction) {
      ObjectivesManager.Instance.Reset();
      InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "main");
      SceneManager.LoadSceneAsync("clearScene");
    }

    public void FromJson(string _json) {
    }

    public string GetJson() {
      return JsonUtility.ToJson(new Payload());
    }
  }
}
