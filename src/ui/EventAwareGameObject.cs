/*
 * Toggles two object lists from an event's active flag: AwareObjects mirror the flag and
 * NegativeAwareObjects take the opposite.
 */
using UnityEngine;
using System.Collections.Generic;

using aldetor.config;

namespace aldetor.ui
{
	public class EventAwareGameObject : MonoBehaviour, IPoolingAware
	{
		// put here the event
		public EventConfig Event;

		public List<GameObject> AwareObjects = new List<GameObject>();
		public List<GameObject> NegativeAwareObjects = new List<GameObject>();

		public void onObjectReleased( GameObject _releasedObject )
		{
		}

		void Start()
		{
			Reset();
		}

		#region IPoolingAware implementation

		/// <summary>
		/// Evaluated only on Start and when the pool resets the object, so an event change in
		/// between shows only after the next reset.
		/// </summary>
		public void Reset()
		{
			for( int i = 0; i < AwareObjects.Count; ++i )
			{
				AwareObjects[i].SetActive( Event.IsActive );
			}
			for( int i = 0; i < NegativeAwareObjects.Count; ++i )
			{
				NegativeAwareObjects[i].SetActive( !Event.IsActive );
			}
		}

		#endregion


	}
}
