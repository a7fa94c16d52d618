/*
 * Read-only view over a serialized list of reward entries that exposes only its count and indexed
 * access; out-of-range indices throw as List does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace aldetor.config
{
	[Serializable]
	public class EventRewardEntryList
	{
		[SerializeField]
		private List<EventRewardEntry> rewards = new List<EventRewardEntry>();

		public int Count
		{
			get { return rewards.Count; }
		}
        public EventRewardEntry this[int _key]
        {
            get { return rewards[_key]; }
        }
    }
}
