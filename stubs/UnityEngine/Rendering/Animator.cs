// Stand-in for Unity's Animator (Mecanim): records the triggers that are set; no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Not in Unity: the trigger names passed to SetTrigger, oldest first, for tests and logs to check.
        public readonly List<string> TriggersSet = new List<string>();

        public void SetTrigger(string name)
        {
            TriggersSet.Add(name);
        }
    }
}
