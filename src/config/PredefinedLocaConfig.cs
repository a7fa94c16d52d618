/*
 * Asset holding a single localizable text under a string id, so the text can exist as an asset of
 * its own.
 */
using aldetor.debug;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Predefined Loca" )]
    public class PredefinedLocaConfig : ScriptableObject
    {
        [UUID] public string id;

        public LocalizableTextProperty Text;
    }
}
