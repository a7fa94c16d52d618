/*
 * Confirmation dialog that shows a source and a destination item with counts and reports the
 * user's choice through Config.ClosedCallback. Init fills in the images and counts and subscribes
 * Yes and No, Reset adds the back-button and click-catcher handlers, and onObjectReleased removes
 * all of them. Yes reports true, while No, the back button and the click catcher report false.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ResourceConverterConfirmOverlay : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		public Image SourceImage;
		public LocalizableText SourceCount;
		public Image DestinationImage;
		public LocalizableText DestinationCount;
		public TutorialAwareButton YesButton;
		public TutorialAwareButton NoButton;

		public class Config
		{
			public WalletManager.ConsumableItemType SourceType;
			public WalletManager.ConsumableItemType DestinationType;
			public int SourceCount;
			public int DestinationCount;
			public System.Action<bool> ClosedCallback;
		}

		private Config config;
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.RemoveAllListeners();
			YesButton.Clicked -= onYesButton;
			NoButton.Clicked -= onNoButton;
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.AddListener(onClickCatcher);
		}

		/// <summary>
		/// The callback is nulled before it runs, so only the first close path reaches the caller
		/// and any later one does nothing.
		/// </summary>
		private void callClosedCallback(bool _val)
		{
			if (config != null && config.ClosedCallback != null)
			{
				var action = config.ClosedCallback;
				config.ClosedCallback = null;
				action(_val);
			}
		}

		private void onClickCatcher()
		{
			callClosedCallback(false);
		}

		private void onBackButton()
		{
			onClickCatcher();
		}

		public override void Init(object _data)
		{
			config = _data as Config;
			// Without a Config the images and counts keep their previous values, but Yes and No
			// are still subscribed below.
			if (config != null)
			{
				var sourceConfig = ItemManager.Instance.GetConfigByType(config.SourceType);
				SourceImage.sprite = sourceConfig.Image;
				SourceCount.SetText(config.SourceCount);
				
				// Both images come from ItemManager configs for the types the caller supplied; the
				// counts are shown as given, with no check against the wallet.
				var destConfig = ItemManager.Instance.GetConfigByType(config.DestinationType);
				DestinationImage.sprite = destConfig.Image;
				DestinationCount.SetText(config.DestinationCount);
			}

			YesButton.Clicked += onYesButton;
			NoButton.Clicked += onNoButton;
		}

		private void onNoButton(TutorialAwareButton _obj)
		{
			callClosedCallback(false);
		}

		private void onYesButton(TutorialAwareButton _obj)
		{
			callClosedCallback(true);
		}

		public override void Show(bool _firstTime)
		{
		}

		public override void FadeIn(System.Action _callback)
		{
			_callback();
		}

		public override void FadeOut(System.Action _callback)
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			var result = new SerializableData(1);
			return result;
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
