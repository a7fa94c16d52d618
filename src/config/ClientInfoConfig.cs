/*
 * Client settings asset covering debug UI, language, a save toggle and a build hash. Its sanity
 * check fails when Resources holds more than one ClientInfoConfig.
 */
using aldetor.debug;
using UnityEngine;

namespace aldetor.config {
    [CreateAssetMenu(menuName = "AldeTor/ClientInfo")]
    public class ClientInfoConfig : ScriptableObject, ISanityCheck {
        public bool ShowDebugUI;
        public SupportedLanguages Language;
        public bool DontSave;
        public string BuildHash;

        public bool DoSanityCheck() {
            var value = true;
            // Loads from the Resources root, so assets in any Resources folder are counted.
            var infos = Resources.LoadAll<ClientInfoConfig>(string.Empty);
            if(infos.Length > 1) {
                Debug.LogWarning("Found multiple ClientInfo Configs!", this);
                value = false;
            }
            return value;
        }
    }
}
