/*
 * Rotates the hangar 3D camera while a single touch that began inside touchArea is dragged. Each
 * frame, Update maps the first touch's phase to a TouchState, starts or stops tracking, and turns
 * drag deltas into yaw x and pitch y. It then always applies the resulting Euler rotation. Only
 * pitch is clamped to MinRot..MaxRot; yaw accumulates without limit.
 */
using UnityEngine;
using aldetor.ui;

namespace aldetor
{
	public class HangarTouch : MonoBehaviour
	{
        public GameObject Camera3DTransform;
        public Camera Camera3D, Camera2D;
        public HangarShip Ship;
        public float MinRot, MaxRot;
        public Vector2 StartRot;
        float x, y;

        public RectTransform touchArea;
        private bool isTrackingTouch;
        private Vector2 lastTouchPosition;
        private bool lastTouchPositionSet;

        void Awake()
        {
        }

        void Start()
        {
            // StartRot.x is pitch and StartRot.y is yaw, matching Quaternion.Euler(y, x, 0) below.
            this.y = StartRot.x;
            this.x = StartRot.y;
        }


        void Update()
        {
            TouchState state = TouchState.None;
            Vector2 touchVector = Vector2.zero;
            if (Input.touchCount > 0)
            {
                Touch t = Input.touches[0];
                if (t.phase == TouchPhase.Began)
                {
                    state = TouchState.Down;
                }
				else if ((t.phase == TouchPhase.Moved) || (t.phase == TouchPhase.Stationary))
                {
                    state = TouchState.Pressed;
                }
				else if ((t.phase == TouchPhase.Ended) || (t.phase == TouchPhase.Canceled))
                {
                    state = TouchState.Up;
                }

                if (state != TouchState.None)
                {
                    touchVector = t.position;
                }

            }

            if (state == TouchState.Down)
            {
                // Tracking only begins when the touch starts inside touchArea as seen by the UI
                // camera, so drags started elsewhere never rotate the view.
                this.isTrackingTouch = RectTransformUtility.RectangleContainsScreenPoint(this.touchArea, touchVector, this.Camera2D);
                this.lastTouchPositionSet = true;
                this.lastTouchPosition = touchVector;
            }

            if (state == TouchState.Up)
            {
                this.isTrackingTouch = false;
                this.lastTouchPositionSet = false;
            }

            if ((state == TouchState.Pressed) && this.isTrackingTouch)
            {
                Vector2 direction = touchVector - lastTouchPosition;
                // Each pixel of drag turns 0.3 degrees, and dragging up lowers pitch. Example: a
                // move of (10, -20) adds 3 to yaw and 6 to pitch before clamping.
                x += direction.x * 0.3f;
                y -= direction.y * 0.3f;
                y = Mathf.Clamp(y, MinRot, MaxRot);

                this.lastTouchPosition = touchVector;
            }

            Camera3DTransform.transform.rotation = Quaternion.Euler(y, x, 0);
        }
	}
}
