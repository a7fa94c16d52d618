// Stand-in for Unity's UnityEngine.UI.ScrollRect: the scroll positions held as plain values (0..1; vertical 1 = top, horizontal 0 = left).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private float m_VerticalNormalizedPosition = 1f;

        [SerializeField]
        private float m_HorizontalNormalizedPosition = 0f;

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_HorizontalNormalizedPosition; }
            set { m_HorizontalNormalizedPosition = value; }
        }
    }
}
