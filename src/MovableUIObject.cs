/*
 * Lets a player drag a UI window around a canvas, optionally kept inside the canvas, raised above
 * its siblings and saved in PlayerPrefs under keys built from saveKey. Awake resolves the target
 * and canvas, records the home position, then restores any saved rotation and position. OnEnable
 * and Start walk the children and attach UIDragForwarder components pointed at this object to
 * labels and background graphics, skipping anything on, under or mostly covering a control. Every
 * pointer and drag handler passes the same gates, IsPointerOverScrollbarOrControl and then
 * CanDrag, before it moves the target. Update lazily builds the rotate and move handles and shows
 * them only while CanvasController reports configuration mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Allows a UI panel, window, or sub-object to be dragged freely (e.g., draggable tooltips,
/// movable windows, and repositionable UI elements).
///
/// To use this script:
/// 1. Attach this component to any UI GameObject (e.g., the Tooltip panel, Window background).
/// 2. Optionally assign the 'rectTransform' field (if empty, the script will automatically use
///    the RectTransform of its own GameObject or its parent).
/// 3. Optionally assign the 'Canvas' field (for clamping to screen). If empty, it will search
///    automatically in parents.
/// </summary>
[DisallowMultipleComponent]
public class MovableUIObject : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("Target & Canvas")]
    [Tooltip("The actual window/panel RectTransform that moves. If null, automatically resolves to this object or its parent.")]
    public RectTransform rectTransform;
    [Tooltip("The parent Canvas. If null, automatically resolved via GetComponentInParent<Canvas>().")]
    public Canvas Canvas;

    [Header("Settings")]
    public string saveKey = "";
    [Tooltip("Keep the window inside screen boundaries so it doesn't get dragged off-screen.")]
    public bool clampToScreen = true;
    [Tooltip("Bring this window to the foreground when clicked or dragged.")]
    public bool bringToFront = true;
    [Tooltip("Save and restore the window position across game sessions.")]
    public bool autoSavePosition = true;
    [Tooltip("Minimum visible pixels to keep on screen when clamped.")]
    public float screenMargin = 30f;

    [Header("Configuration Mode")]
    [Tooltip("If true, dragging is ONLY allowed when Settings -> Configuration mode is open in-game.")]
    public bool requireConfigMode = false;

    [Header("Auto Setup Children")]
    [Tooltip("Automatically enables dragging from all text labels, backgrounds, and sub-panels.")]
    public bool autoSetupChildDragging = true;

    [Header("Rotation")]
    [Tooltip("Allow rotating this window 90 degrees (vertical layout). A rotate handle appears while configuration mode is active.")]
    public bool allowRotation = false;
    /// <summary>
    /// Both handles are created at most once and then only toggled active, so they persist on the
    /// target after configuration mode ends.
    /// </summary>
    private GameObject _autoRotateButton;
    private GameObject _moveHandle;

    [Header("Move Handle")]
    [Tooltip("Show a small yellow drag handle at the top-left corner while configuration mode is active.")]
    public bool showMoveHandleInConfig = false;

    /// <summary>
    /// Polls the configuration flag every frame rather than subscribing to it. A missing
    /// CanvasController counts as configuration mode being off.
    /// </summary>
    private void Update()
    {
        if (rectTransform == null) return;

        bool isConfigMode = CanvasController.Instance != null && CanvasController.Instance.SettingsConfiguration_bool;

        // Lazy-add rotate button when config mode activates
        if (allowRotation)
        {
            // A handle is built the first frame configuration mode is on, and only if the feature
            // flag is set.
            if (isConfigMode && _autoRotateButton == null)
            {
                CreateRotateButton();
            }
            if (_autoRotateButton != null)
            {
                _autoRotateButton.SetActive(isConfigMode);
            }
        }

        if (showMoveHandleInConfig)
        {
            if (isConfigMode && _moveHandle == null)
            {
                CreateMoveHandle();
            }
            if (_moveHandle != null)
            {
                _moveHandle.SetActive(isConfigMode);
            }
        }
    }

    /// <summary>
    /// Builds a 34x34 button pinned 4 units inside the target's top-right corner, with the pivot at
    /// that corner. ignoreLayout stops a layout group on the target from moving or resizing it, and
    /// a click calls ToggleRotation.
    /// </summary>
    private void CreateRotateButton()
    {
        GameObject btnObj = new GameObject("RotateHandle", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(UnityEngine.UI.Button));
        btnObj.transform.SetParent(rectTransform, false);

        var ignore = btnObj.AddComponent<LayoutElement>();
        ignore.ignoreLayout = true;

        RectTransform btnRt = (RectTransform)btnObj.transform;
        btnRt.anchorMin = new Vector2(1, 1);
        btnRt.anchorMax = new Vector2(1, 1);
        btnRt.pivot = new Vector2(1, 1);
        btnRt.anchoredPosition = new Vector2(-4, -4);
        btnRt.sizeDelta = new Vector2(34, 34);

        Image btnImage = btnObj.GetComponent<Image>();
        btnImage.raycastTarget = true;
        // When the sprite cannot be loaded from Resources, the button falls back to a tinted
        // square with a text glyph child that fills it.
        var rotateSprite = Resources.Load<Sprite>("UI/RotateHandle");
        if (rotateSprite != null)
        {
            btnImage.sprite = rotateSprite;
            btnImage.color = Color.white;
            btnImage.type = Image.Type.Simple;
        }
        else
        {
            btnImage.color = new Color(1f, 0.82f, 0.2f, 0.95f);
            // Text child with refresh symbol as fallback
            GameObject textObj = new GameObject("Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            textObj.transform.SetParent(btnObj.transform, false);
            RectTransform textRt = (RectTransform)textObj.transform;
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = Vector2.zero;
            textRt.offsetMax = Vector2.zero;

            TextMeshProUGUI txt = textObj.GetComponent<TextMeshProUGUI>();
            txt.text = "⟳";
            txt.alignment = TextAlignmentOptions.Center;
            txt.fontSize = 20;
            txt.color = Color.black;
            // Raycasting is off on the glyph so clicks land on the button's Image and reach the
            // Button.
            txt.raycastTarget = false;
        }

        btnObj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(ToggleRotation);

        _autoRotateButton = btnObj;
    }

    /// <summary>
    /// Builds a 26x26 handle 4 units inside the target's top-left corner. It has no Button; its
    /// Image takes raycasts and its UIDragForwarder is pointed at this component, and the glyph
    /// child does not take raycasts.
    /// </summary>
    private void CreateMoveHandle()
    {
        GameObject btnObj = new GameObject("MoveHandle", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(UIDragForwarder));
        btnObj.transform.SetParent(rectTransform, false);

        var ignore = btnObj.AddComponent<LayoutElement>();
        ignore.ignoreLayout = true;

        RectTransform btnRt = (RectTransform)btnObj.transform;
        btnRt.anchorMin = new Vector2(0, 1);
        btnRt.anchorMax = new Vector2(0, 1);
        btnRt.pivot = new Vector2(0, 1);
        btnRt.anchoredPosition = new Vector2(4, -4);
        btnRt.sizeDelta = new Vector2(26, 26);

        Image btnImage = btnObj.GetComponent<Image>();
        btnImage.color = new Color(1f, 0.82f, 0.2f, 0.95f);
        btnImage.raycastTarget = true;

        btnObj.GetComponent<UIDragForwarder>().targetMovable = this;

        // Add move symbol
        GameObject textObj = new GameObject("Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        textObj.transform.SetParent(btnObj.transform, false);
        RectTransform textRt = (RectTransform)textObj.transform;
        textRt.anchorMin = Vector2.zero;
        textRt.anchorMax = Vector2.one;
        textRt.offsetMin = Vector2.zero;
        textRt.offsetMax = Vector2.zero;

        TextMeshProUGUI txt = textObj.GetComponent<TextMeshProUGUI>();
        txt.text = "✥";
        txt.alignment = TextAlignmentOptions.Center;
        txt.fontSize = 18;
        txt.color = Color.black;
        txt.raycastTarget = false;

        _moveHandle = btnObj;
    }

    // Default initial anchored position (saved to preserve "home" if needed)
    [Header("State")]
    public Vector2 defaultPosition;
    public bool hasDefaultPosition = false;

    /// <summary>
    /// When set, Awake hides this object's parent after the saved position has been loaded.
    /// </summary>
    public bool IsDamageInfo;

    /// <summary>
    /// Flips between 0 and 90 degrees: anything within 1 degree of 90 goes to 0, and every other
    /// angle goes to 90. At z = 90, DeltaAngle is 0, so the target is 0. At z = 270,
    /// DeltaAngle(270, 90) is -180, so the target is 90. Position is saved as well because
    /// SetRotation shifts it.
    /// </summary>
    public void ToggleRotation()
    {
        if (rectTransform == null) return;
        float current = rectTransform.localEulerAngles.z;
        float target = Mathf.Abs(Mathf.DeltaAngle(current, 90f)) < 1f ? 0f : 90f;
        SetRotation(target);
        if (autoSavePosition) { SaveRotation(target); SavePosition(); }
    }

    /// <summary>
    /// Rotation turns the rect about its pivot, so unless the pivot is central the visual centre
    /// would move. Measuring the centre in world space before and after, then shifting by the
    /// difference, keeps the window where it appeared. Anything more than 0.5 degrees from 0 counts
    /// as vertical.
    /// </summary>
    private void SetRotation(float degrees)
    {
        if (rectTransform == null) return;
        // Compensate position so the visual bounds stay on-screen after rotation
        Vector3 before = rectTransform.TransformPoint(rectTransform.rect.center);
        rectTransform.localEulerAngles = new Vector3(0, 0, degrees);
        Vector3 after = rectTransform.TransformPoint(rectTransform.rect.center);
        rectTransform.position += (before - after);
        bool vertical = Mathf.Abs(Mathf.DeltaAngle(degrees, 0f)) > 0.5f;
        // Masks are searched from this GameObject, including inactive children. They are disabled
        // while vertical and re-enabled at 0 degrees; RectMask2D clips to an axis-aligned
        // rectangle.
        foreach (var m in GetComponentsInChildren<RectMask2D>(true))
            m.enabled = !vertical;
        foreach (var m in GetComponentsInChildren<Mask>(true))
            m.enabled = !vertical;

        // Only a fold controller on this same GameObject is told about the layout change.
        var foldCtrl = GetComponent<BottomBarFoldController>();
        if (foldCtrl != null) foldCtrl.SetVerticalMode(vertical);
    }

    private void SaveRotation(float degrees)
    {
        // With no key nothing is stored. PlayerPrefs.Save writes to disk immediately rather than
        // waiting for the application to quit.
        if (string.IsNullOrEmpty(saveKey)) return;
        PlayerPrefs.SetFloat(saveKey + "_Rot", degrees);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The order matters. References must exist before the default can be captured, and the default
    /// is captured before LoadPosition so that it holds the scene position rather than a saved one.
    /// </summary>
    private void Awake()
    {
        ResolveReferences();

        // Capture current anchored position as default if not provided in Inspector
        if (rectTransform != null && !hasDefaultPosition)
        {
            defaultPosition = rectTransform.anchoredPosition;
            hasDefaultPosition = true;
        }

        if (autoSavePosition)
        {
            LoadPosition();
        }

        if (IsDamageInfo && transform.parent != null)
        {
            transform.parent.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        // OnEnable runs before Start on the first activation, so setup runs twice at startup. The
        // second pass adds no duplicates because each add checks for an existing UIDragForwarder
        // first.
        if (autoSetupChildDragging)
        {
            SetupChildDragInteractions();
        }
    }

    private void OnEnable()
    {
        // Re-running on every enable picks up children added while the object was inactive and
        // re-applies the exclusions.
        ResolveReferences();
        if (autoSetupChildDragging)
        {
            SetupChildDragInteractions();
        }
    }

    /// <summary>
    /// Fills in only the references that are missing, so Inspector assignments win. saveKey is
    /// derived last because it needs the resolved target's name.
    /// </summary>
    private void ResolveReferences()
    {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
            if (rectTransform == null && transform.parent != null)
            {
                rectTransform = transform.parent.GetComponent<RectTransform>();
            }
        }

        if (Canvas == null)
        {
            Canvas = GetComponentInParent<Canvas>();
        }

        if (string.IsNullOrEmpty(saveKey) && rectTransform != null)
        {
            saveKey = "UIPos_" + rectTransform.gameObject.name;
        }
    }

    /// <summary>
    /// Always true when configuration mode isn't required. Otherwise it falls back to a scene
    /// search when the singleton is unset, so a missing controller means dragging is refused.
    /// </summary>
    public bool CanDrag()
    {
        if (!requireConfigMode)
        {
            return true;
        }

        CanvasController controller = CanvasController.Instance;
        if (controller == null)
        {
            controller = Object.FindObjectOfType<CanvasController>();
        }

        return controller != null && controller.SettingsConfiguration_bool;
    }

    /// <summary>
    /// Scans all child objects to ensure every child item can pass the drag event up to this parent window.
    /// This guarantees that users can grab text labels, icons, backgrounds, and sub-panels and move them naturally.
    /// </summary>
    public void SetupChildDragInteractions()
    {
        // Screen rectangles of every control are gathered once, before the loops, and reused for
        // each overlap test.
        var interactiveRects = CollectInteractiveRects();

        // 1. All TMP_Text labels (descriptions, missions, counters, etc.)
        var tmps = GetComponentsInChildren<TMP_Text>(true);
        foreach (var tmp in tmps)
        {
            // Labels on or inside a control lose any forwarder so the control keeps its own
            // clicks. Their raycastTarget is left as it was.
            if (tmp.GetComponent<Selectable>() != null ||
                tmp.GetComponentInParent<Selectable>() != null ||
                tmp.GetComponent<Button>() != null ||
                tmp.GetComponentInParent<Button>() != null ||
                tmp.GetComponent<TMP_InputField>() != null ||
                tmp.GetComponentInParent<TMP_InputField>() != null)
            {
                RemoveForwarder(tmp.gameObject);
                continue;
            }

            // A label mostly covering a control stops taking raycasts, so clicks fall through to
            // the control beneath it.
            if (OverlapsInteractive(tmp.rectTransform, interactiveRects))
            {
                tmp.raycastTarget = false;
                RemoveForwarder(tmp.gameObject);
                continue;
            }

            // Any remaining label is forced to take raycasts so that it can receive the drag.
            tmp.raycastTarget = true;
            if (tmp.GetComponent<UIDragForwarder>() == null)
            {
                var fwd = tmp.gameObject.AddComponent<UIDragForwarder>();
                fwd.targetMovable = this;
            }
        }

        // 2. Legacy UI.Text labels
        var texts = GetComponentsInChildren<UnityEngine.UI.Text>(true);
        foreach (var txt in texts)
        {
            // Legacy Text follows the same three cases as the TMP labels, checking the legacy
            // InputField instead of TMP_InputField.
            if (txt.GetComponent<Selectable>() != null ||
                txt.GetComponentInParent<Selectable>() != null ||
                txt.GetComponent<Button>() != null ||
                txt.GetComponentInParent<Button>() != null ||
                txt.GetComponent<InputField>() != null ||
                txt.GetComponentInParent<InputField>() != null)
            {
                RemoveForwarder(txt.gameObject);
                continue;
            }

            if (OverlapsInteractive(txt.rectTransform, interactiveRects))
            {
                txt.raycastTarget = false;
                RemoveForwarder(txt.gameObject);
                continue;
            }

            txt.raycastTarget = true;
            if (txt.GetComponent<UIDragForwarder>() == null)
            {
                var fwd = txt.gameObject.AddComponent<UIDragForwarder>();
                fwd.targetMovable = this;
            }
        }

        // 3. UI.Graphic elements (backgrounds, slot icons, images, etc.)
        var graphics = GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
        foreach (var g in graphics)
        {
            if (g.gameObject == gameObject) continue; // Never forward this parent window itself!
            // The lower-cased name lets graphics named like scroll or slider parts (handle,
            // viewport, content, sliding area) be excluded even when they lack the matching
            // component.
            string n = g.name.ToLower();
            if (g.GetComponent<Scrollbar>() != null || g.GetComponentInParent<Scrollbar>() != null ||
                g.GetComponent<Slider>() != null || g.GetComponentInParent<Slider>() != null ||
                g.GetComponent<ScrollRect>() != null || g.GetComponentInParent<ScrollRect>() != null ||
                g.GetComponent<TMP_InputField>() != null || g.GetComponentInParent<TMP_InputField>() != null ||
                g.GetComponent<InputField>() != null || g.GetComponentInParent<InputField>() != null ||
                g.GetComponent<Toggle>() != null || g.GetComponentInParent<Toggle>() != null ||
                g.GetComponent<Dropdown>() != null || g.GetComponentInParent<Dropdown>() != null ||
                g.GetComponent<TMP_Dropdown>() != null || g.GetComponentInParent<TMP_Dropdown>() != null ||
                n.Contains("handle") || n.Contains("viewport") || n.Contains("content") || n.Contains("sliding area"))
            {
                RemoveForwarder(g.gameObject);
                continue;
            }

            // Keep a few game buttons draggable in settings/config mode if requested
            bool isGameButton = g.GetComponent<Button>() != null || g.GetComponentInParent<Button>() != null;
            if (isGameButton)
            {
                bool isJumpToShipButton = n.Contains("changemap") ||
                    (g.name == "Image (2)" && transform.name.ToLower().Contains("jump"));

                if (!isJumpToShipButton)
                {
                    RemoveForwarder(g.gameObject);
                    continue;
                }

                g.raycastTarget = true;
                if (!requireConfigMode)
                {
                    RemoveForwarder(g.gameObject);
                    continue;
                }
                if (g.GetComponent<UIDragForwarder>() == null && g.GetComponent<MovableUIObject>() == null)
                {
                    var fwd = g.gameObject.AddComponent<UIDragForwarder>();
                    fwd.targetMovable = this;
                }
                continue;
            }

            // Other selectables are left untouched
            if (g.GetComponent<Selectable>() != null)
            {
                continue;
            }

            // Graphics that don't take raycasts are left alone, so this pass never turns
            // raycasting on for decorations.
            if (!g.raycastTarget) continue;

            // Suppress drag forwarding for slot icons that overlap inventory/interactive slots
            // Keep drag forwarders only on truly non-interactive background decorations
            if (OverlapsInteractive(g.rectTransform, interactiveRects))
            {
                g.raycastTarget = false;
                RemoveForwarder(g.gameObject);
                continue;
            }

            // A child that is itself movable keeps its own drag handling instead of forwarding to
            // this window.
            if (g.GetComponent<UIDragForwarder>() == null && g.GetComponent<MovableUIObject>() == null)
            {
                var fwd = g.gameObject.AddComponent<UIDragForwarder>();
                fwd.targetMovable = this;
            }
        }
    }

    /// <summary>
    /// Destroy is used in play mode; DestroyImmediate is used outside play mode, where Destroy is
    /// not allowed.
    /// </summary>
    private void RemoveForwarder(GameObject go)
    {
        var fwd = go.GetComponent<UIDragForwarder>();
        if (fwd != null)
        {
            if (Application.isPlaying) Destroy(fwd);
            else DestroyImmediate(fwd);
        }
    }

    /// <summary>
    /// Includes inactive children. The seen set stops a GameObject carrying several of these
    /// components, such as a Scrollbar (which is also a Selectable), from being added twice.
    /// Rectangles with zero width or height are dropped.
    /// </summary>
    private List<Rect> CollectInteractiveRects()
    {
        var rects = new List<Rect>();
        var seen = new HashSet<GameObject>();

        void AddRect(Transform tr)
        {
            if (tr == null || !seen.Add(tr.gameObject)) return;
            var rt = tr as RectTransform;
            if (rt == null) return;
            var r = GetScreenRect(rt);
            if (r.width > 0 && r.height > 0) rects.Add(r);
        }

        foreach (var sel in GetComponentsInChildren<Selectable>(true))
            AddRect(sel.transform);
        foreach (var sb in GetComponentsInChildren<Scrollbar>(true))
            AddRect(sb.transform);
        foreach (var inf in GetComponentsInChildren<TMP_InputField>(true))
            AddRect(inf.transform);
        foreach (var inf in GetComponentsInChildren<InputField>(true))
            AddRect(inf.transform);
        foreach (var dd in GetComponentsInChildren<TMP_Dropdown>(true))
            AddRect(dd.transform);
        foreach (var dd in GetComponentsInChildren<Dropdown>(true))
            AddRect(dd.transform);

        return rects;
    }

    /// <summary>
    /// Corners 0 and 2 are opposite corners, and taking the min and max of each axis keeps width
    /// and height positive even when the rect is rotated 90 degrees. A null camera, as for an
    /// overlay canvas, makes WorldToScreenPoint use the world position directly.
    /// </summary>
    private Rect GetScreenRect(RectTransform rt)
    {
        Canvas canvas = Canvas != null ? Canvas : GetComponentInParent<Canvas>();
        Camera cam = canvas != null ? canvas.worldCamera : null;
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
        return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y),
                               Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
    }

    /// <summary>
    /// True when some control covers more than half of the smaller of the two rects. Controls that
    /// the element is over four times larger than are ignored. Example: a 100x20 label over a
    /// 120x30 button overlaps by 2000 &gt; 0.5*2000, so true. An 800x600 panel over the same button
    /// has 480000 &gt; 4*3600, so it is skipped and stays draggable.
    /// </summary>
    private bool OverlapsInteractive(RectTransform rt, List<Rect> interactiveRects)
    {
        if (rt == null || interactiveRects == null || interactiveRects.Count == 0) return false;
        var rect = GetScreenRect(rt);
        float area = rect.width * rect.height;
        if (area <= 0f) return false;
        foreach (var r in interactiveRects)
        {
            float xMin = Mathf.Max(rect.xMin, r.xMin);
            float xMax = Mathf.Min(rect.xMax, r.xMax);
            float yMin = Mathf.Max(rect.yMin, r.yMin);
            float yMax = Mathf.Min(rect.yMax, r.yMax);
            if (xMax <= xMin || yMax <= yMin) continue;
            float interArea = (xMax - xMin) * (yMax - yMin);
            float candArea = r.width * r.height;
            float minArea = Mathf.Min(area, candArea);
            if (minArea <= 0f) continue;
            // Ignore huge overlapping panels; we only want interactive decorations.
            if (area > candArea * 4f) continue;
            if (interArea > minArea * 0.5f) return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike CanDrag, this has no scene-search fallback, so an unset singleton makes it false.
    /// </summary>
    public bool IsConfigDragActive()
    {
        return requireConfigMode && CanvasController.Instance != null && CanvasController.Instance.SettingsConfiguration_bool;
    }

    private bool IsPointerOverScrollbarOrControl(PointerEventData eventData)
    {
        if (eventData == null) return false;
        // The pressed object is preferred, and the object currently under the pointer is used when
        // no press is recorded. With neither, nothing blocks the drag.
        var targetObj = eventData.pointerPress;
        if (targetObj == null) targetObj = eventData.pointerCurrentRaycast.gameObject;
        var go = targetObj;
        if (go == null) return false;

        // Buttons stop blocking in configuration drag mode or over a trade slot drop target. Every
        // other control listed below blocks in all modes.
        bool isSlotDrop = go.GetComponent<LeagueOfSea.Trade.TradeSlotDropTarget>() != null;

        // Buttons block dragging, except in config drag mode or over a trade slot drop target.
        if (!IsConfigDragActive() && !isSlotDrop)
        {
            if (go.GetComponent<Button>() != null || go.GetComponentInParent<Button>() != null)
                return true;
        }

        if (go.GetComponent<Scrollbar>() != null || go.GetComponentInParent<Scrollbar>() != null)
            return true;

        if (go.GetComponent<Slider>() != null || go.GetComponentInParent<Slider>() != null)
            return true;

        if (go.GetComponent<ScrollRect>() != null || go.GetComponentInParent<ScrollRect>() != null)
            return true;

        if (go.GetComponent<InputField>() != null || go.GetComponentInParent<InputField>() != null)
            return true;

        if (go.GetComponent<TMP_InputField>() != null || go.GetComponentInParent<TMP_InputField>() != null)
            return true;

        if (go.GetComponent<Toggle>() != null || go.GetComponentInParent<Toggle>() != null)
            return true;

        if (go.GetComponent<Dropdown>() != null || go.GetComponentInParent<Dropdown>() != null)
            return true;

        if (go.GetComponent<TMP_Dropdown>() != null || go.GetComponentInParent<TMP_Dropdown>() != null)
            return true;

        return false;
    }

    /// <summary>
    /// Only raises the target; SetAsLastSibling makes it draw after, and so above, its siblings.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (IsPointerOverScrollbarOrControl(eventData)) return;
        if (!CanDrag()) return;
        if (bringToFront && rectTransform != null)
        {
            rectTransform.SetAsLastSibling();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (IsPointerOverScrollbarOrControl(eventData)) return;
        if (!CanDrag()) return;
        if (bringToFront && rectTransform != null)
        {
            rectTransform.SetAsLastSibling();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (IsPointerOverScrollbarOrControl(eventData)) return;
        if (!CanDrag()) return;
        if (rectTransform == null) return;

        // Pointer delta is in screen pixels and anchoredPosition is in canvas units. Example:
        // scaleFactor 2 and delta (10, 0) move the target by (5, 0). Factors at or below 0.001
        // fall back to 1 to avoid dividing by nearly zero.
        float scale = 1f;
        if (Canvas != null && Canvas.scaleFactor > 0.001f)
        {
            scale = Canvas.scaleFactor;
        }

        // Drag using screen delta (independent of dragged child's rotation)
        rectTransform.anchoredPosition += eventData.delta / scale;

        if (clampToScreen && Canvas != null)
        {
            // Clamping follows every step so the window never lingers outside the bounds.
            ClampToScreen();
        }
    }

    /// <summary>
    /// Saves when the drag ends. No control check is made here, only the CanDrag gate.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!CanDrag()) return;
        if (autoSavePosition)
        {
            SavePosition();
        }
    }

    /// <summary>
    /// Shifts the target in world space so that its corners stay at least screenMargin inside the
    /// canvas corners. The right and top checks run after the left and bottom ones, so a window
    /// larger than the allowed area ends up aligned to the right or top. Example: canvas x 0..1920
    /// with margin 30, window x 1900..2100, gives a shift of 1890 - 2100 = -210.
    /// </summary>
    private void ClampToScreen()
    {
        if (rectTransform == null || Canvas == null) return;

        RectTransform canvasRt = Canvas.transform as RectTransform;
        if (canvasRt == null) return;

        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        Vector3[] canvasCorners = new Vector3[4];
        canvasRt.GetWorldCorners(canvasCorners);

        Vector3 canvasMin = canvasCorners[0] + new Vector3(screenMargin, screenMargin, 0);
        Vector3 canvasMax = canvasCorners[2] - new Vector3(screenMargin, screenMargin, 0);

        Vector3 shift = Vector3.zero;

        if (corners[0].x < canvasMin.x)
        {
            shift.x = canvasMin.x - corners[0].x;
        }
        if (corners[2].x > canvasMax.x)
        {
            shift.x = canvasMax.x - corners[2].x;
        }

        if (corners[0].y < canvasMin.y)
        {
            shift.y = canvasMin.y - corners[0].y;
        }
        if (corners[2].y > canvasMax.y)
        {
            shift.y = canvasMax.y - corners[2].y;
        }

        if (shift != Vector3.zero)
        {
            // Moving the world position instead of anchoredPosition makes the shift independent of
            // the target's anchors.
            rectTransform.position += shift;
        }
    }

    /// <summary>
    /// Stores anchoredPosition, so a restore is only meaningful against the same anchors and
    /// parent.
    /// </summary>
    public void SavePosition()
    {
        if (string.IsNullOrEmpty(saveKey) || rectTransform == null) return;
        Vector2 pos = rectTransform.anchoredPosition;
        PlayerPrefs.SetFloat(saveKey + "_X", pos.x);
        PlayerPrefs.SetFloat(saveKey + "_Y", pos.y);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rotation is restored before position. The position is applied only when both the X and Y
    /// keys exist.
    /// </summary>
    public void LoadPosition()
    {
        if (string.IsNullOrEmpty(saveKey) || rectTransform == null) return;
        if (PlayerPrefs.HasKey(saveKey + "_Rot"))
        {
            // This goes through SetRotation so the mask settings are applied too. The saved
            // position is set afterwards and replaces the centre compensation.
            SetRotation(PlayerPrefs.GetFloat(saveKey + "_Rot"));
        }
        if (PlayerPrefs.HasKey(saveKey + "_X") && PlayerPrefs.HasKey(saveKey + "_Y"))
        {
            float x = PlayerPrefs.GetFloat(saveKey + "_X");
            float y = PlayerPrefs.GetFloat(saveKey + "_Y");
            rectTransform.anchoredPosition = new Vector2(x, y);
        }
    }

    /// <summary>
    /// Resets the UI window back to its default position and rotation and clears the saved values.
    /// </summary>
    public void ResetPosition()
    {
        // Without a target nothing happens, and the saved keys are also left in place.
        if (rectTransform != null)
        {
            // The angle goes through SetRotation so masks and the fold controller are restored;
            // the default position is set afterwards and replaces the centre compensation.
            SetRotation(0f);
            if (hasDefaultPosition)
            {
                rectTransform.anchoredPosition = defaultPosition;
            }

            if (!string.IsNullOrEmpty(saveKey))
            {
                PlayerPrefs.DeleteKey(saveKey + "_X");
                PlayerPrefs.DeleteKey(saveKey + "_Y");
                PlayerPrefs.DeleteKey(saveKey + "_Rot");
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// The type search skips inactive objects by default, so windows hidden at that moment keep
    /// their saved values.
    /// </summary>
    public static void ResetAllUIPositions()
    {
        MovableUIObject[] movables = FindObjectsByType<MovableUIObject>(FindObjectsSortMode.None);
        foreach (MovableUIObject movable in movables)
        {
            if (movable != null)
            {
                movable.ResetPosition();
            }
        }
    }
}
