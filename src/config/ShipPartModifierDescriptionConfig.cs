/*
 * Editor check that every modifier type has exactly one description asset; each asset pairs a type
 * with its localized text and a percent-display flag. The check scans every loaded description,
 * not just this one, so each asset reports the same result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Ship Part Modifier Description")]
    public class ShipPartModifierDescriptionConfig : ScriptableObject, aldetor.debug.ISanityCheck
    {
        public ShipPartModifierType Type;
        public bool IsPercent;

        public LocalizableTextProperty Description;

        public bool DoSanityCheck()
        {
            bool success = true;
            Dictionary<ShipPartModifierType, ScriptableObject> config = new Dictionary<ShipPartModifierType, ScriptableObject>();
            foreach(var entry in Resources.LoadAll<ShipPartModifierDescriptionConfig>(string.Empty))
            {
                // The first asset found for a type is kept. Any later one is logged together with
                // the one already stored.
                if (!config.ContainsKey(entry.Type)) config.Add(entry.Type, entry);
                else
                {
                    Debug.LogWarning("Found Duplicate ShipPartDescription for Type: " + entry.Type);
                    Debug.LogWarning("First Instance: " + entry.name, entry);
                    var secondEntry = config[entry.Type];
                    Debug.LogWarning("Second Instance: " + secondEntry.name, secondEntry);
                    success = false;
                }
            }
            // Each enum value needs an entry, so adding a modifier type without a matching
            // description asset makes the check fail.
            foreach(ShipPartModifierType type in System.Enum.GetValues(typeof(ShipPartModifierType)))
            {
                if (!config.ContainsKey(type))
                {
                    Debug.LogWarning("Missing Description for Ship Part Modifier Type: " + type);
                    success = false;
                }
            }
            return success;
        }
    }
}
