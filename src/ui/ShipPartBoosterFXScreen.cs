/*
 * Runs a reward screen in stages. An intro effect fades in, reward boxes are spawned at fixed
 * positions and faded in one by one, each box is opened by a click, and a final click fades
 * everything out. The intro's switch to Loop spawns the boxes. Opened and FadedOut counts from the
 * boxes move the screen to waiting for a click and then to the intro's fade-out, whose Ended state
 * runs the close callback. Subscriptions are dropped on pool release, and Reset clears the state
 * and counters.
 */
using aldetor.config;
using aldetor.util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ShipPartBoosterFXScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;

		public class BoosterRewardEntry
		{
			public ShipPartConfig ShipPart;
			public Action Transaction;
		}

		public class Config
		{
			public Action CloseCallback;
			/// <summary>
			/// One entry per box; AddShipPart pairs a part with the action run when its box is
			/// clicked.
			/// </summary>
			public List<BoosterRewardEntry> rewards = new List<BoosterRewardEntry> ();

			public void AddShipPart(ShipPartConfig _shipPart, Action _transaction)
			{
				BoosterRewardEntry rewardEntry = new BoosterRewardEntry ();
				rewardEntry.ShipPart = _shipPart;
				rewardEntry.Transaction = _transaction;

				rewards.Add (rewardEntry);
			}
		}

		[Header("Intro")]
		public Prefetchable Intro;

		public enum State {
			None,
			FadeInIntro,
			FadeInBoxes,
			WaitForBoxes,
			WaitForClick,
			FadeOutBoxes,
			FadeOut
		}

		private Config config;
		private State state = State.None;

		private PurchaseSucceededFX introFX;

		public Prefetchable BoosterBox;
		public float timeBetweenBoxes;
		public Transform IntroContent;

		[Header("Boxes")]
		public List<Transform> Positions = new List<Transform> ();

		private List<ShipPartRewardBoxUI> boxes = new List<ShipPartRewardBoxUI> ();
		private int fadeBoxIdx = 0;
		private float timeElapsed = 0f;
		private int openBoxCount = 0;
		private int fadeOutBoxCount = 0;
		private bool eventsRegistered = false;


		/// <summary>
		/// Unsubscribes from the pooled boxes and intro effect so their later reuse does not call
		/// back into this screen.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			for (int i = 0; i < boxes.Count; i++) {
				boxes [i].Opened -= onBoxOpened;
				boxes [i].FadedOut -= onBoxFadeOut;
			}
			boxes.Clear ();

			if (introFX != null) {
				introFX.StateChanged -= introFXStateChanged;
			}

			ClickCatcher.onClick.RemoveAllListeners ();
			eventsRegistered = false;
		}

		public void Reset()
		{
			state = State.None;
			openBoxCount = 0;
			fadeOutBoxCount = 0;
		}

		public override void Init(object _data)
		{
			// A non-Config argument leaves config null, in which case no boxes are spawned and no
			// close callback runs.
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
			// show intro
			GameObject introFxObj = PooledObjectManager.Instance.GetObject (Intro);
			introFX = introFxObj.GetComponent<PurchaseSucceededFX> ();
			// Parented with worldPositionStays false and then zeroed, so the effect sits at
			// IntroContent's origin.
			introFX.transform.SetParent (null, false);
			introFX.transform.SetParent (IntroContent, false);
			introFX.transform.localPosition = Vector3.zero;
			introFX.StateChanged += introFXStateChanged;

			introFX.StartFx (false);

			state = State.FadeInIntro;
		}

		private void introFXStateChanged(LoopingFX _loopingFx)
		{
			if (_loopingFx.State == LoopingFXState.Loop) {
				if (config != null) {

					// spawn boxes
					int count = Math.Min (Positions.Count, config.rewards.Count);

					for (int i = 0; i < count; i++) {

						GameObject boxObj = PooledObjectManager.Instance.GetObject (BoosterBox);
						boxObj.transform.SetParent (null, false);
						boxObj.transform.SetParent (Positions [i], false);
						boxObj.transform.localPosition = Vector3.zero;

						ShipPartRewardBoxUI boxLogic = boxObj.GetComponent<ShipPartRewardBoxUI> ();

						BoosterRewardEntry entry = config.rewards [i];

						boxLogic.SetShipPart (entry.ShipPart, entry.Transaction);
						boxLogic.Opened += onBoxOpened;
						boxLogic.FadedOut += onBoxFadeOut;

						boxes.Add (boxLogic);

					}

					// after the first loop we start animating the boxes in
					if (state == State.FadeInIntro) {
						fadeInBoxes ();
					}

				}
			}

			if (_loopingFx.State == LoopingFXState.Ended) {
				if (config != null) {

					if (config.CloseCallback != null) {
						// Cleared before invoking so the callback runs at most once for this
						// Config.
						Action callback = config.CloseCallback;
						config.CloseCallback = null;
						callback.Invoke ();
					}

				}
			}
		}

		private void onBoxFadeOut()
		{
			fadeOutBoxCount++;

			// The intro fades out only after every box has reported FadedOut.
			if (fadeOutBoxCount >= boxes.Count) {
				state = State.FadeOut;
				introFX.TriggerFadeOut();
			}
		}

		private void onBoxOpened()
		{
			openBoxCount++;

			// once all boxes are opened wait for touch
			if (openBoxCount >= boxes.Count) {

				state = State.WaitForClick;

				// The listener is added once per use; eventsRegistered is reset on pool release
				// along with the listeners.
				if (!eventsRegistered) {
					ClickCatcher.onClick.AddListener (onClickCatcher);
					eventsRegistered = true;
				}

			}
		}

		private void onClickCatcher()
		{
			if (state == State.WaitForClick) {
				fadeOutBoxes ();
			}
		}

		private void fadeOutBoxes()
		{
			state = State.FadeOutBoxes;

			for (int i = 0; i < boxes.Count; i++) {
				boxes [i].FadeOut ();
			}
		}

		private void fadeInBoxes()
		{
			state = State.FadeInBoxes;
			fadeBoxIdx = 0;
			timeElapsed = 0f;
		}

		private void Update()
		{
			if (state == State.FadeInBoxes) {
				// timeElapsed counts down from 0, so the first box fades in on the first frame and
				// each later one after timeBetweenBoxes. With 3 boxes and 0.5 s they appear near
				// 0, 0.5 and 1.0 s, and the state becomes WaitForBoxes about 0.5 s after that.
				timeElapsed -= Time.deltaTime;
				if (timeElapsed <= 0f) {

					timeElapsed += timeBetweenBoxes;

					if (fadeBoxIdx < boxes.Count) {

						boxes [fadeBoxIdx].FadeIn ();
						fadeBoxIdx++;

					} else {

						state = State.WaitForBoxes;

					}
				}
			}
		}

		public override void FadeIn(Action _callback)
		{
			// No transition animation; the callback runs immediately.
			_callback ();
		}

		public override void FadeOut(Action _callback)
		{
			_callback ();
		}

		public override SerializableData Serialize()
		{
			return new SerializableData (1);
		}

		public override void Deserialize(SerializableData _data)
		{
			// not persisted
		}
	}
}
