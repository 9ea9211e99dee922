// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer: render settings held as state; a root overlay canvas covers the screen.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        float m_ScaleFactor = 1f;

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; FitScreen(); } }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = value; FitScreen(); } }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c) root = c;
                return root;
            }
        }

        // The camera events on this canvas are seen through, as Unity's graphic raycaster picks it: none for overlay.
        internal Camera EventCamera => m_RenderMode == RenderMode.ScreenSpaceOverlay || m_RenderMode == RenderMode.ScreenSpaceCamera && worldCamera == null
            ? null : worldCamera != null ? worldCamera : Camera.main;

        internal override void OnAdded() { gameObject.UseRectTransform(); FitScreen(); }

        // A root overlay canvas spans the screen: its size is the screen over the scale factor, centred on the screen (refitted
        // when the screen or the scale changed).
        internal void FitScreen()
        {
            if (m_RenderMode != RenderMode.ScreenSpaceOverlay || !isRootCanvas || !(transform is RectTransform rt)) return;
            Vector2 size = new Vector2(Screen.width, Screen.height) / m_ScaleFactor;
            if (rt.anchorMin == Vector2.zero && rt.anchorMax == Vector2.zero && rt.pivot == new Vector2(0.5f, 0.5f) && rt.sizeDelta == size && rt.localScale.x == m_ScaleFactor
                && rt.anchoredPosition == new Vector2(Screen.width / 2f, Screen.height / 2f)) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rt.anchoredPosition3D = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }

        // Refits the root canvases to the screen and runs the layout groups, as Unity's canvas update does.
        public static void ForceUpdateCanvases()
        {
            foreach (var go in System.Linq.Enumerable.ToList(GameObject.AllObjects))
                if (go.GetComponent<Canvas>() is Canvas c) c.FitScreen();
            UI.LayoutRebuilder.RebuildAll();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component { }
}
