// Stand-in for Unity's AnimationClip: a blank placeholder clip with a name and a settable length (1 s unless set); it animates nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length = 1f;

        public AnimationClip()
        {
        }

        // Read-only in Unity (it comes from the keys); settable here, as a placeholder clip has no keys.
        public float length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        // Would pose the object as at that time of the clip; a placeholder clip has no pose to apply.
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }
}
