/*
 * Projectile contract: disarm, per-frame update with a time step, and access to its GameObject.
 */
using UnityEngine;

namespace aldetor {
    public interface IProjectile {
        void Disarm();
        void Update_internal(float _dt);
        GameObject GetGameObject();
    }
}
