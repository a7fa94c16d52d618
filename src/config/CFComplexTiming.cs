/*
 * Serializable timing rules that decide whether something is active now. CFComplexTiming is either
 * a tick-based time range or a weekday rule. Its clock is local time unless its zone is UTC.
 * CFTiming combines a list of these: it is active when any entry is active, and it reports time
 * left from the first active one. CFDateTime stores a raw tick count, and CFDateTiming is a
 * simpler start/end window that clamps the remaining time at zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using aldetor.util;

namespace aldetor.config {
    [System.Serializable]
    public class CFComplexTiming {

        [SerializeField]
        TimeZones TimeZone;
        [SerializeField]
        CFComplexTimingTypes Type;

        [SerializeField]
        CFDateTime StartTime;

        [SerializeField]
        CFDateTime EndTime;

        [SerializeField]
        System.DayOfWeek DayOfWeekStart;

        [SerializeField]
        System.DayOfWeek DayOfWeekEnd;

        /// <summary>
        /// Only time ranges have a start; weekday timings report false, which keeps them out of
        /// CFTiming.StartTimes.
        /// </summary>
        public bool HasStartTime {
            get {
                return Type == CFComplexTimingTypes.TimeRange;
            }
        }

        public DateTime Starttime {
            get {
                return StartTime.GetDateTime();
            }
        }

        /// <summary>
        /// Both ends are inclusive, so the timing is active when start &lt;= now &lt;= end. Weekday
        /// timings are active for the whole of the day equal to DayOfWeekStart.
        /// </summary>
        public bool IsActive {
            get {
                DateTime now = DateTime.Now;
                if(TimeZone == TimeZones.UTC) {
                    now = DateTime.UtcNow;
                }
                if(Type == CFComplexTimingTypes.TimeRange) {
                    return StartTime.GetDateTime().CompareTo(now) <= 0
                         && EndTime.GetDateTime().CompareTo(now) >= 0;
                }
                else if(Type == CFComplexTimingTypes.WeekDay) {
                    return now.DayOfWeek == DayOfWeekStart;
                }
                return false;
            }
        }

        /// <summary>
        /// For a range this goes negative once the end has passed, because it is not clamped. For a
        /// weekday timing on its start day, it is the span from now to one day after
        /// now.GetDayDateTime(). Every other case gives zero.
        /// </summary>
        public TimeSpan TimeLeft {
            get {
                DateTime now = System.DateTime.Now;
                if(TimeZone == TimeZones.UTC) {
                    now = DateTime.UtcNow;
                }
                if(Type == CFComplexTimingTypes.TimeRange) {
                    return EndTime.GetDateTime().Subtract(now);
                }
                else if(Type == CFComplexTimingTypes.WeekDay && now.DayOfWeek == DayOfWeekStart) {
                    var tommorow = now.GetDayDateTime().AddDays(1);
                    return tommorow.Subtract(now);
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Unlike IsActive, this ignores the start, so a range that has not begun yet still counts.
        /// It tells whether the timing is current or still upcoming. Weekday timings always
        /// qualify.
        /// </summary>
        public bool CanBeActive {
            get {
                DateTime now = System.DateTime.Now;
                if(TimeZone == TimeZones.UTC) {
                    now = DateTime.UtcNow;
                }
                if(Type == CFComplexTimingTypes.TimeRange) {
                    return (EndTime.GetDateTime().CompareTo(now) >= 0);
                }
                else if(Type == CFComplexTimingTypes.WeekDay) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Flags a range whose end comes before its start; an end equal to the start passes.
        /// Weekday timings are not checked.
        /// </summary>
        public bool DoSanityCheck() {
            bool value = true;
            if(Type == CFComplexTimingTypes.TimeRange) {
                if(EndTime.GetDateTime().CompareTo(StartTime.GetDateTime()) < 0) {
                    Debug.LogWarning("Invalid TimeRange: " + StartTime.GetDateTime() + " -> " + EndTime.GetDateTime());
                    value = false;
                }
            }
            return value;
        }
    }


    [System.Serializable]
    public class CFDateTime {

        /// <summary>
        /// Raw DateTime ticks in 100 ns units. The resulting DateTime has Kind Unspecified, so it
        /// is compared directly against whichever clock the caller picked.
        /// </summary>
        public long ticks;

        public System.DateTime GetDateTime() {
            return new DateTime(ticks);
        }
    }

    [System.Serializable]
    public class CFDateTiming {
        public TimingType TimeZone;
        public CFDateTime Start;
        public CFDateTime  End;

        public bool IsActive {
            get {
                var now = System.DateTime.Now;
                if(TimeZone == TimingType.UTC) {
                    now = System.DateTime.UtcNow;
                }
                return (Start.GetDateTime().CompareTo(now) <= 0)
                    && (End.GetDateTime().CompareTo(now) >= 0);
            }
        }

        public System.TimeSpan TimeLeft {
            get {
                var now = System.DateTime.Now;
                if(TimeZone == TimingType.UTC) {
                    now = System.DateTime.UtcNow;
                }
                var timespan = End.GetDateTime().Subtract(now);
                // Time past the end is clamped to zero here, unlike in CFComplexTiming.TimeLeft.
                if(timespan.TotalSeconds < 0) {
                    return System.TimeSpan.Zero;
                }
                return timespan;
            }
        }
    }

    [System.Serializable]
    public class CFTiming {

        [SerializeField]
        List<CFComplexTiming> timings = new List<CFComplexTiming>();

        public bool IsActive {
            get {
                for(int i = 0; i < timings.Count; i++) {
                    if(timings[i].IsActive) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the first active entry in list order, so overlapping entries are settled by their
        /// position.
        /// </summary>
        public System.TimeSpan TimeLeft {
            get {
                for(int i = 0; i < timings.Count; i++) {
                    if(timings[i].IsActive) {
                        return timings[i].TimeLeft;
                    }
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Collects the start times of range entries that have not yet ended; ended ranges and
        /// weekday entries are left out.
        /// </summary>
        public List<DateTime> StartTimes {
            get {
                var result = new List<DateTime>();
                for(int i = 0; i < timings.Count; i++) {
                    var timing = timings[i];
                    if(timing.HasStartTime && timing.CanBeActive) {
                        result.Add(timing.Starttime);
                    }
                }
                return result;
            }
        }

        public bool CanBeActive {
            get {
                for(int i = 0; i < timings.Count; i++) {
                    if(timings[i].CanBeActive) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Checks every entry instead of stopping at the first failure, so all warnings get logged.
        /// </summary>
        public bool DoSanityCheck() {
            bool value = true;
            for(int i = 0; i < timings.Count; i++) {
                if(timings[i].DoSanityCheck() == false) {
                    value = false;
                }
            }
            return value;
        }
    }
}
