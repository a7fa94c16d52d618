using aldetor.config;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Build information from the ClientInfo asset in Resources (there should be exactly one, see
    /// ClientInfoConfig.DoSanityCheck). Without the asset the debug UI is off and the build hash is
    /// empty.
    /// </summary>
    public class ClientInfoManager
    {
        private static ClientInfoManager instance;

        private ClientInfoConfig config;

        private ClientInfoManager()
        {
            ClientInfoConfig[] infos = Resources.LoadAll<ClientInfoConfig>(string.Empty);
            if (infos.Length > 0)
            {
                config = infos[0];
            }
            else
            {
                Debug.LogWarning("No ClientInfo Config found.");
            }
        }

        public static ClientInfoManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ClientInfoManager();
                }
                return instance;
            }
        }

        public bool ShowDebugUI
        {
            get { return config != null && config.ShowDebugUI; }
        }

        public string BuildHash
        {
            get { return (config != null && config.BuildHash != null) ? config.BuildHash : string.Empty; }
        }
    }
}
