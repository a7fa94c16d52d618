/*
 * Scrolls four background planes toward the camera in a chain along local z and moves the front
 * plane to the back once it passes MinZ. reset restores the transform pose and the plane order and
 * lays the planes out from StartZ at DistZ spacing. SetMaterials applies two alternating
 * materials. Update moves the front plane, places the rest behind it and rotates the list.
 */
using System.Collections.Generic;
using UnityEngine;
using aldetor.util;

namespace aldetor {
  public class ScrollingBackgroundPlane : MonoBehaviour {

    public MeshRenderer Plane1;
    public MeshRenderer Plane2;
    public MeshRenderer Plane3;
    public MeshRenderer Plane4;

    public float StartZ;
    public float MinZ;
    public float DistZ;

    private float speed;

    public float SpeedFactor;

    [Header("Perspective")]
    public Vector3 PositionPerspective;
    public Vector3 RotationPerspective;

    [Header("TopDown")]
    public Vector3 PositionTopDown;
    public Vector3 RotationTopDown;

    private Material material1;
    public Material Material1 {
      get {
        return material1;
      }
    }

    private Material material2;
    public Material Material2 {
      get {
        return material2;
      }
    }

    private readonly List<MeshRenderer> planes = new List<MeshRenderer>();

    void reset() {
      transform.position = PositionPerspective;
      transform.rotation = Quaternion.Euler(RotationPerspective);
      planes.Clear();
      planes.Add(Plane1);
      planes.Add(Plane2);
      planes.Add(Plane3);
      planes.Add(Plane4);
      float z = StartZ;
      for (int i = 0; i < planes.Count; i++) {
        Vector3 pos = planes[i].transform.localPosition;
        planes[i].transform.localPosition = new Vector3(pos.x, pos.y, z);
        z += DistZ;
      }
    }

    private void Awake() {
      reset();
    }

    public void SetBaseSpeed(float _val) {
      speed = _val;
    }

    public void SetMaterials(WeakMaterialReference _material1, WeakMaterialReference _material2) {
      reset();
      material1 = AssetCache.Instance.GetObject<Material>(_material1);
      material2 = AssetCache.Instance.GetObject<Material>(_material2);
      for (int i = 0; i < planes.Count; i++) {
        Material material = material1;
        // Even indices get material1 and odd ones material2. Recycling keeps the cyclic order of
        // the four planes, so neighbouring planes still alternate.
        if (i % 2 == 1) {
          material = material2;
        }
        planes[i].material = material;
      }
    }

    void Update() {
      // Movement is DeltaTime × SpeedFactor × base speed toward negative z, e.g. 0.02 × 2 × 5 =
      // 0.2 per frame.
      Vector3 currentMotionVector = Vector3.back * TimeManager.DeltaTime * SpeedFactor * speed;
      planes[0].transform.localPosition += currentMotionVector;

      Vector3 dist = planes[0].transform.localPosition + new Vector3(0, 0, DistZ);
      for (int i = 1; i < planes.Count; i++) {
        planes[i].transform.localPosition = dist;
        dist += new Vector3(0, 0, DistZ);
      }
      // Example: with StartZ 0, DistZ 10 and MinZ -10, once the front plane passes -10 it moves to
      // the end of the list, and the next frame's chain places it 30 beyond the new front.
      if (planes[0].transform.localPosition.z < MinZ) {
        MeshRenderer m = planes[0];
        planes.RemoveAt(0);
        planes[planes.Count - 1].transform.localPosition += new Vector3(0, 0, DistZ);
        planes.Add(m);
      }
    }
  }
}
