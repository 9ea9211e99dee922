using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the on-screen joysticks. While pressed, the handle follows the pointer inside the
/// background, and Horizontal and Vertical give the handle's offset from the centre, from -1 to 1
/// on each axis.
/// </summary>
public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public float Horizontal { get { return snapX ? Snap(input.x) : input.x; } }
    public float Vertical { get { return snapY ? Snap(input.y) : input.y; } }

    /// <summary>
    /// How far the handle may travel, as a share of the background's radius.
    /// </summary>
    [SerializeField] protected float handleRange = 1;
    /// <summary>
    /// Pointer offsets up to this share of the radius count as no input.
    /// </summary>
    [SerializeField] protected float deadZone = 0;
    [SerializeField] protected AxisOptions axisOptions = AxisOptions.Both;
    /// <summary>
    /// Snapped axes report only -1, 0 or 1.
    /// </summary>
    [SerializeField] protected bool snapX = false;
    [SerializeField] protected bool snapY = false;

    [SerializeField] protected RectTransform background = null;
    [SerializeField] protected RectTransform handle = null;

    private RectTransform baseRect;
    private Camera cam;
    private Vector2 input = Vector2.zero;

    protected virtual void Start()
    {
        baseRect = GetComponent<RectTransform>();

        // An overlay canvas maps screen points without a camera.
        Canvas canvas = GetComponentInParent<Canvas>();
        cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;

        // The handle is measured from the background's centre.
        Vector2 center = new Vector2(0.5f, 0.5f);
        background.pivot = center;
        handle.anchorMin = center;
        handle.anchorMax = center;
        handle.pivot = center;
        handle.anchoredPosition = Vector2.zero;
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        Vector2 localPoint;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(background, eventData.position, cam, out localPoint))
            return;

        Vector2 radius = background.sizeDelta / 2f;
        if (radius.x <= 0f || radius.y <= 0f)
            return;

        // 1 on an axis means the pointer is on the background's edge.
        input = new Vector2(localPoint.x / radius.x, localPoint.y / radius.y);
        if (axisOptions == AxisOptions.Horizontal)
            input.y = 0f;
        else if (axisOptions == AxisOptions.Vertical)
            input.x = 0f;

        HandleInput(input.magnitude, input.normalized, radius, cam);
        handle.anchoredPosition = input * radius * handleRange;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        input = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Drops input inside the dead zone and keeps the rest within the background's edge.
    /// magnitude is the pointer's distance from the centre in radii, normalised its direction and
    /// radius the background's half size.
    /// </summary>
    protected virtual void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
    {
        if (magnitude <= deadZone)
            input = Vector2.zero;
        else if (magnitude > 1f)
            input = normalised;
    }

    /// <summary>
    /// The anchored position, within this joystick's own rect, that puts the background's centre
    /// under the given screen point.
    /// </summary>
    protected Vector2 ScreenPointToAnchoredPosition(Vector2 screenPosition)
    {
        Vector2 localPoint;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(baseRect, screenPosition, cam, out localPoint))
            return background.anchoredPosition;

        // localPoint is measured from this rect's pivot, anchoredPosition from the background's
        // anchor point.
        Vector2 anchorPoint = new Vector2((background.anchorMin.x - baseRect.pivot.x) * baseRect.rect.width,
                                          (background.anchorMin.y - baseRect.pivot.y) * baseRect.rect.height);
        return localPoint - anchorPoint;
    }

    /// <summary>
    /// An axis at least half way out reads as full, for example 0.7 gives 1 and -0.3 gives 0.
    /// </summary>
    private float Snap(float value)
    {
        if (Mathf.Abs(value) < 0.5f)
            return 0f;
        return value > 0f ? 1f : -1f;
    }
}
