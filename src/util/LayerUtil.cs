using UnityEngine;

namespace aldetor.util
{
    /// <summary>
    /// Layer checks by layer name, as the project settings name them.
    /// </summary>
    public static class LayerUtil
    {
        /// <summary>
        /// True for enemy ships and the projectiles they fire (layers "Enemy" and
        /// "EnemyProjectile").
        /// </summary>
        public static bool IsEnemy(GameObject _go)
        {
            int layer = _go.layer;
            return layer == LayerMask.NameToLayer("Enemy") || layer == LayerMask.NameToLayer("EnemyProjectile");
        }
    }
}
