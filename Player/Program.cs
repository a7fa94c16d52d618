// The start: stands in for the Unity player. It registers what each scene holds, loads the boot scene and runs
// the frame loop until the game quits or the given number of frames (default 300) has run.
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
            Scenes.Register();
            SceneManager.LoadScene(BootScene);
            Engine.RunFrames(frames);
            Debug.Log("Player stopped after " + Time.frameCount + " frames" + (Engine.QuitRequested ? " (quit)" : ""));
            return 0;
        }
    }
}
