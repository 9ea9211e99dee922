// Stand-in for Unity's RectTransform, RectTransformUtility and RectOffset: the anchored layout of UI rectangles and the screen/rect mappings.

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_AnchoredPosition;
        // The local x/y this rect last wrote; a different value means the Transform API moved it since.
        Vector2 m_LastLocal;

        internal RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set => Change(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Change(() => m_AnchorMax = value); }
        public Vector2 pivot { get => m_Pivot; set => Change(() => m_Pivot = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Change(() => m_SizeDelta = value); }
        public Vector2 anchoredPosition
        {
            get { Sync(); return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; Place(); }
        }
        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { m_AnchoredPosition = value; Place(); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { Vector2 d = value - offsetMin; Change(() => { m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); }); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { Vector2 d = value - offsetMax; Change(() => { m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); }); }
        }
        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentSize(), m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            SyncUpwards();
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : Vector2.zero;

        // Local x/y of the pivot when anchoredPosition is zero: the pivot's point inside the anchors' rectangle of the parent.
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Rect pr = p.rect;
            return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                               pr.y + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }

        // Keeps anchoredPosition the stored value, as Unity does: a move through the Transform API (position, SetParent with
        // worldPositionStays) updates it, while a changed parent rectangle or a plain re-parenting moves the rect instead.
        internal void Sync()
        {
            Vector3 lp = localPosition;
            if (lp.x != m_LastLocal.x || lp.y != m_LastLocal.y) Adopt();
            else Place();
        }

        void Adopt()
        {
            m_LastLocal = localPosition;
            m_AnchoredPosition = m_LastLocal - AnchorReference();
        }

        void Place()
        {
            Vector2 p = AnchorReference() + m_AnchoredPosition;
            Vector3 lp = localPosition;
            if (lp.x != p.x || lp.y != p.y) localPosition = new Vector3(p.x, p.y, lp.z);
            m_LastLocal = p;
        }

        // For Transform.SetParent to call once the parent changed: with worldPositionStays the new local position gives the
        // anchored position, otherwise the anchored position is kept and the rect moves; the children follow.
        internal void Reparented(bool worldPositionStays)
        {
            if (worldPositionStays) Adopt(); else Place();
            SyncChildren(this);
        }

        internal void SyncUpwards()
        {
            if (parent is RectTransform p) p.SyncUpwards();
            Sync();
        }

        void Change(System.Action change)
        {
            Sync();
            change();
            Place();
            SyncChildren(this);
        }

        static void SyncChildren(Transform t)
        {
            foreach (Transform c in t)
            {
                if (c is RectTransform rc) rc.Sync();
                SyncChildren(c);
            }
        }

        // Places the rect inside its parent at an inset from one edge with the given size (used by the layout groups).
        internal void SetInsetAndSizeFromParentEdge(int axis, bool fromMaxEdge, float inset, float size)
        {
            Change(() =>
            {
                float anchor = fromMaxEdge ? 1f : 0f;
                m_AnchorMin[axis] = anchor; m_AnchorMax[axis] = anchor;
                m_SizeDelta[axis] = size;
                m_AnchoredPosition[axis] = fromMaxEdge ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            });
        }

        internal void SetSizeAlongAxis(int axis, float size)
        {
            Vector2 parentSize = ParentSize();
            Change(() => m_SizeDelta[axis] = size - parentSize[axis] * (m_AnchorMax[axis] - m_AnchorMin[axis]));
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        // Casts the screen point along the view direction onto the rect's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, -100f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Vector3 dir = cam == null ? Vector3.forward : cam.transform.forward;
            rect.SyncUpwards();
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(dir, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            if (t < 0f) return false;
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        internal static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
