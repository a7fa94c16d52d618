// What each scene of the game holds, built in code as the scene files would hold it.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.Register(Program.BootScene, buildBoot);
        }

        private static void buildBoot()
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
        }
    }
}
