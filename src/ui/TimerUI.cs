/*
 * Shows a countdown text refreshed every frame, with the remaining time taken from one of four
 * sources chosen by Type: a date timing, an event, a daily time of day, or a promotion's end.
 * ShortCountdown picks the hour-based format over the full one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class TimerUI : MonoBehaviour
    {
        public enum TimingType
        {
            Timing,
            Event,
            Daily,
            Promo
        }

        public TimingType	Type = TimingType.Timing;
	    public config.CFDateTiming	Timing;
	    public config.TimingType	TimeZone;
	    public config.CFDateTime	Time;
        public config.EventConfig Event;
        public config.PromotionConfig Promo;
        public bool ShortCountdown = false;
        public Text	Text;

        private TimeSpan getTimeLeft()
        {
            if (this.Type == TimingType.Timing)
            {
                return Timing.TimeLeft;
            }
            else if (this.Type == TimingType.Event)
            {
                return Event.TimeLeft;
            }
            else if (this.Type == TimingType.Daily)
            {
                // Uses UTC unless TimeZone is Local.
                DateTime now = DateTime.UtcNow;
                if (this.TimeZone == config.TimingType.Local)
                {
                    now = DateTime.Now;
                }
                DateTime timing = Time.GetDateTime();

                // Today's date combined with the configured time of day.
                DateTime nearestTiming = new DateTime(now.Year, now.Month, now.Day, timing.Hour, timing.Minute, timing.Second);

                // If that time has already passed today, roll to tomorrow: at 22:00 with a time of
                // 06:30, the target becomes 06:30 tomorrow, 8h30m away. An exact match gives zero.
                if ((nearestTiming.Ticks < now.Ticks))
                {
                    nearestTiming = nearestTiming.AddDays(1);
                }

                return nearestTiming.Subtract(now);
            }
            else if (this.Type == TimingType.Promo)
            {
                // A missing promo or missing state falls through to zero; once End has passed, the
                // returned span is negative.
                if (this.Promo != null)
                {
                    PromotionManager.PromotionState state = PromotionManager.Instance.GetPromotionState(this.Promo.Id);
                    if (state != null)
                    {
                        return state.End.Subtract(DateTime.UtcNow);
                    }
                }
            }
            // Also reached for any Type not handled above.
            return TimeSpan.Zero;
        }

        private void updateTimer()
        {
            TimeSpan timeLeft = getTimeLeft();
            if (this.ShortCountdown)
            {
                Text.text = aldetor.util.GameUtil.TimeSpanToHourCountdownString(timeLeft);
            }
            else
            {
                Text.text = aldetor.util.GameUtil.TimeSpanToCountdownString(timeLeft);
            }
        }

        void Start()
        {
            updateTimer();
        }

        void Update()
        {
            updateTimer();
        }
    }
}
