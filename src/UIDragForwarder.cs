/*
 * Forwards pointer-down and drag events from a child element to a MovableUIObject, so a panel can
 * be dragged from its children. Every event first goes through ShouldIgnore. It refuses when this
 * object, its parents or the pressed object belong to an interactive control, or have a name that
 * suggests scroll parts. Buttons are exempt while the target is in config drag mode, or when the
 * object is a trade slot drop target. The target is resolved on Awake and OnEnable only when
 * unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Bu scriptter olaylar ana MovableUIObject'e iletilir, böylece aðaç hiyerarþisindeki üst paneller sürükleme kurallarýný ihlal etmeden
/// alt elementler (örneðin Icons) üzerinden sürüklemeyi desteklicektir.
/// </summary>
public class UIDragForwarder : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Tooltip("The MovableUIObject to forward events to. If null, resolves to GetComponentInParent<MovableUIObject>().")]
    public MovableUIObject targetMovable;

    void Awake()
    {
        ResolveTarget();
    }
    void OnEnable()
    {
        ResolveTarget();
    }
    /// <summary>
    /// A value set in the inspector is kept. GetComponentInParent also checks this object itself.
    /// </summary>
    void ResolveTarget()
    {
        if (targetMovable == null)
        {
            targetMovable = GetComponentInParent<MovableUIObject>();
        }
    }

    private bool ShouldIgnore(PointerEventData eventData)
    {
        // Config mode is read from the target each time this is called, so toggling it takes
        // effect on the next event.
        bool isConfigDrag = (targetMovable != null && targetMovable.IsConfigDragActive());

        // If this object or its parents are buttons, we should NOT forward the drag if we aren't in Config Mode.
        bool isTradeSlot = GetComponent<LeagueOfSea.Trade.TradeSlotDropTarget>() != null;
        
        // Outside config mode, a child of a Button is ignored so the button keeps its click. In
        // config mode the same drag moves the panel.
        if (!isConfigDrag && !isTradeSlot && (GetComponent<Button>() != null || GetComponentInParent<Button>() != null)) return true;

        // Exceptions for other core controls
        if (GetComponent<Scrollbar>() != null || GetComponentInParent<Scrollbar>() != null) return true;
        // Scrollbars, sliders, scroll views, input fields, toggles and dropdowns are always
        // ignored, whatever the mode or trade slot.
        if (GetComponent<Slider>() != null || GetComponentInParent<Slider>() != null) return true;
        if (GetComponent<ScrollRect>() != null || GetComponentInParent<ScrollRect>() != null) return true;
        if (GetComponent<TMP_InputField>() != null || GetComponentInParent<TMP_InputField>() != null) return true;
        if (GetComponent<InputField>() != null || GetComponentInParent<InputField>() != null) return true;
        if (GetComponent<Toggle>() != null || GetComponentInParent<Toggle>() != null) return true;
        if (GetComponent<Dropdown>() != null || GetComponentInParent<Dropdown>() != null) return true; 
        if (GetComponent<TMP_Dropdown>() != null || GetComponentInParent<TMP_Dropdown>() != null) return true;

        // Name checks
        string name = gameObject.name.ToLower();
        // This is a lowercase substring test, so names such as "ContentPanel" or "DragHandleIcon"
        // match too.
        if (name.Contains("handle") || name.Contains("viewport") || name.Contains("content") || name.Contains("sliding area")) 
            return true;

        if (eventData != null)
        {
            // Uses the object that received the press, and falls back to the object under the
            // pointer.
            GameObject obj = eventData.pointerPress ?? eventData.pointerCurrentRaycast.gameObject;
            if (obj != null)
            {
                bool pressIsConfigDrag = isConfigDrag;
                // Only the pressed object itself is checked for a trade slot, not its parents.
                bool pressIsTradeSlot = obj.GetComponent<LeagueOfSea.Trade.TradeSlotDropTarget>() != null;

                // If clicking a Button or scroll control directly
                if (!pressIsConfigDrag && !pressIsTradeSlot && (obj.GetComponent<Button>() != null || obj.GetComponentInParent<Button>() != null)) return true;
                if (obj.GetComponent<Scrollbar>() != null || obj.GetComponentInParent<Scrollbar>() != null) return true;
                if (obj.GetComponent<Slider>() != null || obj.GetComponentInParent<Slider>() != null) return true;
                if (obj.GetComponent<ScrollRect>() != null || obj.GetComponentInParent<ScrollRect>() != null) return true;
                if (obj.GetComponent<TMP_InputField>() != null || obj.GetComponentInParent<TMP_InputField>() != null) return true;
                if (obj.GetComponent<InputField>() != null || obj.GetComponentInParent<InputField>() != null) return true;
                if (obj.GetComponent<Toggle>() != null || obj.GetComponentInParent<Toggle>() != null) return true;
                if (obj.GetComponent<Dropdown>() != null || obj.GetComponentInParent<Dropdown>() != null) return true;
                if (obj.GetComponent<TMP_Dropdown>() != null || obj.GetComponentInParent<TMP_Dropdown>() != null) return true;

                string objName = obj.name.ToLower();
                if (objName.Contains("handle") || objName.Contains("viewport") || objName.Contains("content") || objName.Contains("sliding area"))
                    return true;
            }
        }

        return false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Forward even if unclampable/locked to prevent clicking through panels
        if (ShouldIgnore(eventData)) return;
        // With no target the event is simply dropped.
        if (targetMovable != null) targetMovable.OnPointerDown(eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (ShouldIgnore(eventData)) return;

        // Disable button click so Tooltip Info panels don't pop up accidentally when dragging children
        if (eventData != null) eventData.eligibleForClick = false;

        if (targetMovable != null) targetMovable.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The check runs again on every event, so once a drag has begun, later drag or end events
        // can be skipped if the conditions change.
        if (ShouldIgnore(eventData)) return;
        if (targetMovable != null) targetMovable.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (ShouldIgnore(eventData)) return;
        if (targetMovable != null) targetMovable.OnEndDrag(eventData);
    }
}
