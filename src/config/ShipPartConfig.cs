/*
 * Defines the upgrade data for one ship part: six tiers, each with a modifier that needs a number
 * of fragments, and the colour materials and icon for the part. Fragment needs add up across
 * tiers, so a tier is open only when the fragments held cover it and every tier below it. The
 * per-tier boost values are summed over open tiers to give the part's total for a query. The asset
 * class ties these together with identity, drop date and editor checks that each part type has
 * exactly one default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
    /// <summary>
    /// The bonus one tier grants: which kind of stat it raises, by how much, and how many fragments
    /// that tier adds to the running total.
    /// </summary>
    [System.Serializable]
    public class ShipPartModifier
    {
        public ShipPartModifierType Type;
        public double Amount;

        public int NeededFragments;
        
        /// <summary>
        /// Says which modifier types feed each query, so one modifier can count toward several
        /// queries. For example a Damage modifier counts for machine gun, missile, laser ability,
        /// bomb, projectile ability and ion storm damage, while MissileDmg counts only for missile
        /// damage.
        /// </summary>
        private static readonly Dictionary<BoostQueryType, HashSet<ShipPartModifierType>> lookup = new Dictionary<BoostQueryType, HashSet<ShipPartModifierType>>()
        {
            { BoostQueryType.CreditsDrop, new HashSet<ShipPartModifierType>() { ShipPartModifierType.Gold } },
            { BoostQueryType.MachineGunDamage, new HashSet<ShipPartModifierType>() { ShipPartModifierType.MachineGunDmg, ShipPartModifierType.Damage } },
            { BoostQueryType.MissileDamage, new HashSet<ShipPartModifierType>() { ShipPartModifierType.MissileDmg, ShipPartModifierType.Damage } },
            { BoostQueryType.Hull, new HashSet<ShipPartModifierType>() { ShipPartModifierType.Hull } },
            { BoostQueryType.LaserAbilityDamage, new HashSet<ShipPartModifierType>() { ShipPartModifierType.AbilityDmg, ShipPartModifierType.LaserDmg, ShipPartModifierType.Damage} },
            { BoostQueryType.BombDamage, new HashSet<ShipPartModifierType>() { ShipPartModifierType.AbilityDmg, ShipPartModifierType.Damage } },
            { BoostQueryType.Shield, new HashSet<ShipPartModifierType>() { ShipPartModifierType.Shield } },
            { BoostQueryType.ProjectileAbilityDamage, new HashSet<ShipPartModifierType>() { ShipPartModifierType.AbilityDmg, ShipPartModifierType.Damage } },
            { BoostQueryType.AutoTapMissileCount, new HashSet<ShipPartModifierType>() { ShipPartModifierType.AutoTapMissiles } },
            { BoostQueryType.MissileMultiplicator, new HashSet<ShipPartModifierType>() { ShipPartModifierType.MissileCount } },
            { BoostQueryType.CritFactor, new HashSet<ShipPartModifierType>() { ShipPartModifierType.CritDmg } },
            { BoostQueryType.HyperDriveDamage, new HashSet<ShipPartModifierType>() { ShipPartModifierType.CritDmg } },
            { BoostQueryType.CritChance, new HashSet<ShipPartModifierType>() { ShipPartModifierType.CritChance } },
            { BoostQueryType.MissileCritChance, new HashSet<ShipPartModifierType>() { ShipPartModifierType.CritChance } },
            { BoostQueryType.HyperDriveTime, new HashSet<ShipPartModifierType>() { ShipPartModifierType.HyperDrive } },
            { BoostQueryType.MachineGunCritChance, new HashSet<ShipPartModifierType>() { ShipPartModifierType.CritChance } },
            { BoostQueryType.MachineGunCritFactor, new HashSet<ShipPartModifierType>() { ShipPartModifierType.CritDmg } },
            { BoostQueryType.IonStormDamage, new HashSet<ShipPartModifierType>() { ShipPartModifierType.AbilityDmg, ShipPartModifierType.LaserDmg, ShipPartModifierType.Damage } },
            { BoostQueryType.AbsorbCapacity, new HashSet<ShipPartModifierType>() { ShipPartModifierType.Shield } },
            { BoostQueryType.DeflectDuration, new HashSet<ShipPartModifierType>() { ShipPartModifierType.Shield } },
        };

        /// <summary>
        /// Returns the full Amount when this modifier's type is listed for the query, and zero when
        /// it is not or when the query has no entry in the table.
        /// </summary>
        public double GetBoostValue(BoostQueryType _query)
        {
            if (lookup.ContainsKey(_query) && lookup[_query].Contains(Type)) return Amount;
            return 0;
        }
    }

    /// <summary>
    /// Holds the six tier modifiers of a part and answers fragment questions by adding up
    /// NeededFragments tier by tier, so every threshold is cumulative.
    /// </summary>
    [System.Serializable]
    public class ShipPartModifierList
    {
        public int DataVersion = 0;

        public ShipPartModifier[] Modifiers = new ShipPartModifier[6];

        public int TierCount { get { return 6; } }

        /// <summary>
        /// Serialized data may hold fewer than six entries, so this grows the array to TierCount,
        /// keeps existing non-null entries at their indices and fills the remaining slots with
        /// empty modifiers. It runs only when the array is shorter than TierCount, so null entries
        /// inside a full-length array are left as they are.
        /// </summary>
        void ensureModifiers()
        {
            if (Modifiers.Length < TierCount)
            {
                ShipPartModifier[] mods = Modifiers;
                Modifiers = new ShipPartModifier[TierCount];
                for (int i=0; i<TierCount; ++i)
                {
                    if (i < mods.Length && mods[i] != null)
                    {
                        Modifiers[i] = mods[i];
                    }
                    else
                    {
                        Modifiers[i] = new ShipPartModifier();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for tiers at or past TierCount instead of indexing past the array.
        /// </summary>
        public ShipPartModifier GetModifier(int _tier)
        {
            if (_tier >= TierCount) return null;
            ensureModifiers();
            return Modifiers[_tier];
        }

        /// <summary>
        /// Adds NeededFragments for tiers 0 through _tier and compares the sum with the fragments
        /// held. With needs of 0, 10, 20, 30, 40 and 50, tier 2 needs 0+10+20=30, so 35 fragments
        /// unlock it and 29 do not.
        /// </summary>
        public bool IsTierUnlocked(int _fragments, int _tier)
        {
            ensureModifiers();
            int neededFragments = 0;
            for (int i=0; i<= _tier; ++i)
            {
                neededFragments += Modifiers[i].NeededFragments;
            }
            return neededFragments <= _fragments;
        }

        /// <summary>
        /// True only when the fragment count lands exactly on a cumulative threshold. With needs 0,
        /// 10, 20, …, counts of 10 and 30 return true and 35 returns false. If tier 0 needs 0, a
        /// count of zero also returns true.
        /// </summary>
        public bool HasJustUnlockedTier(int _fragments)
        {
            ensureModifiers();
            int neededFragments = 0;
            for (int i=0; i<TierCount; ++i)
            {
                neededFragments += Modifiers[i].NeededFragments;
                if (neededFragments == _fragments) return true;
                // Thresholds only grow, so once the count falls below one, no later tier can
                // match.
                if (_fragments < neededFragments) return false;
            }
            return false;
        }

        /// <summary>
        /// Returns the highest tier the fragments cover. With needs 0, 10, 20, 30, 40 and 50, a
        /// count of 35 passes the totals 0, 10 and 30, stops at 60 when i is 3, and returns 2. A
        /// count below tier 0's need returns -1.
        /// </summary>
        public int GetTier(int _fragments)
        {
            ensureModifiers();
            int neededFragments = 0;
            for (int i = 0; i < TierCount; ++i)
            {
                neededFragments += Modifiers[i].NeededFragments;
                if (_fragments < neededFragments) return i-1;
            }
            // Reached only when the fragments cover all six tiers, and the result is TierCount
            // rather than the last index.
            return TierCount;
        }

        /// <summary>
        /// Total fragments needed to open every tier.
        /// </summary>
        public int MaxFragments
        {
            get
            {
                int neededFragments = 0;
                for (int i = 0; i < TierCount; ++i)
                {
                    neededFragments += Modifiers[i].NeededFragments;
                }
                return neededFragments;
            }
        }

        /// <summary>
        /// Cumulative fragments needed to reach _tier, the same sum IsTierUnlocked compares
        /// against.
        /// </summary>
        public int GetFragmentsForTier(int _tier)
        {
            int neededFragments = 0;
            for (int i = 0; i <= _tier; ++i)
            {
                neededFragments += Modifiers[i].NeededFragments;
            }
            return neededFragments;
        }

        /// <summary>
        /// Adds the boost of every unlocked tier. With an unlocked tier 0 of Damage 5 and tier 1 of
        /// MissileDmg 3, a MissileDamage query gives 8, while a MachineGunDamage query gives 5.
        /// </summary>
        public double GetBoostValue(BoostQueryType _query, int _fragments)
        {
            ensureModifiers();
            double sum = 0;
            for (int i=0; i<Modifiers.Length; ++i)
            {
                // IsTierUnlocked adds up the thresholds from tier 0 again for each i, so the check
                // is cumulative for every tier.
                if (IsTierUnlocked(_fragments, i)) sum += Modifiers[i].GetBoostValue(_query);
            }
            return sum;
        }
    }

    /// <summary>
    /// Links each colour style to a material, using the style's numeric value as the list index.
    /// </summary>
    [System.Serializable]
    public class ShipPartColorMapping : IHasWeakReference
    {
        public int DataVersion = 0;

        public List<WeakMaterialReference> MappedMaterials = new List<WeakMaterialReference>();

        /// <summary>
        /// Returns null when the list is missing or the style's value is past the end of the list,
        /// so callers must handle a missing material.
        /// </summary>
        public WeakMaterialReference GetMaterial(ShipColorStyle _style)
        {
            int index = (int)_style;
            if (MappedMaterials != null && index < MappedMaterials.Count)
            {
                return MappedMaterials[index];
            }
            return null;
        }

        /// <summary>
        /// Returns a new list holding the same references, so adding to or removing from it leaves
        /// MappedMaterials unchanged.
        /// </summary>
        public List<IWeakReference> GetWeakReferences()
        {
            List<IWeakReference> refs = new List<IWeakReference>();
            for (int i=0; i<MappedMaterials.Count; ++i)
            {
                refs.Add(MappedMaterials[i]);
            }
            return refs; 
        }
    }

    [CreateAssetMenu(menuName = "AldeTor/Ship Part")]
    public class ShipPartConfig : ScriptableObject, aldetor.debug.ISanityCheck, HasUUID, IHasWeakReference
    {
        [UUIDAttribute]
        public string Id;
        public ShipPartType Type;
        public ShipPartRarity Rarity;
        public bool IsDefault;
        public int Order;
        public int NeededUnlocked;
        public CFDateTime DropEnabledDate;

        public ShipPartModifierList Modifier = new ShipPartModifierList();

        public Prefetchable Prefab;
        public ShipColorStyle DefaultStyle;
        public ShipPartColorMapping ColorMapping;
        public LocalizableTextProperty Name;
        public WeakSpriteReference PartIcon = new WeakSpriteReference();

        /// <summary>
        /// True only when the drop date is strictly earlier than _time, so a time equal to the date
        /// is not yet enabled.
        /// </summary>
        public bool IsDateEnabled(System.DateTime _time)
        {
            return DropEnabledDate.GetDateTime().CompareTo(_time) < 0;
        }

        /// <summary>
        /// Runs all checks without returning early, logging a warning for each problem found
        /// against this asset.
        /// </summary>
        public bool DoSanityCheck()
        {
            bool success = true;
            if (Prefab == null)
            {
                Debug.LogWarning("Ship Part has no Object.", this);
                success = false;
            }
            if (PartIcon.GetGUID() == null)
            {
                Debug.LogWarning("Ship Part has no Icon.", this);
                success = false;
            }

            // An empty path loads every ShipPartConfig under Resources folders, including this
            // one, so the count below is taken across the whole project.
            ShipPartConfig[] configs = Resources.LoadAll<ShipPartConfig>(string.Empty);
            int defaultCount = 0;
            for (int i=0; i< configs.Length; ++i)
            {
                if (configs[i].Type == Type && configs[i].IsDefault) defaultCount++;
            }
            // Both zero and several defaults for this part type fail.
            if (defaultCount != 1)
            {
                Debug.LogWarning("Ship Part Type " + Type + " has Default-Count of: " + defaultCount + ". It should have only one default!", this);
                success = false;
            }

            return success;
        }

        public string GetUUID()
        {
            return Id;
        }

        /// <summary>
        /// Gathers the colour mapping's material references, then the icon. The Prefab is not
        /// included.
        /// </summary>
        public List<IWeakReference> GetWeakReferences()
        {
            List<IWeakReference> refs = new List<IWeakReference>();
            refs.AddRange(ColorMapping.GetWeakReferences());
            refs.Add(PartIcon);
            return refs;
        }
    }
}
