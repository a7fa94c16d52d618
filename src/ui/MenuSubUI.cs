using UnityEngine;
using System;

namespace aldetor.ui
{
	/// <summary>
	/// Base for panels inside a screen. The owning screen calls onShow and onHide in pairs and
	/// listens to Closed, which a panel raises through NotifyClosed when it wants the screen to
	/// close.
	/// </summary>
	public abstract class MenuSubUI : MonoBehaviour
	{
		public event Action Closed;

		public abstract void onShow();

		public abstract void onHide();

		protected void NotifyClosed()
		{
			if( Closed != null )
			{
				Closed();
			}
		}
	}
}
