using System;
using System.Collections.Generic;
using UnityEngine;

using aldetor.util;


namespace aldetor.transaction.db {
    /// <summary>
    /// Running timers by key (the research category): what is being made, when it started, how
    /// long it takes and how much of that has been skipped. A key without a timer has no entry;
    /// the getters give empty values for it and create nothing.
    /// </summary>
    [Serializable] public class StatisticsTimers {
        Dictionary<string, TimerEntry> lookup;

        [Serializable] public class TimerEntryJson {
            public string k;
            public TimerEntry v;
        }

        [SerializeField] List<TimerEntryJson> data = new List<TimerEntryJson>();

        [Serializable] public class TimerEntry {
            public string id;
            /// <summary>
            /// Unix seconds.
            /// </summary>
            public int start;
            public float duration;
            /// <summary>
            /// Seconds skipped by speedups; they shorten the time left, not the duration.
            /// </summary>
            public float extra;

            public void Serialize(DataStream _stream) {
                _stream.Write(1);
                _stream.Write(id);
                _stream.Write(start);
                _stream.Write(duration);
                _stream.Write(extra);
            }

            public void Deserialize(DataStream _stream) {
                int version = _stream.ReadInt();
                if (version == 1) {
                    id = _stream.ReadString();
                    start = _stream.ReadInt();
                    duration = _stream.ReadFloat();
                    extra = _stream.ReadFloat();
                }
            }
        }


        /// <summary>
        /// Builds the dictionary lazily from the Unity-serialized list; a duplicate k throws on
        /// Add.
        /// </summary>
        void ensureLookup() {
            if (lookup == null) {
                lookup = new Dictionary<string, TimerEntry>();
                for (int i = 0; i < data.Count; ++i) {
                    lookup.Add(data[i].k, data[i].v);
                }
            }
        }

        TimerEntry getEntry(string _key) {
            ensureLookup();
            TimerEntry entry;
            lookup.TryGetValue(_key, out entry);
            return entry;
        }


        public bool HasEntry(string _key) {
            return getEntry(_key) != null;
        }

        public string GetId(string _key) {
            TimerEntry entry = getEntry(_key);
            return entry != null ? entry.id : null;
        }

        /// <summary>
        /// The default DateTime for a key without a timer.
        /// </summary>
        public DateTime GetStartTime(string _key) {
            TimerEntry entry = getEntry(_key);
            return entry != null ? DateTimeUtil.FromUnixtime(entry.start) : new DateTime();
        }

        public TimeSpan GetDuration(string _key) {
            TimerEntry entry = getEntry(_key);
            return entry != null ? TimeSpan.FromSeconds(entry.duration) : TimeSpan.Zero;
        }

        /// <summary>
        /// Start plus duration minus the skipped seconds, measured from _now; negative once the
        /// timer has run out, zero for a key without a timer.
        /// </summary>
        public TimeSpan GetTimeLeft(string _key, DateTime _now) {
            TimerEntry entry = getEntry(_key);
            if (entry == null) {
                return TimeSpan.Zero;
            }
            DateTime end = DateTimeUtil.FromUnixtime(entry.start).AddSeconds(entry.duration - entry.extra);
            return end.Subtract(_now);
        }

        /// <summary>
        /// Replaces any timer under _key.
        /// </summary>
        public void SetTime(string _key, string _id, DateTime _start, float _durationSec) {
            ensureLookup();
            TimerEntry entry = new TimerEntry();
            entry.id = _id;
            entry.start = DateTimeUtil.ToUnixtime(_start);
            entry.duration = _durationSec;
            entry.extra = 0;
            lookup[_key] = entry;
        }

        /// <summary>
        /// Does nothing for a key without a timer.
        /// </summary>
        public void AddExtra(string _key, float _extra) {
            TimerEntry entry = getEntry(_key);
            if (entry != null) {
                entry.extra += _extra;
            }
        }

        public void ClearEntry(string _key) {
            ensureLookup();
            lookup.Remove(_key);
        }

        /*
         *  Serialization
         */

        public void Serialize(DataStream _stream) {
            ensureLookup();
            _stream.Write(1);
            _stream.Write(lookup.Count);
            foreach (var entry in lookup) {
                _stream.Write(entry.Key);
                entry.Value.Serialize(_stream);
            }
        }

        public void Deserialize(DataStream _stream) {
            ensureLookup();
            lookup.Clear();

            int version = _stream.ReadInt();

            if (version == 1) {
                int count = _stream.ReadInt();
                for (int i = 0; i < count; ++i) {
                    string key = _stream.ReadString();
                    TimerEntry entry = new TimerEntry();
                    entry.Deserialize(_stream);

                    lookup.Add(key, entry);
                }
            }
        }
    }
}
