using UnityEngine;
using System;

namespace aldetor.ui
{
	/// <summary>
	/// Base of every screen and overlay. Screens are pooled prefabs that a ScreenController shows:
	/// opening runs Init(config), Show(true) and FadeIn; a screen covered by another has its
	/// Serialize() kept, fades out and goes back to the pool; uncovering it runs Init(config),
	/// Deserialize, Show(false) and FadeIn on a pooled instance; closing runs FadeOut and then
	/// releases the instance to the pool.
	/// Declares no Unity messages, so the Awake/Update/OnDestroy of the screens are not hidden.
	/// </summary>
	public abstract class IScreen : MonoBehaviour
	{
		private ScreenController screenController;

		/// <summary>
		/// The controller that showed this instance, set before Init. Null on a prefab.
		/// </summary>
		public ScreenController ScreenController
		{
			get
			{
				return screenController;
			}
			set
			{
				screenController = value;
			}
		}

		/// <summary>
		/// The Prefetchable id of the prefab. Instances copy it from their prefab, so an instance
		/// and its prefab give the same id; null without a Prefetchable.
		/// </summary>
		public string GetScreenId()
		{
			Prefetchable prefetchable = GetComponent<Prefetchable>();
			if( prefetchable == null )
			{
				return null;
			}
			return prefetchable.Id;
		}

		/// <summary>
		/// Receives the config the screen was pushed with (mostly the screen's nested Config class,
		/// or null).
		/// </summary>
		public abstract void Init( object _data );

		/// <summary>
		/// True when the screen is opened, false when it is shown again after the screen above it
		/// closed.
		/// </summary>
		public abstract void Show( bool _firstTime );

		/// <summary>
		/// Runs after Show. The screen must call _callback when its fade is done.
		/// </summary>
		public abstract void FadeIn( Action _callback );

		/// <summary>
		/// Runs before the screen is released to the pool. The screen must call _callback when its
		/// fade is done.
		/// </summary>
		public abstract void FadeOut( Action _callback );

		/// <summary>
		/// The state to keep while another screen covers this one; the instance itself goes back
		/// to the pool meanwhile.
		/// </summary>
		public abstract SerializableData Serialize();

		/// <summary>
		/// Gets back what Serialize returned, after Init and before Show(false).
		/// </summary>
		public abstract void Deserialize( SerializableData _data );
	}
}
