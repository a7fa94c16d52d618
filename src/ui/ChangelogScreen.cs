/*
 * A screen with an OK button; pressing it, or the device back button, ends the screen by invoking
 * the configured EndedCallback once. Reset registers the back handler, Show adds the button
 * listener, and pool release removes both.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;


using aldetor;
using aldetor.config;

namespace aldetor.ui
{
	public class ChangelogScreen : IScreen, IPoolingAware
	{
		public Button OKButton;

		public class Config
		{
			public Action EndedCallback;
		}

		private ChangelogScreen.Config config;

		public void onObjectReleased( GameObject _releasedObject )
		{
			OKButton.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}

		private void onBackButton()
		{
			onButton();
		}

		public override void Init( object _data )
		{
			// Data that is not a Config leaves config null, and both buttons then do nothing.
			config = _data as ChangelogScreen.Config;
		}

		public override void Show( bool _firstTime )
		{
			OKButton.onClick.AddListener( onButton );
		}

		private void onButton()
		{
			if( config != null && config.EndedCallback != null )
			{
				// Clearing the callback first makes it one-shot, so repeated presses, or a back
				// press after OK, invoke nothing more.
				Action tempCallback = config.EndedCallback;
				config.EndedCallback = null;
				tempCallback();
			}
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
