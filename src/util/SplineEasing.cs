/*
 * Lists the easing curves that EasingEquations.GetDoubleEquation can select. Every family except
 * Linear has In, Out, InOut and OutIn forms.
 */
using UnityEngine;


namespace aldetor.util {
    public enum SplineEasing {
        /// <summary>
        /// Members take implicit values in declaration order, starting with Linear at 0, so
        /// inserting a member renumbers every member after it.
        /// </summary>
        Linear,
        QuadOut,
        QuadIn,
        QuadOutIn,
        QuadInOut,
        ExpoOut,
        ExpoIn,
        ExpoOutIn,
        ExpoInOut,
        CircOut,
        CircIn,
        CircOutIn,
        CircInOut,

        BounceIn,
        BounceOut,
        BounceInOut,
        BounceOutIn,

        BackIn,
        BackOut,
        BackInOut,
        BackOutIn,
        SineIn,
        SineOut,
        SineInOut,
        SineOutIn,


        CubicIn,
        CubicOut,
        CubicInOut,
        CubicOutIn,

        QuartIn,
        QuartOut,
        QuartInOut,
        QuartOutIn,

        QuintIn,
        QuintOut,
        QuintInOut,
        QuintOutIn,

        ElasticIn,
        ElasticOut,
        ElasticInOut,
        ElasticOutIn,
    }
}
