// Stand-in for Unity's Shader: a named handle (Find gives one object per name) and stable property ids; nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly List<string> propertyNames = new List<string>();

        private Shader()
        {
        }

        // Every shader "is in the build": the same name gives the same Shader object.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (sync)
            {
                if (!shaders.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader();
                    shader.name = name;
                    shaders[name] = shader;
                }
                return shader;
            }
        }

        // Ids are handed out in the order names are first seen, so a run gives the same ids each time.
        public static int PropertyToID(string name)
        {
            lock (sync)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    propertyNames.Add(name);
                    id = propertyNames.Count;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

        // The name behind an id from PropertyToID; null for an id never handed out.
        internal static string PropertyName(int id)
        {
            lock (sync)
            {
                return id >= 1 && id <= propertyNames.Count ? propertyNames[id - 1] : null;
            }
        }
    }
}
