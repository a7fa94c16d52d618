/*
 * Turns a global sector number into a block and an offset, then picks enemies or bosses from that
 * block. Non-repeatable blocks are laid out once in list order, followed by the repeatable blocks,
 * which cycle forever. Each block's length is its enemy list's HighestSector. GetEnemyGroup picks
 * at random among the groups at that offset, while HasBoss and GetBoss read the block's boss list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;
using aldetor.statemachine;
using aldetor.debug;
using aldetor.conditions;

namespace aldetor.config {

    [CreateAssetMenu(menuName = "AldeTor/Enemy Group")]
    public class EnemyGroupsConfig : ScriptableObject, ISanityCheck {

        [System.Serializable]
        public class Entry {
            public bool Repeatable;
            public EnemyBlockConfig EnemyBlock;
        }

        /// <summary>
        /// Returns false, with both outputs left at -1, when the sector cannot be placed, for
        /// example past the non-repeating part when no block repeats. Example with non-repeating
        /// lengths 5 and 3 and repeating lengths 4 and 2 (indices 0–3): sector 7 gives block 1,
        /// offset 2. Sector 15 gives (15-8-1)%6+1 = 1, so block 2, offset 1.
        /// </summary>
        private bool getBlockAndOffset(int _sector, out int _blockId, out int _offset) {
            _blockId = -1;
            _offset = -1;

            var nonRepeatingBlockLength = 0;
            var repeatingBlockLength = 0;

            for(var i = 0; i < EnemyBlocks.Count; i++) {
                if(EnemyBlocks[i].Repeatable) {
                    repeatingBlockLength += EnemyBlocks[i].EnemyBlock.EnemyBlocks.HighestSector;
                }
                else {
                    nonRepeatingBlockLength += EnemyBlocks[i].EnemyBlock.EnemyBlocks.HighestSector;
                }
            }

            if(_sector <= nonRepeatingBlockLength) {
                var tmpSector = _sector;
                for(var i = 0; i < EnemyBlocks.Count; i++) {
                    if(EnemyBlocks[i].Repeatable == false) {
                        if(tmpSector > EnemyBlocks[i].EnemyBlock.EnemyBlocks.HighestSector) {
                            tmpSector -= EnemyBlocks[i].EnemyBlock.EnemyBlocks.HighestSector;
                        }
                        else {
                            _blockId = i;
                            _offset = tmpSector;
                            return true;
                        }
                    }
                }
                return false;
            }
            else {
                if(repeatingBlockLength == 0) {
                    return false;
                }
                // Shifting by one before the modulo keeps the result in 1..repeatingBlockLength
                // instead of 0..length-1.
                var tmpSector = (_sector - nonRepeatingBlockLength - 1) % repeatingBlockLength + 1;
                for(var i = 0; i < EnemyBlocks.Count; i++) {
                    if(EnemyBlocks[i].Repeatable) {
                        if(tmpSector > EnemyBlocks[i].EnemyBlock.EnemyBlocks.HighestSector) {
                            tmpSector -= EnemyBlocks[i].EnemyBlock.EnemyBlocks.HighestSector;
                        }
                        else {
                            _blockId = i;
                            _offset = tmpSector;
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        public CommandGroup GetEnemyGroup(int _sector) {

            // Sectors below 1 are raised to 1 here, but HasBoss and GetBoss pass their sector
            // through unchanged.
            if(_sector < 1) {
                _sector = 1;
            }

            int blockId, offset;

            if(getBlockAndOffset(_sector, out blockId, out offset)) {
                var list = EnemyBlocks[blockId].EnemyBlock.EnemyBlocks.GetGroupsForOffset(offset);
                if(list.Count > 0) {
                    // Unity's int Random.Range excludes the maximum, so every list slot is equally
                    // likely. A group added by several matching entries is more likely.
                    return list[Random.Range(0, list.Count)];
                }
            }
            return null;
        }

        public bool HasBoss(int _sector) {
            int blockId, offset;
            if(getBlockAndOffset(_sector, out blockId, out offset)) {
                return EnemyBlocks[blockId].EnemyBlock.BossList.HasBoss(offset);
            }
            else {
                return false;
            }
        }

        public ReadOnlyCollection<CommandGroup> GetBoss(int _sector) {
            int blockId, offset;
            if(getBlockAndOffset(_sector, out blockId, out offset)) {
                return EnemyBlocks[blockId].EnemyBlock.BossList.GetBossList(offset);
            }
            else {
                return null;
            }
        }

        public List<Entry> EnemyBlocks = new List<Entry>();
        public aldetor.conditions.GameConditionList Conditions;

        public bool DoSanityCheck() {
            bool value = true;

            // Compares neighbouring pairs, so each repeatable-then-non-repeatable boundary logs
            // one warning.
            for(int i = 1; i < EnemyBlocks.Count; i++) {
                if(EnemyBlocks[i].Repeatable == false && EnemyBlocks[i - 1].Repeatable) {
                    value = false;
                    Debug.LogWarning("Non Repeatable block after repeatable block. ", this);
                }
            }

            return value;
        }
    }
}
