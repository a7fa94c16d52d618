/*
 * Samples Unity's random value in a static call that returns an empty group string.
 */
using UnityEngine;

namespace aldetor
{
    public class ABGroupManager
    {
        public static string AssignABGroup()
        {
            var val = Random.value;
            return string.Empty;
        }
    }
}
