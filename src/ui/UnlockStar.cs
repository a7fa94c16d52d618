/*
 * Shows a star as filled or empty by toggling its Fill object, and can start a pulse on its
 * Highlight.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace aldetor.ui
{
	public class UnlockStar : MonoBehaviour
	{
		public GameObject Fill;

		public PulsingHighlight Highlight;

		public void SetState(bool _val)
		{
			this.Fill.SetActive(_val);
		}

		public void Pulse()
		{
			this.Highlight.SetHighlight(true);
		}
	}
}
