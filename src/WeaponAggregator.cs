/*
 * Splits one damage or DPS value among listed weapons in proportion to their Factor. Both methods
 * make two passes. The first sums the factors of entries that have a weapon and, when
 * allowedWeapons is given, whose Identifier it contains; the second hands each such weapon its
 * share. A null allowedWeapons admits every entry with a weapon.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using static aldetor.config.PlayerShipConfig;
using aldetor;

namespace aldetor
{
    /// <summary>
    /// Serializable so the list of weapon and factor pairs can be edited on the component in the
    /// Unity inspector.
    /// </summary>
    [Serializable]
    public class WeaponDPSDEntry
    {
        public Weapon Weapon;
        public double Factor;
    }

    public class WeaponAggregator : MonoBehaviour 
    {
    	public List<WeaponDPSDEntry> Weapons = new List<WeaponDPSDEntry>();

    	public void DistributeDamage( double _damage, HashSet<string> allowedWeapons )
    	{
    		double weight = 0;
    		for( int i=0; i<Weapons.Count; ++i )
    		{
    			if( Weapons[i].Weapon != null )
                {
                    if (allowedWeapons == null || allowedWeapons.Contains(Weapons[i].Weapon.Identifier))
                    {
                        weight += Weapons[i].Factor;
                    }
    			}
    		}

    		for( int i=0; i<Weapons.Count; ++i )
    		{
    			if( Weapons[i].Weapon != null )
                {
                    if (allowedWeapons == null || allowedWeapons.Contains(Weapons[i].Weapon.Identifier))
                    {
                        Weapon weapon = Weapons[i].Weapon;
                        // Example: factors 1 and 3 with _damage 100 give shares 25 and 75; entries
                        // filtered out receive no call and keep their previous damage.
                        double factor = Weapons [i].Factor / weight;
                        weapon.SetDamage(_damage * factor);
                    }
                }
    		}
    	}

        public void DistributeDPS(double _dps, HashSet<string> allowedWeapons)
        {
            double weight = 0;
            for (int i = 0; i < Weapons.Count; ++i)
            {
                if (Weapons[i].Weapon != null)
                {
                    if (allowedWeapons == null || allowedWeapons.Contains(Weapons[i].Weapon.Identifier))
                    {
                        weight += Weapons[i].Factor;
                    }
                }
            }

            for (int i = 0; i < Weapons.Count; ++i)
            {
                if (Weapons[i].Weapon != null)
                {
                    if (allowedWeapons == null || allowedWeapons.Contains(Weapons[i].Weapon.Identifier))
                    {
                        Weapon weapon = Weapons[i].Weapon;
                        // Same weighting as DistributeDamage, but applied through SetDPS.
                        double factor = Weapons[i].Factor / weight;
                        weapon.SetDPS(_dps * factor);
                    }
                }
            }
        }
    }
}
