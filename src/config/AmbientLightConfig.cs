/*
 * Serializable ambient light colors and intensity; Range limits inspector input to 0–8.
 */
using UnityEngine;

namespace aldetor.config
{
    [System.Serializable]
    public class AmbientLightConfig
    {
        public Color Sky;
        public Color Equator;
        public Color Ground;
        [Range(0, 8)]
        public float Intensity;
    }
}
