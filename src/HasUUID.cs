/*
 * Declares GetUUID, which returns an identifier string for the implementing type.
 */
using UnityEngine;

namespace aldetor {
	public interface HasUUID {
		string GetUUID();
	}
}
