/*
 * Overlay that waits for FriendsManager to finish loading friends data and reports the outcome
 * through Config.ClosedCallback. It passes true once the data is loaded and false if the player
 * cancels, taps outside or presses back. Update polls DataLoaded every frame, and
 * callCloseCallback clears the callback before invoking it, so the caller hears at most one result
 * per Init. FadeIn and FadeOut call their callbacks at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace aldetor.ui
{
	/**
	 * Screen to wait until friends are loaded
	 */
	public class PleaseWaitFriendsOverlay : IScreen, IPoolingAware
	{
		public class Config
		{
			/// <summary>
			/// Gets true when loading finished and false when the wait was cancelled.
			/// </summary>
			public Action<bool> ClosedCallback;
		}
		
		public Button ClickCatcher;
		public TutorialAwareButton CancelButton;
		
		private PleaseWaitFriendsOverlay.Config config;

		public void onObjectReleased(GameObject _releasedObject)
		{
			// Undoes each registration made in Reset, so the two are expected to run in pairs.
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

			ClickCatcher.onClick.RemoveAllListeners();
			CancelButton.Clicked -= onCancelButton;
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
			
			ClickCatcher.onClick.AddListener(onClickCatcher);
			CancelButton.Clicked += onCancelButton;
		}
		
		private void callCloseCallback(bool _val)
		{
			if (config != null && config.ClosedCallback != null)
			{
				// The callback is taken and cleared before the call, so later frames or clicks
				// cannot fire it again.
				Action<bool> callback = config.ClosedCallback;
				config.ClosedCallback = null;
				callback(_val);
			}
		}

		private void onCancelButton(TutorialAwareButton _tutorialAwareButton)
		{
			callCloseCallback(false);
		}

		private void onClickCatcher()
		{
			// Taps outside the panel and the back button both count as cancelling.
			onCancelButton(null);
		}

		private void onBackButton()
		{
			onClickCatcher();
		}

		private void Update()
		{
			if (FriendsManager.Instance.DataLoaded)
			{
				callCloseCallback(true);
			}
		}

		public override void Init( object _data )
		{
			// Any other data type leaves config null, and then no close callback is ever called.
			config = _data as PleaseWaitFriendsOverlay.Config;
		}

		public override void Show( bool _firstTime )
		{
		}

		public override void FadeIn( Action _callback )
		{
			// No fade animation: the callback runs immediately.
			_callback();
		}

		public override void FadeOut( Action _callback )
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		public override void Deserialize( SerializableData _data )
		{
		}
	}
}
