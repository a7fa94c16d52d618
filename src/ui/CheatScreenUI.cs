/*
 * A screen that declares a display, hex digit and control buttons, and a LogScreen reference, but
 * whose lifecycle overrides do no work. Init, Show, Deserialize, release and Reset are empty, and
 * both fades complete by invoking their callback at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace aldetor.ui
{
	public class CheatScreenUI : IScreen, IPoolingAware
	{
		public Text Display;

		public Text NumberDisplay;

		public Button Num1;
		public Button Num2;
		public Button Num3;
		public Button Num4;
		public Button Num5;
		public Button Num6;
		public Button Num7;
		public Button Num8;
		public Button Num9;
		public Button Num0;
		public Button Del;
		public Button Enter;
		public Button NumA;
		public Button NumB;
		public Button NumC;
		public Button NumD;
		public Button NumE;
		public Button NumF;

		public Button Empty1;
		public Button Empty2;
		public Button ClickCatcher;


		public IScreen LogScreen;

		/// <summary>
		/// CloseCallback is not read anywhere in this class.
		/// </summary>
		public class Config
		{
			public Action CloseCallback;
		}

		public override void Init( object _data )
		{
		}

		public override void Show( bool _firstTime )
		{
		}

		/// <summary>
		/// Fading completes immediately with no visual transition.
		/// </summary>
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

		public void onObjectReleased( GameObject _releasedObject )
		{
		}

		public void Reset()
		{
		}
	}
}
