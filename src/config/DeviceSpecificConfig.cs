/*
 * Per-device layout margins: DeviceSpecificConfig holds the top and bottom margins for the device
 * its DeviceSpecifier describes.
 */
using aldetor;
using UnityEngine;

namespace aldetor.config {
    [System.Serializable]
    public class DeviceSpecifier
    {
        public enum Palftform{
            Android,
            IOS
        }
        public Palftform Platform;
        public int IOSDeviceGeneration;
        public string Model;

        /// <summary>
        /// Passes only when the runtime platform matches the configured one and
        /// SystemInfo.deviceModel equals Model exactly, case included. In the editor, both platform
        /// settings fail.
        /// </summary>
        public bool Matches()
        {
            if(Platform == Palftform.Android && Application.platform != RuntimePlatform.Android)
            {
                return false;         
            }
            else if(Platform == Palftform.IOS && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return false;  
            }      
            return SystemInfo.deviceModel == Model;
        }
    }


    [CreateAssetMenu(menuName = "AldeTor/Device Specific Settings")]
    public class DeviceSpecificConfig : ScriptableObject {    
        public DeviceSpecifier Device;
        public float MarginTop;
        public float MarginBottom;


        public float GetMarginTop()
        {
            return MarginTop;     
        }

        public float GetMarginBottom()
        {
            return MarginBottom;       
        }
    }
    
}
