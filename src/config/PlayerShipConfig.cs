/*
 * Asset tying a player ship id to the prefetchable prefab used for that ship.
 */
using UnityEngine;

namespace aldetor.config
{
	[CreateAssetMenu( menuName = "AldeTor/Player Ship" )]
	public class PlayerShipConfig : ScriptableObject
	{
		[UUID] public string Id;

		public Prefetchable Prefab;
	}
}
