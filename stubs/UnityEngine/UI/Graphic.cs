// Stand-in for Unity's UnityEngine.UI.Graphic: a UI element's colour, raycast flag and RectTransform, held as plain values (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        // A Graphic requires a RectTransform: one built in code with a plain Transform gets it here.
        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                if (rt == null)
                {
                    rt = gameObject.AddComponent<RectTransform>();
                }
                return rt;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (!(transform is RectTransform))
            {
                gameObject.AddComponent<RectTransform>();
            }
        }
    }
}
