/*
 * Editor-created asset that maps sector numbers to boss command groups and can validate itself.
 * DoSanityCheck loads every SectorBossConfig under Resources to confirm this asset is the only
 * one. It then walks the bosses list once, tracking the sectors it has seen in a set. Each problem
 * logs a warning that points at this asset and clears the result, but the loop keeps going, so a
 * single call reports every issue.
 */
using System.Collections.Generic;
using aldetor.config;
using aldetor.debug;
using aldetor.items;
using UnityEngine;

namespace aldetor
{
    [CreateAssetMenu( menuName = "AldeTor/Sector Boss" )]
    public class SectorBossConfig : ScriptableObject, ISanityCheck
    {
        [System.Serializable]
        public class SectorBossEntry
        {
            public int Sector;
            public WeakCommandGroupReference BossReference;
        }

        public enum BossRewardType
        {
            Credits,
            UnlockAbility,
            Item,
        }

        [System.Serializable]
        public class BossReward
        {
            public BossRewardType RewardType;
            public double Amount;
            public PlayerShipAbilityConfig Ability;
            public ItemType Item;
        }

        public List<SectorBossEntry> bosses = new List<SectorBossEntry>();

        public bool DoSanityCheck()
        {
            var result = true;
            // An empty path loads from the root of every Resources folder, so more than one hit
            // means the project holds several assets of this type.
            var sectorConfigs = Resources.LoadAll<SectorBossConfig>( string.Empty );
            if ( sectorConfigs.Length > 1 )
            {
                Debug.LogWarning( "Found multiple Sector Boss Config", this );
                result = false;
            }

            var sectorsOccured = new HashSet<int>();
            for ( var i = 0; i < bosses.Count; i++ )
            {
                var entry = bosses[i];
                // A null GUID counts as an unset boss; the entry is still checked for a duplicate
                // sector below.
                if ( entry.BossReference.GetGUID() == null )
                {
                    Debug.LogWarning( "Boss Sector Config for Sector " + entry.Sector + " is null!", this );
                    result = false;
                }

                // The first entry for a sector is kept, and each later entry with the same sector
                // number is reported.
                if ( sectorsOccured.Contains( entry.Sector ) )
                {
                    Debug.LogWarning( "Boss Sector contains duplicate Entry for Sector: " + entry.Sector, this );
                    result = false;
                }
                else
                {
                    sectorsOccured.Add( entry.Sector );
                }
            }

            return result;
        }
    }
}
