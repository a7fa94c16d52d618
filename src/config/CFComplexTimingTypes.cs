/*
 * Complex timing kinds: a time range or a week day.
 */
using UnityEngine;

namespace aldetor.config
{
    public enum CFComplexTimingTypes
    {
        TimeRange = 0,
        WeekDay = 1,
    }
}
