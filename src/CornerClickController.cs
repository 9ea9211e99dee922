/*
 * Makes a UI corner area into a hold-to-scroll control. While the pointer is held down on it,
 * Update calls the CameraController move method matching Direction every frame, and releasing the
 * pointer stops it. The image tint becomes slightly more visible while pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CornerClickController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public CameraController CameraController;
    public Image CornerImage;
    public string Direction;

    /// <summary>
    /// Color1 shows while the pointer is held and Color2 after release; they differ only in alpha,
    /// about 0.047 against 0.027.
    /// </summary>
    private Color Color1 = new Color(0.8301887f, 0.8301887f, 0.8301887f, 0.04745098f);
    private Color Color2 = new Color(0.8301887f, 0.8301887f, 0.8301887f, 0.02745098f);

    private bool _isHolding;

    private void Update()
    {
        if (!_isHolding)
            return;
        // Direction must match one of these four strings exactly, case included; any other value
        // makes holding do nothing.
        switch (Direction)
        {
            case "Top":
                CameraController.CameraMoveTop();
                break;
            case "Bottom":
                CameraController.CameraMoveBottom();
                break;
            case "Left":
                CameraController.CameraMoveLeft();
                break;
            case "Right":
                CameraController.CameraMoveRight();
                break;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        CornerImage.color = Color1;
        _isHolding = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        CornerImage.color = Color2;
        _isHolding = false;
    }
}
