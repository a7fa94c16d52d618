/*
 * Enemy block asset pairing a list of sector-ranged enemy command groups with a boss list for the
 * same sectors. EnemyBlockList.HighestSector sets the block's length. GetGroupsForOffset gathers
 * every group whose range contains an offset, and adds constrained groups while their constraint
 * is enabled. The sanity checks require every offset from 1 to that length to be covered, each
 * entry to hold some group, and no boss sector to lie beyond the block's length.
 */
using System.Collections.Generic;
using aldetor.debug;
using aldetor.statemachine;
using UnityEngine;

namespace aldetor.config {

    [CreateAssetMenu(menuName = "AldeTor/Enemy Block")]
    public class EnemyBlockConfig : ScriptableObject, ISanityCheck {

        public EnemyBlockList EnemyBlocks;

        public EnemyBlockBossList BossList;

        public bool DoSanityCheck() {
            var value = true;

            value &= EnemyBlocks.DoSanityCheck(this);
            value &= BossList.DoSanityCheck(this);

            // A boss placed past the block's end could never be reached, since offsets handed to a
            // block never exceed its length.
            if(BossList.HighestSector > EnemyBlocks.HighestSector) {
                value = false;
                Debug.LogWarning("Boss List Sector out of Range. EnemySector: " + EnemyBlocks.HighestSector + " BossSector: " + BossList.HighestSector, this);
            }


            return value;
        }
    }

    [System.Serializable]
    public class EnemyBlockEntry {
        public SectorRange Range = new SectorRange();
        public List<CommandGroup> Groups = new List<CommandGroup>();

        public ConstrainedCommandGroup ConstrainedGroups = new ConstrainedCommandGroup();

        public bool DoSanityCheck(Object _obj) {
            var value = true;
            value &= Range.DoSanityCheck(_obj);
            for(int i = 0; i < Groups.Count; i++) {

                if(Groups[i] == null) {
                    Debug.LogWarning("Empty Group in EnemyBlockEntry. SectorRange: " + Range.From + ":" + Range.To, _obj);
                    value = false;
                }
            }
            // Constrained groups count here even when their constraint is currently off, so an
            // entry with only constrained groups passes.
            if(Groups.Count <= 0 && ConstrainedGroups.Groups.Count <= 0) {
                Debug.LogWarning("EnemyBlockEntry with no groups. SectorRange: " + Range.From + ":" + Range.To, _obj);
                value = false;
            }
            return value;
        }
    }

    [System.Serializable]
    public class EnemyBlockList {
        public List<EnemyBlockEntry> Entries = new List<EnemyBlockEntry>();

        public int HighestSector {
            get {
                int value = 0;
                for(int i = 0; i < Entries.Count; i++) {
                    value = Mathf.Max(value, Entries[i].Range.To);
                }
                return value;
            }
        }

        /// <summary>
        /// Ranges may overlap, and every matching entry contributes, so an offset inside two ranges
        /// draws from both pools. An empty result means nothing to spawn.
        /// </summary>
        public List<CommandGroup> GetGroupsForOffset(int _offset) {
            var result = new List<CommandGroup>();
            for(int i = 0; i < Entries.Count; i++) {
                if(Entries[i].Range.Contains(_offset)) {
                    result.AddRange(Entries[i].Groups);
                    if(Entries[i].ConstrainedGroups.IsEnabled()) {
                        result.AddRange(Entries[i].ConstrainedGroups.Groups);
                    }
                }

            }
            return result;
        }

        public bool DoSanityCheck(Object _obj) {
            var value = true;
            for(int i = 0; i < Entries.Count; i++) {
                value &= Entries[i].DoSanityCheck(_obj);
            }
            var highestSector = HighestSector;
            // Tests every offset from 1 up to the highest range end and logs each one that no
            // entry's range contains.
            for(int j = 1; j <= highestSector; j++) {
                bool found = false;
                for(int i = 0; i < Entries.Count; i++) {
                    if(Entries[i].Range.Contains(j)) {
                        found = true;
                        break;
                    }
                }
                if(found == false) {
                    Debug.LogWarning("Enemy Block has no entry for offset: " + j, _obj);
                    value = false;
                }
            }
            return value;
        }
    }
}
