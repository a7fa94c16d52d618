/*
 * Light groups in a scene: player, enemy and environment.
 */
using UnityEngine;

namespace aldetor {
    public enum SceneLightType {
        PlayerLight = 0,
        EnemyLight = 1,
        EnvironmentLight = 2
    };
}
