// Stand-in for Unity's UnityEngine.EventSystems.RaycastResult: the object hit by EventSystem.RaycastAll and its draw depth (higher = in front).
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public int depth;
    }
}
