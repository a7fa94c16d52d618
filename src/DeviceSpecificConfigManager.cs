/*
 * Lazily created singleton that loads every DeviceSpecificConfig through an async loader
 * coroutine. It keeps the first entry whose device specifier matches the running device.
 * CurrentConfig stays null until InitCo has finished, and also when no entry matches.
 */
using System.Collections;
using aldetor.config;
using UnityEngine;

namespace aldetor {
    public class DeviceSpecificConfigManager {
        private static DeviceSpecificConfigManager instance = null;

        private DeviceSpecificConfig currentConfig = null;

        public static DeviceSpecificConfigManager Instance
        {
            get {
                if(instance == null) {
                    instance = new DeviceSpecificConfigManager();
                }
                return instance;
            }
        }

        public DeviceSpecificConfig CurrentConfig
        {
            get {
                return currentConfig;
            }
        }

        
        public IEnumerator InitCo()
        {
            var itemLoader = new AsyncConfigLoader<DeviceSpecificConfig>();
            yield return itemLoader.LoadCo();


            // Loader order decides which config wins when several entries match the same device.
            foreach(DeviceSpecificConfig devconfig in itemLoader.Data)
            {
                if(devconfig.Device.Matches())
                {
                    currentConfig = devconfig;
                    break;
                }
            }      
        }


    }
}
