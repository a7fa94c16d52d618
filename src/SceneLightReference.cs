/*
 * Lets code look up a scene light by SceneLightType. Each SceneLightReference registers with the
 * SceneLightManager singleton in Awake and unregisters in OnDestroy, and the first reference
 * registered for a type is the one kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
    public class SceneLightManager
    {
        private static SceneLightManager instance = null;

        private Dictionary<SceneLightType, SceneLightReference> lightReferences = new Dictionary<SceneLightType, SceneLightReference>();


        public SceneLightManager()
        {
        }

        public static SceneLightManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SceneLightManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// A second light of a registered type is ignored, and it does not take over when the first
        /// one is removed.
        /// </summary>
        public void RegisterLight(SceneLightReference _light)
        {
            if (!lightReferences.ContainsKey(_light.Type))
            {
                lightReferences.Add(_light.Type, _light);
            }
        }

        public void UnregisterLight(SceneLightReference _light)
        {
            // Matching instance IDs keeps an ignored duplicate's destruction from removing the
            // registered light of the same type.
            if (lightReferences.ContainsKey(_light.Type) && lightReferences[_light.Type].GetInstanceID() == _light.GetInstanceID())
            {
                lightReferences.Remove(_light.Type);
            }
        }

        /// <summary>
        /// Returns null for a type with no registered reference.
        /// </summary>
        public Light GetLight(SceneLightType _type)
        {
            if (lightReferences.ContainsKey(_type))
            {
                return lightReferences[_type].Light;
            }

            return null;
        }
    }

    [RequireComponent(typeof(Light))]
    public class SceneLightReference : MonoBehaviour
    {
        public SceneLightType Type;

        private Light light;

        public Light Light
        {
            get
            {
                return light;
            }
        }

        private void Awake()
        {
            light = GetComponent<Light>();


            if (light != null)
            {
                SceneLightManager.Instance.RegisterLight(this);
            }
        }

        private void OnDestroy()
        {
            SceneLightManager.Instance.UnregisterLight(this);
        }
    }
}
