/*
 * A choice screen that reports Accepted or Denied from its two buttons, or CloseGame from the
 * device back button, through a one-shot ClosedCallback. A third button opens a policy link.
 * Registration follows the pooling hooks: Reset registers the back handler, Show adds the button
 * listeners, and release or destruction removes them.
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
	public class DSGVOScreen : IScreen, IPoolingAware
	{
		public Button PolicyButton;
		public String PolicyLinkDE;

		public String PolicyLinkEN;
		public Button AcceptButton;
		public Button DenyButton;

		/// <summary>
		/// The value handed to ClosedCallback tells the caller which way the screen was left.
		/// </summary>
		public enum DSVGOChoice
		{
			Denied,
			Accepted,
			CloseGame
		}

		public class Config
		{
			public Action<DSVGOChoice> ClosedCallback;
		}

		private Config config = null;

		void OnDestroy()
		{
			onObjectReleased( null );
		}

		public void onObjectReleased( GameObject _releasedObject )
		{
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );

			AcceptButton.onClick.RemoveAllListeners();
			DenyButton.onClick.RemoveAllListeners();

			PolicyButton.onClick.RemoveAllListeners();
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}

		private void callClosedCallback( DSVGOChoice _choice )
		{
			if( config != null && config.ClosedCallback != null )
			{
				Action<DSVGOChoice> tempCallback = config.ClosedCallback;
				// Clearing first means only the first choice is reported; later clicks on any
				// button are ignored until a new config is set.
				config.ClosedCallback = null;
				tempCallback( _choice );
			}
		}

		private void onBackButton()
		{
			callClosedCallback( DSVGOChoice.CloseGame );
		}

		public override void Init( object _data )
		{
			this.config = _data as Config;
		}

		public override void Show( bool _firstTime )
		{
			AcceptButton.onClick.AddListener( onAcceptbutton );
			DenyButton.onClick.AddListener( onDenyButton );
			PolicyButton.onClick.AddListener( onPolicyButton );
		}

		private void onPolicyButton()
		{
			// A German system language selects PolicyLinkDE; every other language gets
			// PolicyLinkEN.
			if( Application.systemLanguage == SystemLanguage.German )
				Application.OpenURL( PolicyLinkDE );
			else
				Application.OpenURL( PolicyLinkEN );
		}

		private void onAcceptbutton()
		{
			callClosedCallback( DSVGOChoice.Accepted );
		}

		private void onDenyButton()
		{
			callClosedCallback( DSVGOChoice.Denied );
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
