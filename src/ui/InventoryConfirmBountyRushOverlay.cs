/*
 * Confirmation overlay whose Config chooses between a crystal purchase button and an item-use
 * button, showing Cost on the visible one. Either button reports true to CloseCallback, while the
 * click catcher and back key report false. Init adds the listeners on each show and Reset
 * registers the back key. onObjectReleased removes both so the pooled object can be reused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class InventoryConfirmBountyRushOverlay : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		public Text ItemCount;
		public TutorialAwareButton UseItemButton;

		public Text Cost;
		public TutorialAwareButton BuyButton;

		private Config config;
		
		public class Config 
		{
			public Boolean CrystalMode;
			public double Cost;
			public Action<Boolean> CloseCallback;
		}
	
		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.RemoveAllListeners();
			BuyButton.Clicked -= onBuyButton;
			UseItemButton.Clicked -= onBuyButton;
		}
		
		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		public override void Init(object _data)
		{
			// A missing or wrong-typed config leaves both buttons as they were, and callCallback
			// then does nothing.
			config = _data as Config;
			
			ClickCatcher.onClick.AddListener(onClickCatcher);

			if (config != null) {
				UseItemButton.gameObject.SetActive( !config.CrystalMode );
				BuyButton.gameObject.SetActive( config.CrystalMode );
				if (config.CrystalMode == true) 
				{
					BuyButton.Clicked += onBuyButton;
					Cost.text = GameUtil.DoubleToFormatedString(config.Cost);

				} else 
				{

					UseItemButton.Clicked += onBuyButton;
					// Outside crystal mode, Cost is written as the item count.
					ItemCount.text = GameUtil.DoubleToFormatedString(config.Cost);
				}
				
			}

		}
		
		public override void Show(bool _firstTime)
		{
		}
		
		private void callCallback(Boolean _val)
		{
			// The callback is cleared before the call, so it fires at most once per Config even if
			// several inputs arrive.
			if (config != null && config.CloseCallback != null)
			{
				Action<Boolean> cb = config.CloseCallback;
				config.CloseCallback = null;
				cb(_val);
			} 
		}
		
		private void onBackButton()
		{
			onClickCatcher();
		}

		private void onBuyButton( TutorialAwareButton _tutorialAwareButton)
		{
			callCallback(true);
		}
		
		private void onClickCatcher()
		{
			callCallback(false);
		}
		
		public override void FadeIn(Action _callback)
		{
			_callback();
		}
		
		public override void FadeOut(Action _callback)
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			SerializableData data = new SerializableData(1);
			
			return data;
		}
		
		public override void Deserialize(SerializableData _data)
		{
			
		}	
	
	}
}
