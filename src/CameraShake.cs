/*
 * Plays camera-shake animation clips, chosen by shake type, through a single registered instance.
 * Awake registers the instance, appends null entries to the clip list against the highest enum
 * value, and adds each assigned clip to the Animation component under its own name. ShakeCam then
 * plays clips by enum index, weighed by the matching entry in the parallel Priorities list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace aldetor {

  [RequireComponent(typeof(Animation))]
  [DisallowMultipleComponent]
  public class CameraShake : MonoBehaviour {

    private static CameraShake instance;

    private Animation animationComp;

    public List<AnimationClip> CameraShakeAnim = new List<AnimationClip>();
    public List<float> Priorities = new List<float>();
    private float currentPriority = -1;

    public static CameraShake Instance {
      get {
        return instance;
      }
    }

    public enum CameraShakeType {
      Missile,
      Enemy_Small,
      Enemy_Large,
    }

    private void Awake() {
      if (instance != null && instance.GetInstanceID() != GetInstanceID()) {
        Destroy(gameObject);
        return;
      }
      instance = this;

      int maxIdx = 0;
      // Finds the largest numeric value among the enum members; it is the highest index a shake
      // type can look up.
      foreach (CameraShakeType s in Enum.GetValues(typeof(CameraShakeType))) {
        if (maxIdx < (int)s) {
          maxIdx = (int)s;
        }
      }
      if (CameraShakeAnim.Count <= maxIdx) {
        for (int i = 0; i < maxIdx - CameraShakeAnim.Count + 1; i++) {
          CameraShakeAnim.Add(null);
        }
      }

      animationComp = GetComponent<Animation>();
      for (int i = 0; i < CameraShakeAnim.Count; i++) {
        if (CameraShakeAnim[i]) {
          animationComp.AddClip(CameraShakeAnim[i], CameraShakeAnim[i].name);
        }
      }
    }

    public void ShakeCam(CameraShakeType _shakeType) {
      int idx = (int)_shakeType;
      if (idx >= 0 && idx < CameraShakeAnim.Count) {
        if (CameraShakeAnim[idx]) {
          // When nothing is playing, any clip starts. While one plays, only a strictly higher
          // priority interrupts it, so an equal-priority request is dropped.
          bool callShake = !animationComp.isPlaying || (animationComp.isPlaying && currentPriority < Priorities[idx]);
          if (callShake) {
            animationComp.Play(CameraShakeAnim[idx].name);
            currentPriority = Priorities[idx];
          }
        }
      }
    }
  }
}
