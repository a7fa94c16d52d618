// Stand-in for Unity's Rigidbody: keeps the kinematic and gravity flags; nothing is simulated.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }
}
