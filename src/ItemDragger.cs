using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drags a UI item on top of all other UI, then always returns it to its original slot.
/// </summary>
public class ItemDragger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Image image;
    private Vector3 startPosition;
    private CanvasGroup canvasGroup;
    private CanvasGroup canvasGroupChild;

    private Transform originalParent;
    private int originalSiblingIndex;

    void Awake()
    {
        // Initialize references
        image = GetComponent<Image>();
        // Unity objects should not use ??, because a destroyed component is not truly null; here
        // the lookup result is checked with Unity's == operator.
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        if (transform.childCount > 0)
        {
            // Only the first child is faded while dragging.
            canvasGroupChild = transform.GetChild(0).GetComponent<CanvasGroup>();
            if (canvasGroupChild == null)
            {
                canvasGroupChild = transform.GetChild(0).gameObject.AddComponent<CanvasGroup>();
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Record the initial position and parent-child relationship
        startPosition = transform.position;
        originalParent = transform.parent;
        originalSiblingIndex = transform.GetSiblingIndex();

        // Adjust transparency while dragging
        canvasGroup.alpha = 0.8f;
        if (canvasGroupChild != null)
        {
            canvasGroupChild.alpha = 0;
        }

        // Raycasts pass through the dragged item so drop targets underneath can receive the
        // pointer.
        canvasGroup.blocksRaycasts = false;

        // Move the object to the top-level canvas
        Canvas rootCanvas = GetComponentInParent<Canvas>();
        if (rootCanvas != null)
        {
            Canvas canvas = rootCanvas.rootCanvas;
            // Reparenting to the root canvas keeps the item drawn above siblings; true keeps its
            // world position.
            transform.SetParent(canvas.transform, true);
            transform.SetAsLastSibling();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Make the object follow the mouse.
        transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Restore the original parent and position.
        if (originalParent != null)
        {
            transform.SetParent(originalParent, true);
            // The sibling index is restored so layout groups place the item back in the same slot.
            transform.SetSiblingIndex(originalSiblingIndex);
        }

        // The position is reset after the parent is restored, so any drop leaves the item where it
        // began.
        transform.position = startPosition;


        // Restore transparency and raycast properties.
        canvasGroup.alpha = 1f;
        if (canvasGroupChild != null)
        {
            canvasGroupChild.alpha = 1;
        }
        canvasGroup.blocksRaycasts = true;
    }

    public Sprite GetMySprite()
    {
        if (image != null)
        {
            return image.sprite;
        }
        return null;
    }
}
