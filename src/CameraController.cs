/*
 * Moves the local player's Cinemachine camera: it either eases after the player object or is
 * panned freely, and each frame it is clamped inside the bounds of the "CameraCollider" polygon.
 * Start loads the UI references, saved speed and size from PlayerPrefs, and then centers and locks
 * the camera. Update pans from the joystick or the keyboard and unlocks following. LateUpdate runs
 * after Update, so the clamp also covers that frame's panning. The CameraMove methods and
 * TeleportToTarget change the same position and lock state from outside, and TeleportToTarget also
 * takes the jump position and direction from MapController.
 */
using UnityEngine;
using Mirror;
using Cinemachine;
using UnityEngine.UI;
using TMPro;

public class CameraController : NetworkBehaviour
{
    public MapController MapController;
    private CanvasController CanvasController;
    public CinemachineVirtualCamera Camera;
    KeyCodes KeyCodes;
    private PolygonCollider2D confinerCollider;
    Camera CameraMain;
    Inputfields Inputfields;
    RectTransform topCoordinate;
    RectTransform leftCoordinate;
    /// <summary>
    /// True means LateUpdate eases the camera toward this object; any manual pan sets it false
    /// until CenterCamera runs.
    /// </summary>
    public bool _isLocked;
    float _horizontal;
    float _vertical;
    Vector3 _moveDirection;
    public Vector3 _targetPosition;
    /// <summary>
    /// Carries SmoothDamp's velocity between frames, so it must persist while following.
    /// </summary>
    public Vector3 velocity = Vector3.zero;
    [SerializeField] Pathfinding.AILerp aILerp;
    private float cameraLeftEdge;
    private float cameraRightEdge;
    private float cameraBottomEdge;
    private float cameraTopEdge;
    private float halfWidth;
    private Vector3 pos;
    /// <summary>
    /// Used as the view's half-height when clamping; the half-width is the camera aspect times this
    /// value.
    /// </summary>
    public float orthoSize;
    public float speed = 0.5f;
    private bool isMobile;
    private Slider cameraSpeedSlider;
    private TextMeshProUGUI CameraSpeedCount;
    void Start()
    {
        if (!isLocalPlayer) return;
        CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
        confinerCollider = GameObject.Find("CameraCollider").GetComponent<PolygonCollider2D>();
        Camera = CanvasController.Camera;
        CameraMain = Camera.gameObject.GetComponent<Camera>();
        topCoordinate = CanvasController.TopCoordinate;
        leftCoordinate = CanvasController.LeftCoordinate;
        KeyCodes = CanvasController.KeyCodes;
        orthoSize = 0.1f;
        Inputfields = CanvasController.Inputfields;
        // _isLocked is still false here, so CenterCamera snaps the camera onto the player before
        // locking.
        CenterCamera();
        _isLocked = true;
        cameraSpeedSlider = CanvasController.CameraSpeedSlider;
        CameraSpeedCount = CanvasController.CameraSpeedCount;
        if (Application.isMobilePlatform)
        {
            isMobile = true;
            speed = 0.25f;
        }
        // The first run stores a platform default, so the read below always finds a saved value.
        if (!PlayerPrefs.HasKey("CameraSpeed"))
        {
            if (Application.isMobilePlatform)
                PlayerPrefs.SetFloat("CameraSpeed", 0.25f);
            else
                PlayerPrefs.SetFloat("CameraSpeed", 0.5f);
        }
        speed = PlayerPrefs.GetFloat("CameraSpeed");
        cameraSpeedSlider.value = speed;
        // The slider value is shown as a whole percentage, so 0.5 displays "50".
        CameraSpeedCount.text = ((int)(speed * 100)).ToString();
        // A missing "CameraSize" key makes GetFloat return 0.
        float savedCameraSize = PlayerPrefs.GetFloat("CameraSize");
        orthoSize = savedCameraSize;

        if (CanvasController.MinimapCamera != null)
        {
            Camera[] minimapCameras = CanvasController.MinimapCamera.GetComponentsInChildren<Camera>(true);
            foreach (Camera minimapCam in minimapCameras)
            {
                // Minimap cameras whose near plane is already -10 or lower keep it; all others get
                // -15.
                if (minimapCam != null && minimapCam.nearClipPlane <= -10f)
                {
                    continue;
                }
                if (minimapCam != null)
                {
                    minimapCam.nearClipPlane = -15f;
                }
            }
        }
        
        // Enable MinimapSquareGO on main camera
        if (CameraMain != null)
        {
            Transform squareGO = CameraMain.transform.Find("MinimapSquareGO");
            if (squareGO != null)
            {
                squareGO.gameObject.SetActive(true);
                
                squareGO.gameObject.layer = 7;
                
                // Ensure it has enough sorting order to be visible
                var spriteRenderer = squareGO.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.enabled = true;
                    spriteRenderer.sortingOrder = 1005;
                }
            }
        }
        
        CanvasController.CameraSizeChanged();
    }

    void Update()
    {
        if (!isLocalPlayer) return;
        // Any focused text field stops the camera from panning, so typing doesn't move the view.
        if (Inputfields != null && Inputfields.inputFields != null)
        {
            foreach (TMP_InputField inputField in Inputfields.inputFields)
            {
                if (inputField != null && inputField.isFocused)
                {
                    return;
                }
            }
        }

        // Use joystick for mobile platforms
        if (isMobile)
        {
            _horizontal = CanvasController.AndroidControlsJoystick.Horizontal;
            _vertical = CanvasController.AndroidControlsJoystick.Vertical;
            
            if (_horizontal != 0 || _vertical != 0)
            {
                _isLocked = false;
                // Normalizing keeps diagonal speed equal to straight speed: (1,1) becomes about
                // (0.707,0.707), and with speed 0.5 at 60 fps that is about 0.0059 per axis per
                // frame.
                _moveDirection = new Vector3(_horizontal, _vertical, 0).normalized;
                Camera.transform.position += _moveDirection * speed * Time.deltaTime;
            }
        }
        else
        {
            _horizontal = Input.GetAxisRaw("Horizontal");
            _vertical = Input.GetAxisRaw("Vertical");
            if (_horizontal != 0 || _vertical != 0)
            {
                _isLocked = false;
                _moveDirection = new Vector3(_horizontal, _vertical, 0).normalized;
                Camera.transform.position += _moveDirection * speed * Time.deltaTime;
            }
            if (Input.GetKeyDown(CanvasController.KeyCenter))
            {
                CenterCamera();
            }
        }
    }

    void LateUpdate()
    {
        if (!isLocalPlayer) return;
        if (_isLocked)
        {
            // Z is fixed at -10 so the camera stays in front of the 2D scene; the 0.4 second
            // smooth time sets how quickly it catches up.
            _targetPosition = new Vector3(transform.position.x, transform.position.y, -10);
            Camera.transform.position = Vector3.SmoothDamp(Camera.transform.position, _targetPosition, ref velocity, 0.4f);
        }
        pos = Camera.transform.position;
        // Example: aspect 1.6 and orthoSize 2 give halfWidth 3.2. With bounds.min.x 0 and pos.x 1
        // the left edge is -2.2, so pos.x becomes 3.2.
        halfWidth = CameraMain.aspect * orthoSize;
        cameraLeftEdge = pos.x - halfWidth;
        cameraRightEdge = pos.x + halfWidth;
        cameraBottomEdge = pos.y - orthoSize;
        cameraTopEdge = pos.y + orthoSize;
        if (cameraLeftEdge < confinerCollider.bounds.min.x)
        {
            pos.x = confinerCollider.bounds.min.x + halfWidth;
        }
        // If the view is wider than the bounds, both x checks fire and this later one decides the
        // result; the same holds for y.
        if (cameraRightEdge > confinerCollider.bounds.max.x)
        {
            pos.x = confinerCollider.bounds.max.x - halfWidth;
        }
        if (cameraBottomEdge < confinerCollider.bounds.min.y)
        {
            pos.y = confinerCollider.bounds.min.y + orthoSize;
        }
        if (cameraTopEdge > confinerCollider.bounds.max.y)
        {
            pos.y = confinerCollider.bounds.max.y - orthoSize;
        }
        Camera.transform.position = pos;
    }

    public void CenterCamera()
    {
        // An unlocked camera jumps straight to the player, so the smooth follow doesn't crawl back
        // from a distant pan.
        if (!_isLocked)
        {
            Camera.transform.position = new Vector3(transform.position.x, transform.position.y, -10);
        }
        _isLocked = true;
        CanvasController.DistanceEffect.SetActive(false);
    }

    /// <summary>
    /// Each call moves the camera by one frame's step of 0.8 × speed × deltaTime and turns
    /// following off.
    /// </summary>
    public void CameraMoveTop()
    {
        _isLocked = false;
        _moveDirection = new Vector3(0, 0.8f, 0);
        Camera.transform.position += _moveDirection * speed * Time.deltaTime;
    }

    public void CameraMoveBottom()
    {
        _isLocked = false;
        _moveDirection = new Vector3(0, -0.8f, 0);
        Camera.transform.position += _moveDirection * speed * Time.deltaTime;
    }
    public void CameraMoveRight()
    {
        _isLocked = false;
        _moveDirection = new Vector3(0.8f, 0, 0);
        Camera.transform.position += _moveDirection * speed * Time.deltaTime;
    }
    public void CameraMoveLeft()
    {
        _isLocked = false;
        _moveDirection = new Vector3(-0.8f, 0, 0);
        Camera.transform.position += _moveDirection * speed * Time.deltaTime;
    }

    public void TeleportToTarget(Vector3 newPos)
    {
        // Clearing velocity keeps SmoothDamp from carrying old momentum past the new position.
        velocity = Vector3.zero;
        Vector3 targetpos = new Vector3(newPos.x, newPos.y, -10);

        // For "T" and "B" only x is taken from JumpCameraPosition, and for "L" and "R" only y; any
        // other value keeps newPos unchanged.
        switch (MapController.direction)
        {
            case "T":
                targetpos = new Vector3(MapController.JumpCameraPosition.x, targetpos.y, -10);
                break;
            case "B":
                targetpos = new Vector3(MapController.JumpCameraPosition.x, targetpos.y, -10);
                break;
            case "L":
                targetpos = new Vector3(targetpos.x, MapController.JumpCameraPosition.y, -10);
                break;
            case "R":
                targetpos = new Vector3(targetpos.x, MapController.JumpCameraPosition.y, -10);
                break;
        }

        Camera.transform.position = targetpos;
        _targetPosition = targetpos;
    }
}
