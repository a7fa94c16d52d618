// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData: the screen position that EventSystem.RaycastAll tests.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        private readonly EventSystem eventSystem;

        public PointerEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public Vector2 position { get; set; }
    }
}
