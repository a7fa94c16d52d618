/*
 * Ship property groups: machine gun, abilities, missile and hull, numbered 0 to 3.
 */
using UnityEngine;

namespace aldetor {
    public enum ShipPropertyType {
        MachineGun = 0,
        Abilities = 1,
        Missile = 2,
        Hull = 3
    };
}
