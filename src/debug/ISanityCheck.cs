/*
 * A single check that reports whether an object passes as a bool.
 */
using aldetor.data;
using UnityEngine;

namespace aldetor.debug {
	public interface ISanityCheck {
		bool DoSanityCheck();
	}
}
