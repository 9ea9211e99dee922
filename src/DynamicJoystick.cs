/*
 * Shows the joystick background at the touch point only while a press lasts, hiding it on release,
 * and drags the background along whenever the input goes past a threshold, so the base stays
 * within reach. The threshold is kept non-negative by its property.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DynamicJoystick : Joystick
{
    [SerializeField] private float moveThreshold = 1;

    /// <summary>
    /// The setter stores the absolute value, so assigning -2 keeps 2.
    /// </summary>
    public float MoveThreshold { get { return moveThreshold; } set { moveThreshold = Mathf.Abs(value); } }

    protected override void Start()
    {
        // Reassigns the serialized value through the property so a negative value set in the
        // Inspector is made positive before any input is handled.
        MoveThreshold = moveThreshold;
        base.Start();
        background.gameObject.SetActive(false);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        background.anchoredPosition = ScreenPointToAnchoredPosition(eventData.position);
        background.gameObject.SetActive(true);
        base.OnPointerDown(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        background.gameObject.SetActive(false);
        base.OnPointerUp(eventData);
    }

    /// <summary>
    /// Past the threshold, the background moves by the overshoot along the input direction;
    /// magnitude 1.5, threshold 1, radius (100,100) and direction (1,0) give a shift of (50,0).
    /// </summary>
    protected override void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
    {
        if (magnitude > moveThreshold)
        {
            Vector2 difference = normalised * (magnitude - moveThreshold) * radius;
            background.anchoredPosition += difference;
        }
        base.HandleInput(magnitude, normalised, radius, cam);
    }
}
