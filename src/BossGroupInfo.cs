/*
 * Unity component holding a boss image and four stat slots. GetStats returns the slots in order,
 * Line1 to Line4, as a new list, and unused slots stay None.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace aldetor {

    public class BossGroupInfo : MonoBehaviour {
        public enum BossGroupStats {
            None,
            Bomb,
            Drones,
            Shield,
            Laser,
            Gattling,
            Squadron,
            Missile
        }

        public Sprite BossImage;
        public BossGroupStats Line1;
        public BossGroupStats Line2;
        public BossGroupStats Line3;
        public BossGroupStats Line4;

        /// <summary>
        /// Builds a fresh list on each call, so callers can change it freely. None entries are
        /// kept, not filtered out.
        /// </summary>
        public List<BossGroupStats> GetStats() {
            var list = new List<BossGroupStats>();
            list.Add(Line1);
            list.Add(Line2);
            list.Add(Line3);
            list.Add(Line4);
            return list;
        }
    }
}
