// Stand-in for Unity's GUIStyle (immediate-mode GUI look): the code only names it as a parameter type, so it holds nothing.
namespace UnityEngine
{
    public class GUIStyle
    {
    }
}
