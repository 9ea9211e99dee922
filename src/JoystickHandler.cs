/*
 * Sets onDrag to true when a pointer presses this UI object and back to false on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class JoystickHandler : MonoBehaviour,  IPointerDownHandler, IPointerUpHandler
{
    public bool onDrag;

    public void OnPointerDown(PointerEventData eventData)
    {
        onDrag = true;        
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onDrag = false;        
    }
}
