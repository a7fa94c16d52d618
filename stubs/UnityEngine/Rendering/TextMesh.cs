// Stand-in for Unity's TextMesh: 3D text that holds its string; nothing is drawn.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text = "";
    }
}
