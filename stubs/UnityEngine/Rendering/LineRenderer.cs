// Stand-in for Unity's LineRenderer: keeps the widths and colours set on it (old SetWidth/SetColors included); nothing is drawn.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        // Unity 5's form of startWidth/endWidth.
        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        // Unity 5's form of startColor/endColor.
        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
    }
}
