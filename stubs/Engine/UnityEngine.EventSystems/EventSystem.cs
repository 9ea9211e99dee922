// Stand-in for Unity's EventSystems: the current EventSystem, graphic raycasts at a screen point, pointer event data and the handler interfaces.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        internal override void OnAdded() => gameObject.UseRectTransform();
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current => systems.FirstOrDefault(s => s != null);

        // An EventSystem needs no RectTransform.
        internal override void OnAdded() { }
        void OnEnable() => systems.Add(this);
        void OnDisable() => systems.Remove(this);

        /// <summary>
        /// Unity asks its input module about the pointer's last processed event; this stub raycasts
        /// at the current mouse position on each call.
        /// </summary>
        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        // The active, enabled raycast-target graphics under the point on a canvas, front-most first: higher canvas sorting
        // order first, then later in the hierarchy (drawn on top) first. A CanvasGroup with blocksRaycasts off hides its subtree.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic g, int order, List<int> path)>();
            foreach (var go in GameObject.AllObjects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var g in go.GetComponents<Graphic>())
                {
                    if (!g.enabled || !g.raycastTarget) continue;
                    Canvas canvas = go.GetComponentInParent<Canvas>();
                    // Any enabled canvas can be hit here, whereas Unity only hits graphics on
                    // canvases that carry a GraphicRaycaster.
                    if (canvas == null || !canvas.enabled || go.GetComponentsInParent<CanvasGroup>().Any(cg => cg.enabled && !cg.blocksRaycasts)) continue;
                    Canvas root = canvas.rootCanvas;
                    root.FitScreen();
                    // Only the graphic's rectangle is tested; masks and the other raycast filters
                    // Unity applies, such as a parent Mask, are not consulted.
                    if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, root.EventCamera)) continue;
                    var path = new List<int>();
                    for (Transform t = go.transform; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
                    Canvas sorting = go.GetComponentsInParent<Canvas>().FirstOrDefault(c => c.overrideSorting || c.isRootCanvas) ?? root;
                    hits.Add((g, sorting.sortingOrder, path));
                }
            }
            hits.Sort((a, b) =>
            {
                if (a.order != b.order) return b.order.CompareTo(a.order);
                for (int i = 0; i < a.path.Count && i < b.path.Count; i++)
                    if (a.path[i] != b.path[i]) return b.path[i].CompareTo(a.path[i]);
                return b.path.Count.CompareTo(a.path.Count);
            });
            foreach (var h in hits) raycastResults.Add(new RaycastResult { gameObject = h.g.gameObject });
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1 }

        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public bool eligibleForClick { get; set; }

        // The event camera of the pressed object's canvas; null for a screen-space overlay canvas, as Unity reports.
        public Camera pressEventCamera
        {
            get
            {
                GameObject go = pointerPress != null ? pointerPress : pointerCurrentRaycast.gameObject;
                Canvas c = go != null ? go.GetComponentInParent<Canvas>() : null;
                return c == null ? null : c.rootCanvas.EventCamera;
            }
        }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}
