/*
 * Phases of a looping effect, implicitly numbered 0 to 4 from FadeIn to Destroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public enum LoopingFXState {
        FadeIn,
        Loop,
        FadeOut,
        Ended,
        Destroy
    }
}
