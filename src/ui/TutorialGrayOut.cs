/*
 * Darkens the screen around one UI element identified by an id, leaving a window over it. A single
 * instance is kept, and SetObjectId stores the id and margins. Each frame, Update re-reads the
 * element's rect from TutorialManager, places Content over it and sizes four surrounding panels
 * plus a center rect. FadeIn and FadeOut ease the CanvasGroup alpha, and the object is deactivated
 * when a fade-out ends.
 */
using aldetor.util;
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent(typeof(CanvasGroup))]
	public class TutorialGrayOut : MonoBehaviour, IPoolingAware
	{
		private static TutorialGrayOut instance;

		public RectTransform Content;
		public RectTransform Top;
		public RectTransform Left;
		public RectTransform Right;
		public RectTransform Bottom;
		public RectTransform Center;


		public enum State {
			Off,
			FadeIn,
			On,
			FadeOut
		}

		private State state;

		private CachedCamera cam = new CachedCamera();

		private string UI_ID;
		private float top;
		private float left;
		private float right;
		private float bottom;

		private CanvasGroup canvasGroup;
		private ValueEasing easing;

		public static TutorialGrayOut Instance {
			get {
				return instance;
			}
		}

		private void Awake()
		{
			// A second instance destroys itself so the static reference stays with the first.
			if (instance != null && instance.GetInstanceID () != GetInstanceID ()) {
				Destroy (gameObject);
				return;
			}

			instance = this;

			canvasGroup = GetComponent<CanvasGroup> ();
			state = State.Off;
			// Starts hidden; FadeIn activates it.
			gameObject.SetActive (false);
		}

		private void OnDestroy()
		{
			if (instance != null && instance.GetInstanceID () == GetInstanceID ()) {
				instance = null;
			}
		}

		public void SetObjectId(string _id, float _top, float _left, float _right, float _bottom)
		{
			UI_ID = _id;
			top = _top;
			left = _left;
			right = _right;
			bottom = _bottom;
		}

		private void setPosition(string _id)
		{
			RectTransform pos = TutorialManager.Instance.GetUIPosition (_id);
			// An unknown id leaves the layout unchanged.
			if (pos != null) {
				
				// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners
				// 0 and 2 are opposite and their midpoint is the center.
				Vector3[] corners = new Vector3[4];
				pos.GetWorldCorners (corners);

				Content.position = (corners [0] + corners [2]) * 0.5f;

				// Divides by the smaller of the screen's ratios to 1080 by 1920, e.g. a 540 by 960
				// screen gives scale 0.5, and a target 100 units wide becomes 200.
				float scaleX = (float)Screen.width / (float)1080;
				float scaleY = (float)Screen.height / (float)1920;
				float scale = Mathf.Min (scaleX, scaleY);

				Vector2 size = new Vector2 (Mathf.Abs (corners [0].x - corners [2].x), Mathf.Abs (corners [0].y - corners [2].y)) * (1f / scale);
				Content.sizeDelta = size;

				// get the scaled values
				setData (Right, size.x + right, -2000, -top, -bottom);
				// Each side panel's inner edge sits at the target's size plus its margin, and its
				// other edges extend 2000 units outward; Center grows past the target by the
				// margins.
				setData (Left, -2000, size.x + left, -top, -bottom);
				setData (Top, -2000, -2000, -2000, size.y + top);
				setData (Bottom, -2000, -2000, size.y + bottom, -2000);

				setData (Center, -left, -right, -top, -bottom);
			}
		}

		private void setData(RectTransform _rect, float _left, float _right, float _top, float _bottom)
		{
			// Positive values inset the rect from its anchors and negative values extend it, e.g.
			// setData(r, 10, 20, 30, 40) gives offsetMin (10, 40) and offsetMax (-20, -30).
			_rect.offsetMin = new Vector2 (_left, _bottom);
			_rect.offsetMax = new Vector2 (-_right, -_top);
		}

		public void FadeIn()
		{
			gameObject.SetActive (true);

			state = State.FadeIn;
			// Eases from the current alpha, so a fade-in started during a fade-out continues from
			// where it is.
			easing = new ValueEasing (canvasGroup.alpha, 1f, 0.8f, SplineEasing.QuadOut);
		}

		public void FadeOut()
		{
			state = State.FadeOut;
			easing = new ValueEasing (canvasGroup.alpha, 0f, 0.5f, SplineEasing.QuadOut);
		}

		private void Update()
		{
			setPosition (UI_ID);

			if (easing != null) {
				easing.Increase (Time.deltaTime);
				canvasGroup.alpha = easing.Current;

				if (easing.EndReached) {
					easing = null;

					if (state == State.FadeIn) {
						state = State.On;
					}

					if (state == State.FadeOut) {
						state = State.Off;
						gameObject.SetActive (false);
					}
				}
			}
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
		}

		public void Reset()
		{
			canvasGroup.alpha = 0f;

			// Makes the overlay transparent and repositions it with the last stored id.
			setPosition (UI_ID);
		}
	}
}
