/*
 * Canvas contexts; MainMenu is the only member and takes the value 0.
 */
using UnityEngine;

namespace aldetor.ui
{
    public enum CanvasContextType
    {
        MainMenu
    }
}
