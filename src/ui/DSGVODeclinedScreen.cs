/*
 * A dismissable screen where the click catcher, BackButton and the device back button all close it
 * by invoking ClosedCallback at most once per config.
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
	public class DSGVODeclinedScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		public Button BackButton;

		public class Config
		{
			public Action ClosedCallback;
		}

		private Config config = null;

		void OnDestroy()
		{
			// Unity calls this when the object is destroyed, so listeners and the back-button
			// registration are removed even if the pool never released it.
			onObjectReleased( null );
		}

		public void onObjectReleased( GameObject _releasedObject )
		{
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );

			ClickCatcher.onClick.RemoveAllListeners();
			BackButton.onClick.RemoveAllListeners();
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}

		private void callClosedCallback()
		{
			if( config != null && config.ClosedCallback != null )
			{
				// The callback is cleared before it runs, so a second click during or after
				// closing does nothing.
				Action tempCallback = config.ClosedCallback;
				config.ClosedCallback = null;
				tempCallback();
			}
		}

		private void onBackButton()
		{
			callClosedCallback();
		}

		public override void Init( object _data )
		{
			this.config = _data as Config;
		}

		public override void Show( bool _firstTime )
		{
			ClickCatcher.onClick.AddListener( onBackButton );
			BackButton.onClick.AddListener( onBackButton );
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
