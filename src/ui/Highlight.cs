/*
 * Abstract contract for highlight behaviours: read the on state, switch it, pulse with an optional
 * callback, and set a layer.
 */
using UnityEngine;

namespace aldetor.ui
{
    public abstract class Highlight : MonoBehaviour
    {
        public abstract bool State
        {
            get;
        }

        public abstract void SetHighlight(bool _on);

        public abstract void Pulse(System.Action _callback = null);

        public abstract void SetHighlightLayer(Transform _highlightLayer);

    }
}
