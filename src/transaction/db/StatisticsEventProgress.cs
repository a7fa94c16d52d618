/*
 * Keeps per-event progress records keyed by event id. Each record holds a progress counter that
 * starts at 1, the last reset and last fight times as Unix seconds, a reset count, boss damage and
 * a boss reward index. Records are loaded either from the Unity-serialized key/value list or from
 * a DataStream, and are held in a dictionary that is built lazily from that list on first use.
 * Every getter and setter goes through getProgress, so asking about an unknown id creates and
 * stores a fresh record, which then counts toward HasEventProgress and KnownEvents and is written
 * by Serialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using aldetor.util;


namespace aldetor.transaction.db {
    [Serializable] public class StatisticsEventProgress {
        /// <summary>
        /// Null until ensureLookup builds it from data; after that it is the live store, and
        /// nothing in this class writes changes back to data.
        /// </summary>
        Dictionary<string, EventProgressEntry> lookup;

        [Serializable] public class EventProgressEntryJson {
            public string k;
            public EventProgressEntry v;
        }

        /// <summary>
        /// Unity-serialized form of the records, read only once, when lookup is first built.
        /// </summary>
        [SerializeField] List<EventProgressEntryJson> data = new List<EventProgressEntryJson>();

        [Serializable] public class EventProgressEntry {
            public string id;
            public int currentProgress;
            public int lastReset;
            public int resetCounter;
            public double bossDamage;
            public int takenBossReward;
            public int lastFight;

            /// <summary>
            /// Writes record version 1, then all seven fields in declaration order; Deserialize
            /// below reads them back in the same order.
            /// </summary>
            public void Serialize(DataStream _stream) {
                _stream.Write(1);
                _stream.Write(id);
                _stream.Write(currentProgress);
                _stream.Write(lastReset);
                _stream.Write(resetCounter);
                _stream.Write(bossDamage);
                _stream.Write(takenBossReward);
                _stream.Write(lastFight);
            }

            /// <summary>
            /// Only version 1 is understood; any other version reads nothing more and leaves the
            /// fields unchanged.
            /// </summary>
            public void Deserialize(DataStream _stream) {
                int version = _stream.ReadInt();
                if (version == 1) {
                    id = _stream.ReadString();
                    currentProgress = _stream.ReadInt();
                    lastReset = _stream.ReadInt();
                    resetCounter = _stream.ReadInt();
                    bossDamage = _stream.ReadDouble();
                    takenBossReward = _stream.ReadInt();
                    lastFight = _stream.ReadInt();
                }
            }
        }



        /// <summary>
        /// Builds lookup only once and copies each list key into its entry's id; a duplicate key in
        /// data makes Dictionary.Add throw.
        /// </summary>
        void ensureLookup() {
            if (lookup == null) {
                lookup = new Dictionary<string, EventProgressEntry>();
                for (int i = 0; i < data.Count; ++i) {
                    string key = data[i].k;
                    EventProgressEntry value = data[i].v;
                    value.id = key;
                    lookup.Add(key, value);
                }
            }
        }


        /// <summary>
        /// Returns the stored record for _id, or creates one with currentProgress 1 and every other
        /// field zero, so callers never get null.
        /// </summary>
        EventProgressEntry getProgress(string _id) {
            ensureLookup();
            if (lookup.ContainsKey(_id) == false) {
                EventProgressEntry data = new EventProgressEntry();
                data.id = _id;
                data.currentProgress = 1;
                lookup.Add(data.id, data);
            }

            return lookup[_id];
        }



        /// <summary>
        /// True when the stored lastReset is strictly earlier than the Unix time of the day value
        /// that DateTimeUtil.GetDayDateTime derives from _timestamp, so a new record with lastReset
        /// 0 can be reset.
        /// </summary>
        public bool CanResetProgress(string _id, DateTime _timestamp) {
            EventProgressEntry data = getProgress(_id);
            DateTime dayTimestamp = DateTimeUtil.GetDayDateTime(_timestamp);
            return data.lastReset < DateTimeUtil.ToUnixtime(dayTimestamp);    
        }

        /// <summary>
        /// Counts from exactly one day after the last reset, not from a day boundary: a reset at
        /// 10:00 checked at 16:00 the same day gives 18 hours, and once that point has passed the
        /// result is negative.
        /// </summary>
        public TimeSpan TimeToNextProgressReset(string _id, DateTime _timestamp) {
            EventProgressEntry data = getProgress(_id);
            DateTime lastReset = DateTimeUtil.FromUnixtime(data.lastReset);
            DateTime nextDay = lastReset.AddDays(1);
            return nextDay.Subtract(_timestamp);
        }


        public int GetTakenBossRewardIdx(string _id) {
            EventProgressEntry data = getProgress(_id);
            return data.takenBossReward;
        }

        /// <summary>
        /// _val is added without limits, so a negative value lowers the index.
        /// </summary>
        public void IncTakenBossReward(string _id, int _val) {
            var data = getProgress(_id);
            data.takenBossReward += _val;
        }

        public DateTime GetLastReset(string _id) {
            EventProgressEntry data = getProgress(_id);
            return DateTimeUtil.FromUnixtime(data.lastReset);
        }

        public List<string> KnownEvents { get {
                ensureLookup();
                return lookup.Keys.ToList();
            }
        }


        public void SetLastFight(string _id, DateTime _timestamp) {
            var data = getProgress(_id);
            data.lastFight = DateTimeUtil.ToUnixtime(_timestamp);
        }

        public DateTime GetLastFight(string _id) {
            EventProgressEntry data = getProgress(_id);
            return DateTimeUtil.FromUnixtime(data.lastFight);
        }

        /// <summary>
        /// A stored value of 0 or below is reported as 1 but is left unchanged in the record.
        /// </summary>
        public int getEventProgress(string _id) {
            EventProgressEntry data = getProgress(_id);
            int progress = data.currentProgress;
            if (progress < 1) progress = 1;
            return progress;
        }

        public void IncEventProgress(string _id) {
            EventProgressEntry data = getProgress(_id);
            data.currentProgress++;
        }

        /// <summary>
        /// True once any record exists, including records created only because an unknown id was
        /// read.
        /// </summary>
        public bool HasEventProgress { get {
                ensureLookup();
                return lookup.Count > 0;
            }
        }


        /// <summary>
        /// Sets progress back to 1, clears boss damage and bumps the counter on every call.
        /// lastReset only moves forward, so an earlier _timestamp keeps the later stored time.
        /// takenBossReward and lastFight are left as they are.
        /// </summary>
        public void ResetProgress(string _id, DateTime _timestamp) {
            EventProgressEntry data = getProgress(_id);
            data.currentProgress = 1;
            data.bossDamage = 0;
            data.resetCounter++;
            int unixtime = DateTimeUtil.ToUnixtime(_timestamp);
            if (data.lastReset < unixtime) data.lastReset = unixtime;
        }

        public void SetBossDamage(string _id, double _damage) {
            EventProgressEntry data = getProgress(_id);
            data.bossDamage = _damage;
        }

        public double GetBossDamage(string _id) {
            EventProgressEntry data = getProgress(_id);
            return data.bossDamage;
        }
        /*
         *  Serialization
         */

        public void Serialize(DataStream _stream) {
            // Calling ensureLookup first means records still held only in data are written too.
            ensureLookup();
            // Format version; after it come the count, then for each record its key followed by
            // the entry's own versioned data.
            _stream.Write(4);
            _stream.Write(lookup.Count);
            foreach (var entry in lookup) {
                string key = entry.Key;
                _stream.Write(key);
                entry.Value.Serialize(_stream);
            }
        }

        /// <summary>
        /// Drops all existing records before reading. Calling ensureLookup first makes lookup
        /// non-null, so Clear works and data is never loaded later over the records read from the
        /// stream.
        /// </summary>
        public void Deserialize(DataStream _stream) {
            ensureLookup();
            lookup.Clear();

            int version = _stream.ReadInt();


            // Formats 1 to 3 store fields inline without a per-record version. Format 2 adds boss
            // damage and format 3 adds the boss reward index, while lastFight stays 0 in all
            // three. Any unknown version leaves lookup empty.
            if (version == 1) {
                int count = _stream.ReadInt();
                for (int i = 0; i < count; ++i) {
                    EventProgressEntry data = new EventProgressEntry();
                    data.id = _stream.ReadString();
                    data.currentProgress = _stream.ReadInt();
                    data.lastReset = _stream.ReadInt();
                    data.resetCounter = _stream.ReadInt();

                    lookup.Add(data.id, data);
                }
            }

            if (version == 2) {
                int count = _stream.ReadInt();
                for (int i = 0; i < count; ++i) {
                    EventProgressEntry data = new EventProgressEntry();
                    data.id = _stream.ReadString();
                    data.currentProgress = _stream.ReadInt();
                    data.lastReset = _stream.ReadInt();
                    data.resetCounter = _stream.ReadInt();
                    data.bossDamage = _stream.ReadDouble();

                    lookup.Add(data.id, data);
                }
            }

            if (version == 3) {
                int count = _stream.ReadInt();
                for (int i = 0; i < count; ++i) {
                    EventProgressEntry data = new EventProgressEntry();
                    data.id = _stream.ReadString();
                    data.currentProgress = _stream.ReadInt();
                    data.lastReset = _stream.ReadInt();
                    data.resetCounter = _stream.ReadInt();
                    data.bossDamage = _stream.ReadDouble();
                    data.takenBossReward = _stream.ReadInt();

                    lookup.Add(data.id, data);
                }
            }

            // The key is read before the entry, and the entry then reads its own id; the key is
            // what indexes the dictionary, and a duplicate key throws here as it does in the other
            // formats.
            if (version == 4) {
                int count = _stream.ReadInt();
                for (int i = 0; i < count; ++i) {
                    string id = _stream.ReadString();
                    EventProgressEntry data = new EventProgressEntry();
                    data.Deserialize(_stream);

                    lookup.Add(id, data);
                }
            }
        }
    }
}
