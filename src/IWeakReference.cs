/*
 * Weak resource reference with a path, a GUID, and synchronous or asynchronous loading.
 */
using System;
using UnityEngine;

namespace aldetor {
	public interface IWeakReference {
		string Path {
			get;
		}

		ResourceRequest LoadAsync();
		UnityEngine.Object LoadSync();
		bool UpdatePath();
		string GetGUID();
	}
}
