/*
 * Moves a Cinemachine virtual camera to the world point under a click or drag on a minimap
 * rectangle. OnPointerClick and OnBeginDrag look up the current map's anchor in MapPositions,
 * build the world bounds from it with the side offsets, unlock the player camera controller, and
 * then place the camera. OnDrag skips the lookup and reuses the bounds stored by the last click or
 * drag start. The pointer is normalised across the rect, snapped to a 300-step grid, and lerped
 * between the bounds.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class MinimapController : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler
{
    public DatabaseController DatabaseController;
    public RectTransform canvasRect;
    public CinemachineVirtualCamera Camera;
    public CanvasController CanvasController;
    public MapPositions MapPositions;

    /// <summary>
    /// These bounds are written only by OnPointerClick and OnBeginDrag. If neither has passed its
    /// guard yet, OnDrag lerps between zeros.
    /// </summary>
    private float mapMinX, mapMaxX, mapMinY, mapMaxY;
    private Vector3 targetPosition;

    public void OnPointerClick(PointerEventData eventData)
    {
        // The method returns and changes nothing when there is no database controller, the map
        // name is empty, or the map has no entry in mapPositions.
        if (DatabaseController == null || string.IsNullOrEmpty(DatabaseController.Map) || !MapPositions.mapPositions.ContainsKey(DatabaseController.Map))
            return;
        targetPosition = MapPositions.mapPositions[DatabaseController.Map];
        mapMinX = targetPosition.x + MapPositions.Right;
        mapMaxX = targetPosition.x + MapPositions.Left;
        mapMinY = targetPosition.y + MapPositions.Top;
        mapMaxY = targetPosition.y + MapPositions.Bottom;
        // The camera is unlocked before the hit test, so it stays unlocked even when the pointer
        // point cannot be mapped.
        CanvasController.PlayerCameraControllerC._isLocked = false;
        Vector2 localPoint;
        // ScreenPointToLocalPointInRectangle returns true when the screen point reaches the rect's
        // plane, and localPoint is relative to the pivot. A point outside the rect still passes
        // here and is clamped below.
        bool ignore = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect,
                eventData.position,
                eventData.pressEventCamera,
                out localPoint);
        if (!ignore)
            return;

        // Adding half the width gives 0 at the left edge and 1 at the right edge when the pivot is
        // centred. For example, with width 200 and localPoint.x of -50: (-50 + 100) / 200 = 0.25.
        float normalizedX = Mathf.Clamp01((localPoint.x + (canvasRect.rect.width / 2f)) / canvasRect.rect.width);
        float normalizedY = Mathf.Clamp01((localPoint.y + (canvasRect.rect.height / 2f)) / canvasRect.rect.height);

        // This snaps to 301 possible steps. For example, 0.25 * 300 = 75.
        int posNumX = Mathf.RoundToInt(normalizedX * 300);
        int posNumY = Mathf.RoundToInt(normalizedY * 300);

        // For example, 75 / 300 = 0.25, so with mapMinX 0 and mapMaxX 100 the camera x becomes 25.
        float realX = Mathf.Lerp(mapMinX, mapMaxX, posNumX / 300f);
        float realY = Mathf.Lerp(mapMinY, mapMaxY, posNumY / 300f);

        // The camera's z is always set to -10, whatever it was before.
        Camera.transform.position = new Vector3(realX, realY, -10);
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (DatabaseController == null || string.IsNullOrEmpty(DatabaseController.Map) || !MapPositions.mapPositions.ContainsKey(DatabaseController.Map))
            return;
        targetPosition = MapPositions.mapPositions[DatabaseController.Map];
        mapMinX = targetPosition.x + MapPositions.Right;
        mapMaxX = targetPosition.x + MapPositions.Left;
        mapMinY = targetPosition.y + MapPositions.Top;
        mapMaxY = targetPosition.y + MapPositions.Bottom;
        CanvasController.PlayerCameraControllerC._isLocked = false;
        Vector2 localPoint;
        bool ignore = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect,
                eventData.position,
                eventData.pressEventCamera,
                out localPoint);
        if (!ignore)
            return;
        float normalizedX = Mathf.Clamp01((localPoint.x + (canvasRect.rect.width / 2f)) / canvasRect.rect.width);
        float normalizedY = Mathf.Clamp01((localPoint.y + (canvasRect.rect.height / 2f)) / canvasRect.rect.height);
        int posNumX = Mathf.RoundToInt(normalizedX * 300);
        int posNumY = Mathf.RoundToInt(normalizedY * 300);
        float realX = Mathf.Lerp(mapMinX, mapMaxX, posNumX / 300f);
        float realY = Mathf.Lerp(mapMinY, mapMaxY, posNumY / 300f);
        Camera.transform.position = new Vector3(realX, realY, -10);
    }
    public void OnDrag(PointerEventData eventData)
    {
        // Unlike the other two handlers, this one has no map guard and does not unlock the camera;
        // it relies on the bounds already stored.
        Vector2 localPoint;
        bool ignore = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect,
                eventData.position,
                eventData.pressEventCamera,
                out localPoint);
        if (!ignore)
            return;
        float normalizedX = Mathf.Clamp01((localPoint.x + (canvasRect.rect.width / 2f)) / canvasRect.rect.width);
        float normalizedY = Mathf.Clamp01((localPoint.y + (canvasRect.rect.height / 2f)) / canvasRect.rect.height);
        int posNumX = Mathf.RoundToInt(normalizedX * 300);
        int posNumY = Mathf.RoundToInt(normalizedY * 300);
        float realX = Mathf.Lerp(mapMinX, mapMaxX, posNumX / 300f);
        float realY = Mathf.Lerp(mapMinY, mapMaxY, posNumY / 300f);
        Camera.transform.position = new Vector3(realX, realY, -10);
    }
}
