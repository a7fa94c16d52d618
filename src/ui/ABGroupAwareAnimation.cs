/*
 * In each frame where the legacy Animation is idle, this replays its default clip if the game's AB
 * group equals ABGroup, or differs from it when Not is set. Matching groups therefore see the
 * animation loop.
 */
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent( typeof( Animation ) )]
	public class ABGroupAwareAnimation : MonoBehaviour
	{
		// put here all groups
		public bool Not;
		public string ABGroup;

		// use for Legacy
		private Animation AnimationComp;

		void Awake()
		{
			// use Legacy
			AnimationComp = GetComponent<Animation>();

			if( AnimationComp == null )
			{
				Debug.LogError( "ABGroupAwareAnimation: No Animation Component found!",
						  this.gameObject );
			}
		}

		void Update()
		{
			// use Legacy for all clips
			if( AnimationComp != null && AnimationComp.isPlaying == false )
			{
				bool contains = GameContext.Instance.ABGroup == ABGroup;
				if( Not )
					contains = !contains;

				if( contains )
				{
					AnimationComp.Play();
				}
			}
		}

	}
}
