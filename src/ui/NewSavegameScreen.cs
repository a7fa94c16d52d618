/*
 * Tells the player about a newer cloud savegame, showing its highest sector and dimension, and
 * hands control back through EndedCallback when Update is pressed. The back button is registered
 * while shown but does nothing, so only the button ends the screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.ui;

namespace aldetor.ui
{
	public class NewSavegameScreen : IScreen, IPoolingAware
	{
		public class Config
		{
			/// <summary>
			/// Left null, pressing Update does nothing.
			/// </summary>
			public Action EndedCallback;
            public string CloudHighestSector;
            public string CloudDimension;
		}

		public Button UpdateButton;
        public LocalizableText CloudStateText;


		private Config config;
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			UpdateButton.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

        void OnDestroy()
        {
            // Also unregisters on destroy, in case the object is destroyed without being released
            // to the pool.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
				
		private void onBackButton()
		{
			
		}

		public override void Init(object _data)
		{
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
			// Adds the listener on every Show; onObjectReleased removes all listeners.
			UpdateButton.onClick.AddListener(onUpdateButton);

            if (config != null)
            {
                // Both cloud values go to the localized text as its two format arguments.
                CloudStateText.SetText(config.CloudHighestSector, config.CloudDimension);
            }
		}

		private void onUpdateButton()
		{
            if(config != null && config.EndedCallback != null)
                config.EndedCallback();
		}
		
		public override void FadeIn(Action _callback)
		{
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}
		
		/// <summary>
		/// Writes no screen state; Deserialize reads none.
		/// </summary>
		public override SerializableData Serialize()
		{
			return new global::aldetor.SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
