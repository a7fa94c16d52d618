/*
 * Defines one objective: its type, conditions, target value settings, a Diamonds amount, an image
 * and a localized description. GetCurrentValue reads the player's present progress from
 * GameProgressManager or ShipManager for the types it handles. GetNeededValue takes the target
 * straight from Values when FixedValue is set, and otherwise multiplies Values by 60 and passes it
 * to ProgressUtil. Types without a branch in either method yield 0.
 */
using aldetor.conditions;
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Objective" )]
    public class ObjectiveConfig : ScriptableObject, HasUUID
    {
        public enum ObjectiveType
        {
            DefeatEnemies,
            DefeatBosses,
            CompleteSectors,
            UpgradeShiled,
            UseScreenBomb,
            UpgradeMissile,
            UpgradeMachinegun,
            UpgradeAbility,
            CollectCredits,
            UseBurst,
            UseGatling,
            UseLaserBeam,
            UseIonStorm,
            UseAbsorb,
            UseDeflect,
            None
        }

        [UUID] public string Id;

        public ObjectiveType Type;

        public GameConditionList Conditions;

        public bool IsIncremental;

        public bool FixedValue;
        public double Values;

        public double Diamonds;

        public Sprite Image;

        public LocalizableTextProperty Description;

        public double GetCurrentValue()
        {
            // Only sector completion and the four upgrade types read live state; every other type,
            // including DefeatEnemies and DefeatBosses, returns 0 here.
            if ( Type == ObjectiveType.CompleteSectors )
            {
                return GameProgressManager.Instance.CurrentSector;
            }

            if ( Type == ObjectiveType.UpgradeAbility )
            {
                return ShipManager.Instance.GetLevel( ShipPropertyType.Abilities );
            }

            if ( Type == ObjectiveType.UpgradeShiled )
            {
                return ShipManager.Instance.GetLevel( ShipPropertyType.Hull );
            }

            if ( Type == ObjectiveType.UpgradeMissile )
            {
                return ShipManager.Instance.GetLevel( ShipPropertyType.Missile );

            }

            if ( Type == ObjectiveType.UpgradeMachinegun )
            {
                return ShipManager.Instance.GetLevel( ShipPropertyType.MachineGun );
            }

            return 0;
        }

        public double GetNeededValue()
        {
            // With FixedValue set, Values is the target itself; for example, Values 10 needs 10
            // whatever the type.
            if ( FixedValue )
            {
                return Values;
            }

            // Otherwise Values is multiplied by 60 before it reaches ProgressUtil; for example,
            // Values 5 passes 300. The checks are separate ifs, but Type matches at most one of
            // them, so only one branch assigns result.
            var result = 0d;

            if ( Type == ObjectiveType.CompleteSectors )
            {
                result = ProgressUtil.GetSectorProgression( Values * 60 );
            }

            if ( Type == ObjectiveType.DefeatBosses )
            {
                // DefeatBosses runs two steps: it first gets the sector progression for the scaled
                // value, then passes that result to GetBossesInNextSectors.
                var sector = ProgressUtil.GetSectorProgression( Values * 60 );
                result = ProgressUtil.GetBossesInNextSectors( sector );
            }

            if ( Type == ObjectiveType.DefeatEnemies )
            {
                result = ProgressUtil.GetEnemyProgression( Values * 60 );
            }

            if ( Type == ObjectiveType.UpgradeAbility )
            {
                result = ProgressUtil.GetUpgradeProgression( Values * 60,
                                                             ShipPropertyType.Abilities );
            }

            if ( Type == ObjectiveType.UpgradeShiled )
            {
                result = ProgressUtil.GetUpgradeProgression( Values * 60,
                                                             ShipPropertyType.Hull );
            }

            if ( Type == ObjectiveType.UpgradeMachinegun )
            {
                result = ProgressUtil.GetUpgradeProgression( Values * 60,
                                                             ShipPropertyType.MachineGun );
            }

            if ( Type == ObjectiveType.UpgradeMissile )
            {
                result = ProgressUtil.GetUpgradeProgression( Values * 60,
                                                             ShipPropertyType.Missile );
            }


            return result;
        }

        public string GetUUID()
        {
            return Id;
        }
    }
}
