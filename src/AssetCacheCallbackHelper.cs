/*
 * Tracks the GUIDs that one Ensure call is still waiting for, together with the callback to run
 * once all of them have loaded.
 */
using System;
using System.Collections.Generic;

namespace aldetor
{
	public class AssetCacheCallbackHelper
	{
		private HashSet<string> waitingIds;

		private Action callback;

		public Action Callback
		{
			get
			{
				return this.callback;
			}
		}

		public AssetCacheCallbackHelper(HashSet<string> _waitingGuids, Action _callback)
		{
			this.waitingIds = _waitingGuids;
			this.callback = _callback;
		}

		/// <summary>
		/// True only on the call that removes the last pending GUID; an unknown or already removed
		/// GUID returns false.
		/// </summary>
		public bool UpdateGuid(string _guid)
		{
			return this.waitingIds.Remove(_guid) && this.waitingIds.Count == 0;
		}
	}
}
