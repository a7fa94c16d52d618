// The start: stands in for the Unity player. It registers what each scene holds, loads the boot scene and runs
// the frame loop until the game quits or the given number of frames (default 300) has run.
// Lines on standard input stand in for a person at the screen: `tap <objectName>`, `back`, `wait N`, `show`, `pause`,
// `resume N`, `log` (Person.cs).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public const string BootScene = "boot";

        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
            Register();
            // The first-start tutorial blocks the HUD until it is played through; the tests' start (Register) leaves it
            // out unless a test plays it.
            TutorialPrefabs.Register();
            SceneManager.LoadScene(BootScene);
            string line;
            while (!Engine.QuitRequested && Time.frameCount < frames && (line = Console.In.ReadLine()) != null)
            {
                Person.Do(line.Trim());
            }
            Engine.RunFrames(frames - Time.frameCount);
            Debug.Log("Player stopped after " + Time.frameCount + " frames" + (Engine.QuitRequested ? " (quit)" : "") + Person.Status());
            return 0;
        }

        // What the player holds before the boot scene loads: the prefabs and what each scene holds.
        public static void Register()
        {
            Prefabs.Register();
            Scenes.Register();
        }
    }
}
