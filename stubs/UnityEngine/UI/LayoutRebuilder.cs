// Stand-in for Unity's UnityEngine.UI.LayoutRebuilder: there are no layout groups here, so a rebuild changes nothing.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        private LayoutRebuilder()
        {
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
