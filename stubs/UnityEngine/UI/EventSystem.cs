// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: `current` and RaycastAll over the active UI Graphics, frontmost first.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // The enabled EventSystems in the order they were enabled, as in Unity; current is the first.
        private static readonly List<EventSystem> eventSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                eventSystems.RemoveAll(es => es == null);
                return eventSystems.Count > 0 ? eventSystems[0] : null;
            }
            set
            {
                int index = eventSystems.IndexOf(value);
                if (index > 0)
                {
                    eventSystems.RemoveAt(index);
                    eventSystems.Insert(0, value);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            eventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            eventSystems.Remove(this);
            base.OnDisable();
        }

        // The screen-space overlay case of Unity's GraphicRaycaster, without canvases: every active and
        // enabled Graphic gets a depth in hierarchy order (roots in creation order, then depth first,
        // so later siblings are drawn in front). Those with raycastTarget, not under a CanvasGroup
        // that stops raycasts, whose RectTransform holds the point (world x,y = screen pixels) are hit.
        // Results are ordered frontmost (highest depth) first; the list is cleared first, as in Unity.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            int depth = 0;
            foreach (GameObject go in Engine.GameObjects)
            {
                if (go != null && go.transform != null && go.transform.parent == null)
                {
                    collectHits(go, eventData.position, false, ref depth, raycastResults);
                }
            }
            raycastResults.Sort((a, b) => b.depth.CompareTo(a.depth));
        }

        private static void collectHits(GameObject go, Vector2 position, bool blocked, ref int depth, List<RaycastResult> hits)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            foreach (CanvasGroup group in go.GetComponents<CanvasGroup>())
            {
                if (group.enabled && !group.blocksRaycasts)
                {
                    blocked = true;
                }
            }
            foreach (UI.Graphic graphic in go.GetComponents<UI.Graphic>())
            {
                if (!graphic.isActiveAndEnabled)
                {
                    continue;
                }
                int graphicDepth = depth++;
                if (blocked || !graphic.raycastTarget)
                {
                    continue;
                }
                if (RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, position, null))
                {
                    hits.Add(new RaycastResult { gameObject = go, depth = graphicDepth });
                }
            }
            foreach (Transform child in new List<Transform>(go.transform.children))
            {
                collectHits(child.gameObject, position, blocked, ref depth, hits);
            }
        }
    }
}
