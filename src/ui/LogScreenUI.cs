/*
 * Displays the Text from its Config and closes through a one-shot ClosedCallback when the click
 * catcher or device back button is pressed. Reset wires both handlers and pool release removes
 * them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace aldetor.ui
{
	public class LogScreenUI : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		public Text Text;

		public class Config
		{
			public Action ClosedCallback;
			public String Text;
		}

		private Config config = null;

		public void onObjectReleased( GameObject _releasedObject )
		{
			ClickCatcher.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}

		public void Reset()
		{
			ClickCatcher.onClick.AddListener( onClickCatcher );
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}

		private void onBackButton()
		{
			onClickCatcher();
		}

		private void onClickCatcher()
		{
			if( config != null && config.ClosedCallback != null )
			{
				// Clearing the callback before the call keeps a click and a back press from both
				// closing the screen.
				Action tempCallback = config.ClosedCallback;
				config.ClosedCallback = null;
				tempCallback();
			}
		}

		public override void Init( object _data )
		{
			// When the data is not a Config, the label keeps its previous text and clicks do
			// nothing.
			config = _data as Config;
			if( config != null )
			{
				Text.text = config.Text;
			}
		}

		public override void Show( bool _firstTime )
		{
		}

		public override void FadeIn( Action _callback )
		{
			_callback();
		}

		public override void FadeOut( Action _callback )
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			return new SerializableData( 1 );
		}

		public override void Deserialize( SerializableData _data )
		{
		}
	}
}
