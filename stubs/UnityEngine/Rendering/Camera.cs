// Stand-in for Unity's Camera: a perspective view from its transform (vertical fieldOfView, aspect of the screen or its
// target texture) that maps between world, viewport and screen points; nothing is rendered.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;

        // The first active, enabled camera tagged MainCamera; failing that, the first active, enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Engine.GameObjects)
                {
                    if (go == null || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Camera cam in go.GetComponents<Camera>())
                    {
                        if (cam == null || !cam.enabled)
                        {
                            continue;
                        }
                        if (go.tag == "MainCamera")
                        {
                            return cam;
                        }
                        if (first == null)
                        {
                            first = cam;
                        }
                    }
                }
                return first;
            }
        }

        // The size of what the camera renders into: its target texture, else the screen.
        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public float aspect
        {
            get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
        }

        // x and y from 0 to 1 across the view (0.5, 0.5 straight ahead); z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            float tanHalf = tanHalfFov();
            return new Vector3(
                0.5f + 0.5f * local.x / (depth * tanHalf * aspect),
                0.5f + 0.5f * local.y / (depth * tanHalf),
                local.z);
        }

        // The world point at viewport (x, y) that lies z in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * (viewDirection(position) * position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        // The ray from the near plane through viewport (x, y).
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 local = viewDirection(position);
            Vector3 origin = transform.position + transform.rotation * (local * nearClipPlane);
            return new Ray(origin, transform.rotation * local);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        private float tanHalfFov()
        {
            return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
        }

        // In the camera's own space: the direction through viewport (x, y), scaled so that its z is 1.
        private Vector3 viewDirection(Vector3 viewport)
        {
            float tanHalf = tanHalfFov();
            return new Vector3((viewport.x - 0.5f) * 2f * tanHalf * aspect, (viewport.y - 0.5f) * 2f * tanHalf, 1f);
        }
    }
}
