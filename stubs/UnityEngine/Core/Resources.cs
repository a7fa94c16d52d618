// Stand-in for Unity's Resources: assets are JSON files under src/Resources (fields as JsonUtility reads them, and
// "$type" naming the asset's class), or objects that the start built in code and registered under a path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static string root;

        // The Resources folder: the environment variable RESOURCES_PATH, else src/Resources found upward from the program.
        public static string Root
        {
            get
            {
                if (root == null)
                {
                    root = Environment.GetEnvironmentVariable("RESOURCES_PATH");
                    for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(root) && d != null; d = d.Parent)
                    {
                        string candidate = Path.Combine(d.FullName, "src", "Resources");
                        if (Directory.Exists(candidate))
                        {
                            root = candidate;
                        }
                    }
                }
                return root ?? "";
            }
            set { root = value; }
        }

        // For the start: an object built in code that Load finds under this path.
        public static void Register(string path, Object asset)
        {
            asset.name = Path.GetFileName(path);
            assets[path] = asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            if (!assets.TryGetValue(path, out Object asset))
            {
                string file = Path.Combine(Root, path + ".json");
                if (!File.Exists(file))
                {
                    return null;
                }
                asset = fromFile(file, type);
                if (asset == null)
                {
                    return null;
                }
                assets[path] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                List<string> files = new List<string>(Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                    Load(rel.Substring(0, rel.Length - ".json".Length), typeof(T));
                }
            }
            string prefix = path.Length == 0 ? "" : path.TrimEnd('/') + "/";
            foreach (KeyValuePair<string, Object> pair in assets)
            {
                if (pair.Key.StartsWith(prefix, StringComparison.Ordinal) && pair.Value is T t && pair.Value != null)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest request = new ResourceRequest();
            request.loaded = Load<T>(path);
            Engine.Schedule(request.Complete);
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            Engine.Schedule(op.Complete);
            return op;
        }

        private static Object fromFile(string file, Type requested)
        {
            string json = File.ReadAllText(file);
            Type type = requested;
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.TryGetProperty("$type", out JsonElement typeName))
                {
                    type = findType(typeName.GetString());
                }
            }
            if (type == null || type.IsAbstract || !requested.IsAssignableFrom(type))
            {
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(asset);
            JsonUtility.FromJsonOverwrite(json, asset);
            asset.name = Path.GetFileNameWithoutExtension(file);
            Engine.SendMessage(asset, "Awake");
            Engine.SendMessage(asset, "OnEnable");
            return asset;
        }

        private static Type findType(string name)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
