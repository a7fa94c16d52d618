/*
 * Moves and zooms one scene camera by easing its local position and field of view. Awake and
 * OnDestroy keep a single registered instance reachable through Instance. Start places the
 * transform at the default pose. The public calls only build easings, which Update advances with
 * TimeManager.DeltaTime each frame until they report their end.
 */
using aldetor.util;
using UnityEngine;

namespace aldetor {

  public class CameraMover : MonoBehaviour {

    private static CameraMover instance;

    public static CameraMover Instance {
      get {
        return instance;
      }
    }

    [Header("Perspective")]
    public Vector3 DefaultPositionPerspective;
    public Vector3 ZoomPositionPerspective;
    public Vector3 RotationPerspective;
    public float DefaultFOVPerspective;
    public float ZoomFOVPerspective;

    [Header("TopDown")]
    public Vector3 DefaultPositionTopDown;
    public Vector3 ZoomPositionTopDown;
    public Vector3 RotationTopDown;
    public float DefaultFOVTopDown;
    public float ZoomFOVTopDown;

    public Camera camera;

    private Vector3Easing positionEasing;
    private ValueEasing fovEasing;

    /// <summary>
    /// A second copy destroys its whole GameObject and returns before registering, so the first
    /// instance stays the one Instance returns.
    /// </summary>
    private void Awake() {
      if (instance != null && instance.GetInstanceID() != GetInstanceID()) {
        Destroy(gameObject);
        return;
      }
      instance = this;
    }

    /// <summary>
    /// The ID check stops a destroyed duplicate from clearing the live instance's registration.
    /// </summary>
    private void OnDestroy() {
      if (instance != null && instance.GetInstanceID() == GetInstanceID()) {
        instance = null;
      }
    }

    private Vector3 getDefaultPos() {
      return DefaultPositionPerspective;
    }

    private Vector3 getZoomPos() {
      return ZoomPositionPerspective;
    }

    private Vector3 getRot() {
      return RotationPerspective;
    }

    private float getDefaultFOV() {
      return DefaultFOVPerspective;
    }

    private float getZoomFOV() {
      return ZoomFOVPerspective;
    }

    private void Start() {
      transform.rotation = Quaternion.Euler(getRot());
      transform.position = getDefaultPos();
    }

    /// <summary>
    /// Positions are offsets from the default position, e.g. default (0,10,-5) and _pos (2,0,0)
    /// give (2,10,-5).
    /// </summary>
    public void SetPosition(Vector3 _pos) {
      transform.localPosition = _pos + getDefaultPos();
    }

    public void TweenToPosition(Vector3 _pos, float _duration, SplineEasing _easing) {
      // The easing starts at the current local position, so a call made mid-tween continues from
      // where the camera is, without a jump.
      positionEasing = new Vector3Easing(this.transform.localPosition, _pos + getDefaultPos(), _duration, _easing);
    }

    public void ZoomIn() {
      // Zooming uses a fixed one-unit BackOut easing. The FOV easing is created only when a camera
      // is assigned, and Update checks for the camera again before writing.
      positionEasing = new Vector3Easing(this.transform.localPosition, getZoomPos(), 1f, SplineEasing.BackOut);
      if (camera != null) {
        fovEasing = new ValueEasing(camera.fieldOfView, getZoomFOV(), 1f, SplineEasing.BackOut);
      }
    }

    public void ZoomOut() {
      positionEasing = new Vector3Easing(this.transform.localPosition, getDefaultPos(), 1f, SplineEasing.BackOut);
      if (camera != null) {
        fovEasing = new ValueEasing(camera.fieldOfView, getDefaultFOV(), 1f, SplineEasing.BackOut);
      }
    }

    private void Update() {
      if (positionEasing != null) {
        positionEasing.Increase(TimeManager.DeltaTime);
        this.transform.localPosition = positionEasing.Current;
        if (positionEasing.EndReached) {
          positionEasing = null;
        }
      }
      if (fovEasing != null) {
        fovEasing.Increase(TimeManager.DeltaTime);
        if (camera != null) {
          camera.fieldOfView = fovEasing.Current;
        }
        if (fovEasing.EndReached) {
          fovEasing = null;
        }
      }
    }
  }
}
