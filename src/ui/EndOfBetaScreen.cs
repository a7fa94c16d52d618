/*
 * A screen that reports through EndedCallback whether the reset button (true) or the click catcher
 * (false) was pressed. Show adds the listeners and pool release removes them.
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
	public class EndOfBetaScreen : IScreen, IPoolingAware
	{
		public Button ResetButton;
		public Button Clickcatcher;

		public class Config
		{
			public Action<bool> EndedCallback;
		}

		private EndOfBetaScreen.Config config;

		public override void Init( object _data )
		{
			// Data that is not a Config leaves config null, making both buttons do nothing.
			config = _data as EndOfBetaScreen.Config;
		}

		public void onObjectReleased( GameObject _releasedObject )
		{
			ResetButton.onClick.RemoveAllListeners();
			Clickcatcher.onClick.RemoveAllListeners();
		}

		/// <summary>
		/// No device back-button handler is registered for this screen.
		/// </summary>
		public void Reset()
		{
		}



		public override void Show( bool _firstTime )
		{
			ResetButton.onClick.AddListener( onResetButton );
			Clickcatcher.onClick.AddListener( onClickcatcher );
		}

		private void onClickcatcher()
		{
			// The callback is not cleared after use, so each further click invokes it again with
			// its value.
			if( config != null && config.EndedCallback != null )
			{
				config.EndedCallback( false );
			}
		}

		private void onResetButton()
		{
			if( config != null && config.EndedCallback != null )
			{
				config.EndedCallback( true );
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
