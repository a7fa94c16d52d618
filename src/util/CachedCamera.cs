/*
 * Looks up Camera.main lazily and keeps it, repeating the lookup only when the cached camera is
 * missing or destroyed.
 */
using UnityEngine;

namespace aldetor.util
{
	public class CachedCamera
	{
		private Camera mainCam;

		public Camera Main
		{
			get
			{
				if (!this.mainCam)
				{
					this.mainCam = Camera.main;
				}
				return this.mainCam;
			}
		}
	}
}
