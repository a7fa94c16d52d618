// Stand-in for Unity's Input: touches and keys are fed by the start or a test and last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        J = 106,
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly List<Touch> currentTouches = new List<Touch>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static Touch[] touches
        {
            get { return currentTouches.ToArray(); }
        }

        public static int touchCount
        {
            get { return currentTouches.Count; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return keysUp.Contains(key);
        }

        // Feeding, for the start and the tests: what is fed holds for the next frame.
        public static void AddTouch(Touch touch)
        {
            currentTouches.Add(touch);
        }

        // A key pressed and released within the next frame.
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
            keysUp.Add(key);
        }

        internal static void EndFrame()
        {
            currentTouches.Clear();
            keysDown.Clear();
            keysUp.Clear();
        }
    }

    // Stand-in for the on-screen keyboard: the start or a test types its text with Type or cancels it.
    public class TouchScreenKeyboard
    {
        private static TouchScreenKeyboard current;

        public string text { get; set; }

        public bool done { get; private set; }

        public bool wasCanceled { get; private set; }

        public bool active
        {
            get { return !done && !wasCanceled; }
        }

        public static TouchScreenKeyboard Open(string text)
        {
            current = new TouchScreenKeyboard { text = text };
            return current;
        }

        // False, and nothing typed, when no keyboard is open.
        public static bool Type(string typed)
        {
            if (current == null || !current.active)
            {
                return false;
            }
            current.text = typed;
            current.done = true;
            return true;
        }

        public static void Cancel()
        {
            current.wasCanceled = true;
        }
    }
}
