/*
 * Shows a value as "current / max" text and a fill width proportional to current/max. The value is
 * either set at once or tweened with a QuadOut easing, whose per-frame value also drives a
 * counting label. When the easing finishes it is dropped and the stored callback runs once. Pool
 * release and Reset cancel a running tween without calling it.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui
{
    public class ProgressBarWithText : MonoBehaviour, IPoolingAware
    {
        public RectTransform Fill;
        public Vector2 Size;
        public Text Text;
        public TutorialAwareUI TutorialUI;

        ValueEasing easing;
        System.Action easingEndedCallback;
        int maxValue;

        public void SetTutorialId(string _id)
        {
            if (TutorialUI != null)
            {
                TutorialUI.SetTutorialId(_id);
            }
        }

        public void SetValues(int _current, int _max)
        {
            Text.text = _current + " / " + _max;
            // With _max of zero, the float division yields NaN or infinity rather than throwing.
            Fill.sizeDelta = new Vector2(Size.x * ((float)_current / (float)_max), Size.y);
            maxValue = _max;
        }

        public void SetMaxed()
        {
            Text.text = "MAX";
            // A running tween stays in place, and Update keeps writing its fill and text over this
            // until it ends.
            Fill.sizeDelta = Size;
        }

        public void TweenValues(int _current, int _to, int _max, float _duration, System.Action _callback)
        {
            // The label shows the target at once, but while the tween runs Update rewrites it
            // every frame with the eased count.
            Text.text = _to + " / " + _max;
            float _from = (float)_current/ (float)_max;
            float _value = (float)_to / (float)_max;

            easing = new ValueEasing(_from, _value, _duration, SplineEasing.QuadOut);
            easingEndedCallback = _callback;
            maxValue = _max;
        }

        void Update()
        {
            if (easing != null)
            {
                easing.Increase(Time.deltaTime);
                Fill.sizeDelta = new Vector2(Size.x * easing.Current, Size.y);
                // CeilToInt rounds the eased count up; for example, eased 0.42 with max 10 shows
                // "5 / 10".
                Text.text = Mathf.CeilToInt(easing.Current * maxValue) + " / " + maxValue;

                if (easing.EndReached)
                {
                    easing = null;
                    System.Action _callback = easingEndedCallback;
                    easingEndedCallback = null;
                    if (_callback != null)
                    {
                        _callback();
                    }
                }
            }
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            maxValue = 0;
            easing = null;
        }

        public void Reset()
        {
            easing = null;
        }
    }
}
