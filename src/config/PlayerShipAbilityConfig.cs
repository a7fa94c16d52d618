/*
 * Describes a player ship ability: its category and type, images, how it is unlocked, a base
 * cooldown, a sort order, the prefetchable object that carries the behaviour, and localized texts.
 * IsUnlocked checks either the highest sector reached or a techtree level, depending on
 * UnlockType. GetCooldown runs the base cooldown through BoostHelper for three ability types.
 * GetFinalAbilityValue hands its input to the IAbility component on the Ability object.
 */
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Player Ship Ability" )]
    public class PlayerShipAbilityConfig : ScriptableObject, HasUUID
    {
        public enum TechUnlockTypes
        {
            Sector,
            Techtree
        }

        [UUID] public string Id;

        public AbilityCategory Category;

        public ShipAbilityType Type;

        public Sprite Image;
        public Sprite DeactivatedImage;

        public TechUnlockTypes UnlockType;
        public int UnlockSector;
        public TechtreeEntryConfig TechtreeEntry;

        public float Cooldown;

        public int SortOrder;

        public Prefetchable Ability;

        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;
        public LocalizableTextProperty Stat;

        public bool IsUnlocked( Statistics _statistics, ShipData _shipData )
        {
            if ( UnlockType == TechUnlockTypes.Sector )
            {
                // The comparison is strictly greater: with UnlockSector 3 the ability unlocks once
                // HighestSector reaches 4, not at 3.
                return _statistics.progress.HighestSector > UnlockSector;
            }

            // A Techtree unlock with no entry assigned falls through to false.
            if ( UnlockType == TechUnlockTypes.Techtree && TechtreeEntry != null )
            {
                return _shipData.techtree.GetLevel( TechtreeEntry.Id ) > 0;
            }

            return false;
        }

        public float GetCooldown()
        {
            // Only Laser_Beam, Laser_Drones and Shield_Deflect get boosted cooldowns; every other
            // type returns Cooldown unchanged.
            if ( Type == ShipAbilityType.Laser_Beam )
            {
                return (float) BoostHelper.CalculateBoostedValue( Cooldown, BoostQueryType.LaserbeamCooldown );
            }

            if ( Type == ShipAbilityType.Laser_Drones )
            {
                return (float) BoostHelper.CalculateBoostedValue( Cooldown, BoostQueryType.LaserDronesCooldown );
            }

            if ( Type == ShipAbilityType.Shield_Deflect )
            {
                return (float) BoostHelper.CalculateBoostedValue( Cooldown, BoostQueryType.DeflectCooldown );
            }

            return Cooldown;
        }

        public string GetUUID()
        {
            return Id;
        }

        public double GetFinalAbilityValue( double _val )
        {
            if ( Ability != null )
            {
                var ab = Ability.gameObject.GetComponent<IAbility>();
                // The cast to UnityEngine.Object uses Unity's overloaded truth test, so a missing
                // component also yields 0.
                if ( (UnityEngine.Object) ab )
                {
                    return ab.GetFinalAbilityValue( _val );
                }
            }

            return 0;
        }
    }
}
