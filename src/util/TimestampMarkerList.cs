/*
 * Keeps at most a given number of the latest timestamps, oldest first, and counts how many lie
 * after a given moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.util
{
    [Serializable]
    public class TimestampMarkerList
    {
        [SerializeField] private List<DateTime> timestamps = new List<DateTime>();

        public void MarkTimestamp(DateTime _time, int _maxCount)
        {
            timestamps.Add(_time);
            // Sorting before trimming makes RemoveAt(0) drop the oldest entry; a _maxCount of 0
            // empties the list.
            timestamps.Sort();
            while (timestamps.Count > _maxCount)
            {
                timestamps.RemoveAt(0);
            }
        }

        public int GetCountAfter(DateTime _time)
        {
            var count = 0;
            for(var i=0;i<timestamps.Count;++i)
            {
                // Counts only strictly later entries; equal times are excluded.
                if(timestamps[i].CompareTo(_time)>0)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
