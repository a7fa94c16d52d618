/*
 * Popup that lists a banner for each active promotion and reports closing through a callback in
 * its Config. Init sorts the promotions by their configured Order, takes a pooled banner for each
 * assigned reference, wires its Closed event and sizes the background to fit. Reset syncs the
 * do-not-show-today toggle and registers input handlers once. cleanup, which runs on release and
 * on destroy, removes those handlers and returns the banners to the pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using aldetor.util;
using aldetor.config;
using aldetor.tracking;
using UnityEngine.UI;
using aldetor.ui;

namespace aldetor.ui
{
	public class PromoScreen : IScreen, IPoolingAware
	{
		public class Config
		{
			public Action ClosedCallback = null;
			public bool CloseOnToggle = false;
			public bool WithoutFading = false;
		}

		public CanvasGroup Canvas = null;
		public RectTransform Background = null;
		public RectTransform Content = null;
		public float HeightOffset = 0.0f;
		public float MaxHeight = 0.0f;
		public Button ClickCatcher = null;
		public TutorialAwareButton CloseButton = null;
		public ToggleButton NoMoreToday = null;
	
		private Config config;

		private List<GameObject> entries = new List<GameObject>();

		/// <summary>
		/// Guards Reset so repeated calls before cleanup do not register the handlers twice.
		/// </summary>
		private bool eventsRegistered = false;
	
		private Action fadingCallback;
		private ValueEasing alphaEasing;
	
		public void onObjectReleased(GameObject _releasedObject)
		{
			cleanup();
		}

		void OnDestroy()
		{
			cleanup();
		}

		void cleanup()
		{
			CloseButton.Clicked -= onCloseButton;
			NoMoreToday.StateChanged -= ToggleStateCanged;
		
			ClickCatcher.onClick.RemoveAllListeners();

			Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);

			eventsRegistered = false;

			cleanupEntries();
		}
	
		public void Reset()
		{
			// The toggle is on when the popup may no longer be shown today.
			NoMoreToday.State = !PromotionManager.Instance.CanShowPopupToday;

			if (!eventsRegistered)
			{
				CloseButton.Clicked += onCloseButton;
				NoMoreToday.StateChanged += ToggleStateCanged;
				ClickCatcher.onClick.AddListener(this.onClickCatcher);
	
				Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);

				eventsRegistered = true;
			}
		}
	
		/// <summary>
		/// Maps StarterKit to 0, DarkMatterPromo to 1, CrystalPromo to 2 and any other group to 3.
		/// </summary>
		private int getSortOrder(PromotionGroup _group)
		{
			if (_group == PromotionGroup.StarterKit)
			{
				return 0;
			}

			if (_group == PromotionGroup.DarkMatterPromo)
			{
				return 1;
			}

			if (_group == PromotionGroup.CrystalPromo)
			{
				return 2;
			}

			return 3;
		}
	
		public override void Init(object _data)
		{
			config = _data as Config;

			List<PromotionManager.PromotionState> promos = PromotionManager.Instance.ActivePromotions;

			// Every promotion's banner reference is collected and handed to EnsureSync before any
			// banner prefab is fetched.
			List<IWeakReference> prefetchSet = new List<IWeakReference>();

			for (int i = 0; i < promos.Count; i++)
			{
				PromotionConfig promo = PromotionManager.Instance.GetById(promos[i].PromotionId);

				prefetchSet.Add(promo.BannerReference);
			}

			AssetCache.Instance.EnsureSync(prefetchSet);
		
			// Sorts the ActivePromotions list in place by ascending Order; for example, orders 3,
			// 1, 2 become 1, 2, 3.
			promos.Sort(
				delegate(PromotionManager.PromotionState _promo1, PromotionManager.PromotionState _promo2)
				{
					PromotionConfig promo1 = PromotionManager.Instance.GetById(_promo1.PromotionId);
					PromotionConfig promo2 = PromotionManager.Instance.GetById(_promo2.PromotionId);

					return promo1.Order.CompareTo(promo2.Order);
				}
			);

			cleanupEntries();
		
			for (int i = 0; i < promos.Count; i++)
			{
				PromotionConfig promo = PromotionManager.Instance.GetById(promos[i].PromotionId);

				Debug.Log(promo.name);

				if (promo.BannerReference.IsAssigned)
				{
					Prefetchable prefab = AssetCache.Instance.GetObject<Prefetchable>(promo.BannerReference);
	
					GameObject newEntry = PooledObjectManager.Instance.GetObject(prefab);

					newEntry.transform.SetParent(null);
					newEntry.transform.SetParent(Content);
					newEntry.transform.SetAsLastSibling();
					// Scale is reset because reparenting keeps the world transform, which can
					// leave the banner scaled.
					newEntry.transform.localScale = Vector3.one;

					IPromotionBannerUI container = newEntry.GetComponent<IPromotionBannerUI>();
					if (container != null)
					{
						container.SetPromotionState(promos[i]);
						container.Closed += onBannerClosed;
					}

					entries.Add(newEntry);
				}
			}

			// Forces layout now so Content.sizeDelta already reflects the new entries.
			LayoutRebuilder.ForceRebuildLayoutImmediate(Content);

			// Background height is the content height plus the offset, capped at MaxHeight. For
			// example, content 500 with offset 40 and MaxHeight 480 gives 480.
			float height = Content.sizeDelta.y + HeightOffset;
			if (height > MaxHeight)
			{
				height = MaxHeight;
			}
		
			Background.sizeDelta = new Vector2(Background.sizeDelta.x, height);
			Background.localPosition = Vector3.zero;
		}

		void cleanupEntries()
		{
			// Unhooks each banner before returning it to the pool, so a reused banner cannot call
			// back into this screen.
			for (int i = 0; i < entries.Count; i++)
			{
				GameObject entry = entries[i];
				IPromotionBannerUI container = entry.GetComponent<IPromotionBannerUI>();
				if (container != null)
				{
					container.Closed -= onBannerClosed;
				}

				PooledObjectManager.Instance.ReleaseObject(entry);
			}

			entries.Clear();
		}

		private void onBannerClosed()
		{
			callClosedCallback();
		}

		public override void Show(bool _firstTime)
		{
		}

		private void callClosedCallback()
		{
			if (config != null && config.ClosedCallback != null)
			{
				// Cleared before invoking, so the callback runs at most once per config, whichever
				// close path triggers it.
				Action closedCallback = config.ClosedCallback;
				config.ClosedCallback = null;

				closedCallback();
			}
		}

		private void ToggleStateCanged()
		{
			PromotionManager.Instance.SetDontShowPopupToday(NoMoreToday.State);

			// Turning the toggle on closes the popup only when CloseOnToggle is set; turning it
			// off just records the choice.
			if (NoMoreToday.State && config != null && config.CloseOnToggle)
			{
				callClosedCallback();
			}
		}

		void onBackButton()
		{
			onCloseButton(null);
		}

		void onClickCatcher()
		{
			onCloseButton(null);
		}

		void onCloseButton(TutorialAwareButton _tutorialAwareButton)
		{
			callClosedCallback();
		}
	
		public override void FadeIn(Action _callback)
		{
			if (config != null && config.WithoutFading)
			{
				_callback();
				return;
			}

			fadingCallback = _callback;
			Canvas.alpha = 0.0f;
			// Alpha eases from 0 to 1 with duration 0.2, advanced by Time.deltaTime in Update, and
			// the callback runs when the easing ends.
			alphaEasing = new ValueEasing (0.0f, 1.0f, 0.2f, SplineEasing.QuadOut);
		}
	
		public override void FadeOut(Action _callback)
		{
			if (config != null && config.WithoutFading)
			{
				_callback();
				return;
			}

			fadingCallback = _callback;
			alphaEasing = new ValueEasing (1.0f, 0.0f, 0.2f, SplineEasing.QuadOut);
		}

		void Update()
		{
			if (alphaEasing != null)
			{
				alphaEasing.Increase (Time.deltaTime);
				Canvas.alpha = alphaEasing.Current;

				if (alphaEasing.EndReached)
				{
					alphaEasing = null;
				
					// The callback is taken and cleared before it runs, so a callback that starts
					// a new fade keeps its own callback.
					Action callback = fadingCallback;
					fadingCallback = null;
			
					if (callback != null)
					{
						callback();
					}
				}
			}
		}
	
		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
