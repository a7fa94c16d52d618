/*
 * On start, shows UI only when the game's AB group matches ABGroup, with Not inverting the match.
 */
using UnityEngine;

namespace aldetor.ui
{
	public class ABGroupAwareUI : MonoBehaviour
	{
		// put here all groups
		public bool Not;
		public string ABGroup;

		public GameObject UI;

		void Start()
		{
			bool contains = GameContext.Instance.ABGroup == ABGroup;
			if( Not )
				contains = !contains;

			UI.SetActive( contains );
		}
	}
}
