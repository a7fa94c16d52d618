using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    // Stands in for quitting and starting the app again: every object and the game's singletons are dropped,
    // the files under persistentDataPath stay.
    public static class GameRestart
    {
        public static string FreshDataFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "aldetor-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Application.persistentDataPath = dir;
            Restart();
            return dir;
        }

        // A static list or map of the game's objects (registries filled in Awake) empties when the app ends.
        private static bool holdsSceneObjects(Type type)
        {
            return type.IsGenericType && Array.Exists(type.GetGenericArguments(), a => typeof(UnityEngine.Object).IsAssignableFrom(a));
        }

        public static void Restart()
        {
            Engine.Reset();
            foreach (Type t in typeof(aldetor.Lifecycle).Assembly.GetTypes())
            {
                if (t.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (f.FieldType == t && !f.IsInitOnly && !f.IsLiteral)
                    {
                        f.SetValue(null, null);
                    }
                    else if (!f.IsLiteral && holdsSceneObjects(f.FieldType) && f.GetValue(null) is System.Collections.IList list)
                    {
                        list.Clear();
                    }
                    else if (!f.IsLiteral && holdsSceneObjects(f.FieldType) && f.GetValue(null) is System.Collections.IDictionary map)
                    {
                        map.Clear();
                    }
                }
            }
            SceneManager.Register("test", () => { });
            SceneManager.LoadScene("test");
        }
    }
}
