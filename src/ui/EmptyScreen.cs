/*
 * A screen with no content or state: setup and restore do nothing, and both fades finish by
 * calling their callback immediately.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
	public class EmptyScreen : IScreen
	{
		public override void Init( object _data )
		{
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
