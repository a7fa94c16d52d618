/*
 * Asset describing one energy type: whether it regenerates, its regeneration time and its maximum.
 */
using UnityEngine;
using aldetor.transaction;
using aldetor.transaction.db;
using System;

namespace aldetor.config {
    [CreateAssetMenu(menuName = "AldeTor/Energy")]
    public class EnergyConfig : ScriptableObject {
        public InventoryEnergy.EnergyTypes Type;
        public bool IsRegenerating;
        public float RegenerationTime;
        public int Maximum;

        /// <summary>
        /// Reciprocal of RegenerationTime; for example, 4 gives 0.25, and a zero time gives
        /// infinity.
        /// </summary>
        public float RegenrationRate {
            get {
                return 1.0f / RegenerationTime;
            }
        }
    }
}
