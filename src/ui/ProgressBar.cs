/*
 * Animates a bar's fill width toward a target fraction with a ValueEasing, scaling FillSize.x by
 * the eased value each frame. When the easing ends it runs an optional callback once. Reset jumps
 * the bar and sets where the next tween starts. A tween started mid-animation begins from the
 * current eased value, so the bar does not jump back.
 */
using UnityEngine;
using System;
using aldetor.util;

namespace aldetor.ui
{
    public class ProgressBar : MonoBehaviour
    {
        public RectTransform Fill;
        public Vector2 FillSize;

        ValueEasing easing = null;
        float resetVal = 0;
        Action callback;

        public void Reset(float _val)
        {
            Fill.sizeDelta = new Vector2(_val * FillSize.x, FillSize.y);
            resetVal = _val;
            easing = null;
        }

        public void SetProgress(float _progress)
        {
            SetProgress(_progress, 0.2f, SplineEasing.Linear, null);
        }

        public void SetProgress(float _progress, float _duration, SplineEasing _easing, System.Action _callback = null)
        {
            callback = _callback;
            float _current = resetVal;
            if (easing != null)
            {
                _current = easing.Current;
            }
            easing = new ValueEasing(_current, _progress, _duration, _easing);

            // A zero duration also sets the fill right away instead of waiting for Update to apply
            // the easing.
            if (_duration == 0)
            {
                Fill.sizeDelta = new Vector2(_progress * FillSize.x, FillSize.y);
            }
        }

        void Update()
        {
            if (easing != null && easing.EndReached == false)
            {
                easing.Increase(Time.deltaTime);
                Fill.sizeDelta = new Vector2(easing.Current * FillSize.x, FillSize.y);
                if (easing.EndReached)
                {
                    // The stored callback is cleared before it is invoked, so a callback that
                    // itself calls SetProgress keeps its newly stored callback.
                    Action _callback = callback;
                    callback = null;
                    if (_callback != null)
                    {
                        _callback();
                    }
                }
            }
        }
    }
}
