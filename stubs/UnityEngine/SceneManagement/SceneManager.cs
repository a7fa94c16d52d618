// Stand-in for Unity's SceneManager: the start registers what each named scene holds; loading one unloads
// the current scene's objects (not the DontDestroyOnLoad ones) and builds the named one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name
        {
            get { return sceneName; }
        }

        public bool IsValid()
        {
            return sceneName != null;
        }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string active = "";

        // For the start: what a scene holds is built by this action when the scene loads.
        public static void Register(string name, Action build)
        {
            builders[name] = build;
        }

        public static Scene GetActiveScene()
        {
            return new Scene(active);
        }

        public static void LoadScene(string name)
        {
            if (!builders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.UnloadScene(active);
            active = name;
            build();
        }

        public static AsyncOperation LoadSceneAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.Schedule(() =>
            {
                LoadScene(name);
                op.Complete();
            });
            return op;
        }

        internal static void Reset()
        {
            active = "";
        }
    }
}
