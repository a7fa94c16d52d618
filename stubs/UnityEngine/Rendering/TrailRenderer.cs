// Stand-in for Unity's TrailRenderer: keeps its trail time; Clear has no trail to wipe, since nothing is drawn.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
        // Seconds a trail point lives (Unity's default is 5).
        public float time = 5f;

        public void Clear()
        {
        }
    }
}
