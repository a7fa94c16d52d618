// Stand-in for Unity's Gizmos (editor scene-view drawing): keeps the colour; drawing does nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
