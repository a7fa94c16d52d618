/*
 * Reads touches each frame, records tap down and up to UserBehaviourTracker in viewport
 * coordinates, and passes each touch with its derived state to checkTouch. checkTouch raycasts
 * through the UI event system. A hit on UI blocks gameplay, and a release over a button logs a
 * click labelled with its tutorial id or object name. A touch that begins off the UI, while
 * touches are not ignored, reaches processTouch. processTouch checks a flying-chest tap, shows a
 * tap effect, projects the touch onto the ground plane and fires missiles at the nearest enemy.
 * MonkeyTouch enters processTouch directly, without the UI checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class TouchController : MonoBehaviour
	{
		/// <summary>
		/// Singleton field set by Awake; Instance stays null until a component has woken.
		/// </summary>
		private static TouchController instance;

		private aldetor.util.CachedCamera cam = new aldetor.util.CachedCamera();

		private int currentFinger = -1;

		private bool ignoreTouches;

		private Plane levelPlane;

		public static TouchController Instance
		{
			get
			{
				return TouchController.instance;
			}
		}

		private void Awake()
		{
			if (TouchController.instance != null && TouchController.instance.GetInstanceID() != base.GetInstanceID())
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				TouchController.instance = this;
				// Horizontal plane through the origin, with its normal pointing up, onto which
				// screen taps are projected.
				this.levelPlane = new Plane(Vector3.up, Vector3.zero);
			}
		}

		public void IgnoreTouches()
		{
			this.ignoreTouches = true;
		}

		public void EnableTouches()
		{
			this.ignoreTouches = false;
		}

		private void Update()
		{
			// touchState and touchPosition are declared outside the loop, so a touch in an unmatched phase reuses
			// the previous touch's state and position.
			TouchState touchState = TouchState.None;
			Vector2 touchPosition = Vector2.zero;
			if (Input.touchCount > 0)
			{
				// Every active touch is handled, so several fingers can each trigger processing in
				// the same frame.
				for (int i = 0; i < Input.touchCount; i++)
				{
					Touch touch = Input.touches[i];
					if (touch.phase == TouchPhase.Began)
					{
						UserBehaviourTracker.Instance.TrackTapDown(touch.fingerId, this.cam.Main.ScreenToViewportPoint(touch.position));
					}
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{
						UserBehaviourTracker.Instance.TrackTapUp(touch.fingerId, this.cam.Main.ScreenToViewportPoint(touch.position));
					}
					if (touch.phase == TouchPhase.Began)
					{
						touchState = TouchState.Down;
					}
					else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
					{
						touchState = TouchState.Pressed;
					}
					else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{
						touchState = TouchState.Up;
					}
					if (touchState != TouchState.None)
					{
						touchPosition = touch.position;
					}
					this.checkTouch(touchPosition, touchState);
				}
			}
		}

		private void checkTouch(Vector2 _touchPosition, TouchState _touchState)
		{
			bool touchOnUI = false;
			if (_touchState == TouchState.Down)
			{
				TouchTutorial.NotifyTouch();
			}
			if (_touchState != TouchState.None && EventSystem.current != null)
			{
				PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
				pointerEventData.position = _touchPosition;
				List<RaycastResult> raycastResults = new List<RaycastResult>();
				EventSystem.current.RaycastAll(pointerEventData, raycastResults);
				if (raycastResults.Count > 0)
				{
					touchOnUI = true;
					if (_touchState == TouchState.Up)
					{
						// Keeps only hits on objects that have a Button and sorts them by
						// descending depth, so the frontmost button comes first.
						List<RaycastResult> buttonHits = raycastResults.FindAll((RaycastResult _result) => _result.gameObject.GetComponent<Button>() != null);
						buttonHits.Sort((RaycastResult _r1, RaycastResult _r2) => _r2.depth.CompareTo(_r1.depth));
						if (buttonHits.Count > 0)
						{
							string clickLabel = buttonHits[0].gameObject.name;
							TutorialAwareButton tutorialButton = buttonHits[0].gameObject.GetComponent<TutorialAwareButton>();
							if (tutorialButton != null && !string.IsNullOrEmpty(tutorialButton.TutorialId))
							{
								clickLabel = tutorialButton.TutorialId;
							}
							UserBehaviourTracker.Instance.TrackUIClick(clickLabel, this.cam.Main.ScreenToViewportPoint(_touchPosition));
						}
					}
				}
			}
			// Gameplay needs a Down state off the UI while touches are not ignored; UI raycasting
			// and click tracking above still run while touches are ignored.
			if (!this.ignoreTouches && !touchOnUI && _touchState == TouchState.Down)
			{
				this.processTouch(_touchPosition);
			}
		}

		/// <summary>
		/// Skips the UI raycast and the Down-state check; ignoreTouches still applies inside
		/// processTouch.
		/// </summary>
		public void MonkeyTouch(Vector2 _position)
		{
			this.processTouch(_position);
		}

		private void processTouch(Vector2 _touchPosition)
		{
			if (!this.ignoreTouches)
			{
				if (FlyingChestContext.Instance != null)
				{
					FlyingChestContext.Instance.CheckTap(_touchPosition);
				}
				if (PlayerShipHelper.PlayerShip != null)
				{
					if (InGameUIController.Instance != null)
					{
						InGameUIController.Instance.AddTapEffect(_touchPosition);
					}
					Ray ray = this.cam.Main.ScreenPointToRay(_touchPosition);
					float distance = 0f;
					// The distance along the camera ray to the ground plane gives the tap's world
					// point, which is used to find the nearest enemy.
					this.levelPlane.Raycast(ray, out distance);
					Vector3 point = ray.GetPoint(distance);
					Enemy nearestEnemy = EnemyManager.Instance.GetNearestEnemy(point);
					MissileLauncher missileLauncher = PlayerShipHelper.PlayerShip.missileLauncher;
					if (missileLauncher != null)
					{
						GameObject target = null;
						if (nearestEnemy != null)
						{
							target = nearestEnemy.gameObject;
						}
						// The missile count comes from the boost system, starting from a base of
						// 1. The int counter is compared with the double, so a fractional count
						// rounds up: 2.5 fires three missiles.
						double missileCount = BoostHelper.CalculateBoostedValue(1.0, BoostQueryType.MissileMultiplicator, null);
						for (int i = 0; i < missileCount; i++)
						{
							// target may be null when no enemy exists, and Shoot is still
							// called with it.
							missileLauncher.Shoot(target);
						}
					}
				}
			}
		}
	}
}
