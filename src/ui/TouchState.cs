/*
 * Touch states, implicitly numbered 0 to 3 from None to Pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace aldetor.ui
{
    public enum TouchState
    {
        None,
        Up,
        Down,
        Pressed
    }
}
