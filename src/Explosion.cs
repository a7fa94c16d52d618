/*
 * Pooled explosion effect. Enabling it plays one random sound, and Reset triggers a camera shake
 * if one is enabled. Update hands the object back to the pool once none of its particle systems is
 * alive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace aldetor {

  [DisallowMultipleComponent]
  [RequireComponent(typeof(AudioSource))]
  public class Explosion : MonoBehaviour, IPoolingAware {

    [Header("Camera Shake")]
    public bool WithCameraShake = false;
    public CameraShake.CameraShakeType Shake = CameraShake.CameraShakeType.Missile;

    [Header("Sound")]
    public bool WithSound = false;
    private AudioSource audioSource;
    public List<AudioClip> Sounds = new List<AudioClip>();

    [Header("Particles")]
    public List<ParticleSystem> particles = new List<ParticleSystem>();

    [Header("Misc")]
    public bool TimeManagerAware = false;

    private void Awake() {
      audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// With TimeManagerAware set, particle playback follows the time factor each frame. An empty
    /// particles list counts as nothing alive, so the object is released on its first Update.
    /// </summary>
    private void Update() {
      float timeFactor = TimeManager.Instance.TimeFactor;
      bool anyAlive = false;
      for (int i = 0; i < particles.Count; i++) {

        if (TimeManagerAware) {
          particles[i].playbackSpeed = timeFactor;
        }

        if (particles[i].IsAlive()) {
          anyAlive = true;
        }
      }
      if (!anyAlive) {
        PooledObjectManager.Instance.ReleaseObject(this.gameObject);
      }
    }

    public void onObjectReleased(GameObject _releasedObject) {

    }

    void OnEnable() {
      if (WithSound && audioSource != null) {
        // The int overload of Random.Range excludes the upper bound, so the picked index runs from
        // 0 to Count-1.
        int rand = UnityEngine.Random.Range(0, Sounds.Count);
        audioSource.PlayOneShot(Sounds[rand]);
      }
    }

    public void Reset() {
      if (WithCameraShake) {
        CameraShake.Instance.ShakeCam(Shake);
      }
    }
  }
}
