/*
 * Fades a set of effect planes in and out through a shared "_Alpha" shader value, with one
 * registered instance per effect type. Start caches each plane's material, sets alpha to zero and
 * hides the planes. FadeIn, Wait and FadeOut each replace the running alpha easing and its
 * completion callback; Update advances the easing and fires the callback when it ends. A new call
 * overwrites the stored callback, so an earlier call's callback is dropped and never runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using aldetor.util;

namespace aldetor {

  [DisallowMultipleComponent]
  public class Hyperspeed : MonoBehaviour {

    public enum HyperSpeedType {
      HyperSpeed,
      SpeedLines
    }

    /// <summary>
    /// Two separate slots let one HyperSpeed object and one SpeedLines object coexist. Awake and
    /// OnDestroy pick the slot from Type.
    /// </summary>
    private static Hyperspeed hyperspaceInstance;
    private static Hyperspeed speedlinesInstance;

    public HyperSpeedType Type = HyperSpeedType.HyperSpeed;
    private int shaderAlphaId;

    public List<MeshRenderer> Planes = new List<MeshRenderer>();
    private List<Material> materials = new List<Material>();
    public float FadeSpeed;

    public Vector3 RotationPerspective;
    public Vector3 RotationTopDown;

    private ValueEasing alphaEasing;
    private Action alphaEasingCallback;
    private bool active = false;

    public static Hyperspeed HyperspaceInstance {
      get {
        return hyperspaceInstance;
      }
    }

    public static Hyperspeed SpeedlinesInstance {
      get {
        return speedlinesInstance;
      }
    }

    /// <summary>
    /// The result is used as the easing duration; fast mode fixes it at 0.3 instead of FadeSpeed.
    /// </summary>
    private float GetFadeSpeed(bool _fastMode) {
      if (_fastMode) {
        return 0.3f;
      }
      else {
        return FadeSpeed;
      }
    }

    private void Awake() {
      transform.rotation = Quaternion.Euler(RotationPerspective);
      if (Type == HyperSpeedType.HyperSpeed) {
        if (hyperspaceInstance != null && hyperspaceInstance.GetInstanceID() != GetInstanceID()) {
          Destroy(gameObject);
          return;
        }
        hyperspaceInstance = this;
      }
      if (Type == HyperSpeedType.SpeedLines) {
        if (speedlinesInstance != null && speedlinesInstance.GetInstanceID() != GetInstanceID()) {
          Destroy(gameObject);
          return;
        }
        speedlinesInstance = this;
      }
    }

    private void OnDestroy() {
      if (Type == HyperSpeedType.HyperSpeed) {
        if (hyperspaceInstance != null && hyperspaceInstance.GetInstanceID() == GetInstanceID()) {
          hyperspaceInstance = null;
        }
      }
      if (Type == HyperSpeedType.SpeedLines) {
        if (speedlinesInstance != null && speedlinesInstance.GetInstanceID() == GetInstanceID()) {
          speedlinesInstance = null;
        }
      }
    }

    private void Start() {
      shaderAlphaId = Shader.PropertyToID("_Alpha");
      materials.Clear();
      for (int i = 0; i < Planes.Count; i++) {
        // Renderer.material gives each plane its own material instance, and this cached list is
        // what Update writes alpha into.
        materials.Add(Planes[i].material);
        Planes[i].material.SetFloat(shaderAlphaId, 0f);
        Planes[i].gameObject.SetActive(false);
      }
    }

    private void Update() {
      if (alphaEasing != null) {
        alphaEasing.Increase(TimeManager.DeltaTime);
        for (int i = 0; i < materials.Count; i++) {
          materials[i].SetFloat(shaderAlphaId, alphaEasing.Current);
        }
        if (alphaEasing.EndReached) {
          alphaEasing = null;
          if (alphaEasingCallback != null) {
            // The callback is cleared before it runs, so a callback that starts another fade can
            // set its own callback without it being erased afterwards.
            Action copy = alphaEasingCallback;
            alphaEasingCallback = null;
            copy();
          }
        }
      }
    }

    public void FadeIn(bool _fastMode = false, Action _callback = null) {
      active = true;
      for (int i = 0; i < Planes.Count; i++) {
        Planes[i].gameObject.SetActive(true);
      }
      float from = 0f;
      // Starting from the running easing's current alpha avoids a jump when a fade-out is
      // reversed; with no easing running, the fade starts from 0.
      if (alphaEasing != null) {
        from = alphaEasing.Current;
      }
      alphaEasing = new ValueEasing(from, 1f, GetFadeSpeed(_fastMode), SplineEasing.ExpoIn);
      alphaEasingCallback = () => {
        if (_callback != null) {
          _callback();
        }
      };
    }

    /// <summary>
    /// Dropping the callback means whatever an earlier FadeIn, Wait or FadeOut asked to run
    /// afterwards never runs.
    /// </summary>
    public void KillTransition() {
      if (alphaEasing != null) {
        alphaEasing = null;
      }
      for (int i = 0; i < Planes.Count; i++) {
        Planes[i].gameObject.SetActive(false);
      }
      alphaEasingCallback = null;
      active = false;
    }

    public void Wait(float _duration, Action _callback) {
      float from = 1f;
      if (alphaEasing != null) {
        from = alphaEasing.Current;
      }
      // From and to are equal, so alpha holds steady for _duration and the curve has no effect;
      // only the timing of the callback matters.
      alphaEasing = new ValueEasing(from, from, _duration, SplineEasing.ExpoIn);
      alphaEasingCallback = () => {
        if (_callback != null) {
          _callback();
        }
      };
    }

    public void FadeOut(bool _fastMode = false, Action _callback = null) {
      float from = 1f;
      if (alphaEasing != null) {
        from = alphaEasing.Current;
      }
      alphaEasing = new ValueEasing(from, 0f, GetFadeSpeed(_fastMode), SplineEasing.ExpoOut);
      // The planes are hidden and active is cleared only when the fade-out completes, so Active
      // stays true for the whole fade.
      alphaEasingCallback = () => {
        for (int i = 0; i < Planes.Count; i++) {
          Planes[i].gameObject.SetActive(false);
        }
        if (_callback != null) {
          _callback();
        }
        active = false;
      };
    }

    public bool Active {
      get {
        return active;
      }
    }
  }
}
