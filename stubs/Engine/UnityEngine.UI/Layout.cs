// Stand-in for Unity's UI layout (layout groups, ContentSizeFitter, LayoutElement, LayoutRebuilder, CanvasScaler): children are placed on a rebuild.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        internal RectTransform rectTransform => (RectTransform)transform;

        internal List<RectTransform> LaidOutChildren() => transform.Cast<Transform>().OfType<RectTransform>()
            .Where(c => c.gameObject.activeInHierarchy && !(c.GetComponent<LayoutElement>() is LayoutElement e && e.enabled && e.ignoreLayout)).ToList();

        // Places the children and returns the height the content needs (its preferred height).
        internal abstract float Arrange();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    // Stacks the children from the top: each keeps its height; the width fills the padded area when controlled and expanded.
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override float Arrange()
        {
            float inner = rectTransform.rect.width - padding.left - padding.right, y = padding.top;
            var children = LaidOutChildren();
            foreach (var c in children)
            {
                float w = childControlWidth && childForceExpandWidth ? inner : c.rect.width, h = c.rect.height;
                c.SetInsetAndSizeFromParentEdge(0, false, padding.left, w);
                c.SetInsetAndSizeFromParentEdge(1, true, y, h);
                y += h + spacing;
            }
            return y - (children.Count > 0 ? spacing : 0f) + padding.bottom;
        }
    }

    // Fills rows from the upper left with cells of the cell size, as many per row as the width holds.
    public class GridLayoutGroup : LayoutGroup
    {
        Vector2 m_CellSize = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }

        internal override float Arrange()
        {
            float inner = rectTransform.rect.width - padding.left - padding.right;
            int columns = Mathf.Max(1, Mathf.FloorToInt((inner + spacing.x + 0.001f) / (m_CellSize.x + spacing.x)));
            var children = LaidOutChildren();
            for (int i = 0; i < children.Count; i++)
            {
                children[i].SetInsetAndSizeFromParentEdge(0, false, padding.left + (i % columns) * (m_CellSize.x + spacing.x), m_CellSize.x);
                children[i].SetInsetAndSizeFromParentEdge(1, true, padding.top + (i / columns) * (m_CellSize.y + spacing.y), m_CellSize.y);
            }
            int rows = (children.Count + columns - 1) / columns;
            return padding.top + rows * m_CellSize.y + Mathf.Max(0, rows - 1) * spacing.y + padding.bottom;
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, PreferredSize = 2 }
        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;
    }

    public static class LayoutRebuilder
    {
        // Lays out the layout groups under the rect, innermost first, and fits the heights that ContentSizeFitters ask for.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (var group in layoutRoot.GetComponentsInChildren<LayoutGroup>().Reverse())
            {
                if (!group.enabled) continue;
                float height = group.Arrange();
                if (group.GetComponent<ContentSizeFitter>() is ContentSizeFitter f && f.enabled && f.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                    group.rectTransform.SetSizeAlongAxis(1, height);
            }
        }

        internal static void RebuildAll()
        {
            foreach (var go in GameObject.AllObjects.Where(g => g.activeInHierarchy && g.transform is RectTransform && (g.transform.parent == null || !(g.transform.parent is RectTransform))).ToList())
                ForceRebuildLayoutImmediate((RectTransform)go.transform);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }

        // Each frame sets the canvas's scale factor: 1, or the screen-to-reference ratio blended in log space between width and height.
        void Update()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            float scale = 1f;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float logW = Mathf.Log(Screen.width / referenceResolution.x, 2f), logH = Mathf.Log(Screen.height / referenceResolution.y, 2f);
                scale = Mathf.Pow(2f, Mathf.Lerp(logW, logH, matchWidthOrHeight));
            }
            if (canvas.scaleFactor != scale) canvas.scaleFactor = scale;
            else canvas.FitScreen();
        }
    }
}
