/*
 * Maps sector offsets within an enemy block to lists of boss command groups. Each entry covers one
 * or more sector numbers. Lookups scan entries in order, and the first entry naming the offset
 * supplies the bosses. The sanity checks flag empty or non-positive sectors, empty or null boss
 * slots, and any sector claimed by two entries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using aldetor.statemachine;
using UnityEngine;

namespace aldetor.config {

    [System.Serializable]
    public class EnemyBlockBossList {

        public List<EnemyBlockBossListEntry> Entries = new List<EnemyBlockBossListEntry>();

        /// <summary>
        /// Zero when there are no entries; EnemyBlockConfig compares this with the enemy list's
        /// highest sector.
        /// </summary>
        public int HighestSector {
            get {
                var value = 0;
                for(int i = 0; i < Entries.Count; i++) {
                    value = Mathf.Max(value, Entries[i].HighestSector);
                }
                return value;
            }
        }

        public bool HasBoss(int _offset) {
            for(int i = 0; i < Entries.Count; i++) {
                if(Entries[i].HasBoss(_offset)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when no entry names the offset, so callers check HasBoss first. The
        /// read-only wrapper still reflects later changes to BossGroups.
        /// </summary>
        public ReadOnlyCollection<CommandGroup> GetBossList(int _offset) {
            for(int i = 0; i < Entries.Count; i++) {
                if(Entries[i].HasBoss(_offset)) {
                    return Entries[i].BossGroups.AsReadOnly();
                }
            }
            return null;
        }

        /// <summary>
        /// Runs each entry's own check first, then tracks every sector across all entries in a set.
        /// For example, entries [2,4] and [4] log sector 4 as a duplicate once.
        /// </summary>
        public bool DoSanityCheck(Object _obj) {
            var value = true;

            for(int i = 0; i < Entries.Count; i++) {
                value &= Entries[i].DoSanityCheck(_obj);
            }



            var setOfSectors = new HashSet<int>();
            for(int i = 0; i < Entries.Count; i++) {
                var sectors = Entries[i].Sectors;
                for(var j = 0; j < sectors.Count; j++) {
                    if(!setOfSectors.Contains(sectors[j])) {
                        setOfSectors.Add(sectors[j]);
                    }
                    else {
                        value = false;
                        Debug.LogWarning("Duplicate Boss Sector Entry: Sector " + sectors[j], _obj);
                    }
                }
            }

            return value;
        }
    }

    [System.Serializable]
    public class EnemyBlockBossListEntry {
        public List<int> Sectors;

        public List<CommandGroup> BossGroups;

        /// <summary>
        /// Zero for an empty sector list, a case DoSanityCheck also flags.
        /// </summary>
        public int HighestSector {
            get {
                var value = 0;
                for(int i = 0; i < Sectors.Count; i++) {
                    value = Mathf.Max(value, Sectors[i]);
                }
                return value;
            }
        }

        public bool HasBoss(int _offset) {
            for(int i = 0; i < Sectors.Count; i++) {
                if(Sectors[i] == _offset) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps checking after a failure so every problem is logged. Sectors below 1 are rejected
        /// because block offsets start at 1.
        /// </summary>
        public bool DoSanityCheck(Object _obj) {
            var value = true;
            if(Sectors.Count <= 0) {
                value = false;
                Debug.LogWarning("Empty Boss Sector List.", _obj);
            }

            for(int i = 0; i < Sectors.Count; i++) {
                if(Sectors[i] <= 0) {
                    value = false;
                    Debug.LogWarning("Invalid Boss Sector: " + Sectors[i], _obj);
                }
            }

            if(BossGroups.Count <= 0) {
                value = false;
                Debug.LogWarning("Empty Boss List.", _obj);
            }
            for(int i = 0; i < BossGroups.Count; i++) {
                if(BossGroups[i] == null) {
                    value = false;
                    Debug.LogWarning("Empty Boss List Entry. ", _obj);
                }
            }

            return value;
        }
    }
}
