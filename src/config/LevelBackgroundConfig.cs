/*
 * Holds the visual setup for a level background used by the sectors in Sectors: two background
 * materials, a Speed value, scrolling background objects, ambient light, three scene lights and
 * fog. GetWeakReferences gathers the weakly referenced assets so callers can handle them as one
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Level Background" )]
    public class LevelBackgroundConfig : ScriptableObject, IHasWeakReference
    {
        [Header( "Sector Config" )]
        public SectorList Sectors;

        [Header( "Material" )]
        public WeakMaterialReference BackgroundMaterial1;
        public WeakMaterialReference BackgroundMaterial2;
        public float Speed;
        public List<WeakScrollingBackgroundReference> BackgroundObjects = new List<WeakScrollingBackgroundReference>();

        [Header( "Ambient Light" )]
        public AmbientLightConfig AmbientLight;

        [Header( "Scene Lights" )]
        public SceneLightConfig PlayerLight;
        public SceneLightConfig EnemyLight;
        public SceneLightConfig EnvironmentLight;

        [Header( "Fog" )]
        public FogConfig Fog;

        public List<IWeakReference> GetWeakReferences()
        {
            // The two materials always come first, followed by the background objects in list
            // order; null entries are added as they are.
            var result = new List<IWeakReference>() { BackgroundMaterial1, BackgroundMaterial2 };

            for ( var i = 0; i < BackgroundObjects.Count; i++ )
            {
                result.Add( BackgroundObjects[i] );
            }

            return result;
        }
    }
}
