/*
 * Moves a networked player ship on a pathfinding grid from taps and mouse clicks, and picks its
 * directional sprite. On the owning client, Update turns a press into a world point and raycasts
 * what lies under it. It then chooses a destination (pirate-map bounds, nearest walkable node, a
 * pearl or open water) and writes it to the local AILerp, to the Destination SyncVar and to the
 * server through CmdSetDestination; other clients repath from DestinationHook. Every instance
 * derives its AILerp speed from the synced FullSpeed, HP and boost flag, and hosts and clients
 * step the path by hand into the transform. SpeedUp spends a stone and starts timers that
 * LateUpdate and Update count down and sync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Pathfinding;

public class PlayerMovementController : NetworkBehaviour
{   
    /// <summary>
    /// Filled in by Awake when left unassigned. Its Map, Hp, FullHp and Vip drive the pirate-map
    /// branches, the low-HP speed and sprites, and the repair rule. The null checks below treat a
    /// missing Player as not on the pirate map and not VIP.
    /// </summary>
    [SerializeField] private Player Player;
    /// <summary>
    /// Only its _isRepairing flag is touched here. Most manual moves clear it unless the player is
    /// VIP.
    /// </summary>
    [SerializeField] private AttackSystem AttackSystem;
    [SerializeField] public SpriteRenderer ShipSprite;
    /// <summary>
    /// Update steps this agent itself with MovementUpdate and copies the result into the transform.
    /// Every move writes its destination and then calls SearchPath so a new path is computed toward
    /// it.
    /// </summary>
    [SerializeField] public AILerp AILerp; 
    [SerializeField] private GameObject clickAnimationPrefab;
    [SerializeField] private GameObject clickAnimationFaillPrefab;
    /// <summary>
    /// Target point held by the server. When the server changes it, other clients run
    /// DestinationHook to repath their copy. The owning client also writes it directly and then
    /// sends CmdSetDestination, because in Mirror a SyncVar written on a client is not sent to the
    /// server.
    /// </summary>
    [SyncVar(hook = nameof(DestinationHook))]
    public Vector2 Destination;
    /// <summary>
    /// Base AILerp speed. A value at or below zero falls back to 0.03, both in OnStartServer and in
    /// Update. The server clamps client submissions to the range 0.02 to 0.25.
    /// </summary>
    [SyncVar] public float FullSpeed;
    /// <summary>
    /// Set by the owning client in LateUpdate and mirrored to the server by CmdSetSpeedUp. While it
    /// is true, every instance adds half the base speed.
    /// </summary>
    [SyncVar] public bool OnSpeedUp;
    /// <summary>
    /// Seconds of boost left. SpeedUp sets it to 5 and LateUpdate counts it down only while it is
    /// positive.
    /// </summary>
    public float speedUpTimer;
    /// <summary>
    /// Holds eight directional sprites when complete. Indices 0 to 3 are the healthy facings and 4
    /// to 7 the same facings at low HP, so adding or subtracting 4 swaps the damage state of the
    /// current facing. Heading-based sprite choice runs only when the list has exactly eight
    /// entries.
    /// </summary>
    public List<Sprite> DesignSprites = new List<Sprite>();
    private CanvasController CanvasController;
    private DesignController DesignController;
    private Camera Camera;
    private Vector3 _nextPosition;
    private Quaternion _nextRotation;
    private Vector3 _screenPoint;
    private Int3 _nearestNode;
    /// <summary>
    /// Last snapped heading. When the new heading equals it, the sprite is re-picked only on an HP
    /// change, and the heading-change code is skipped.
    /// </summary>
    private float _last_degree;
    /// <summary>
    /// The four diagonals that the path rotation is snapped to before a sprite is chosen.
    /// </summary>
    private float[] targetAngles = new float[] { 45f, 135f, 225f, 315f };
    /// <summary>
    /// Tags of combat targets. In the tag-driven move branch a hit with one of these tags never
    /// starts a move. On the pirate map, with the left mouse button, any such collider under the
    /// cursor cancels the move.
    /// </summary>
    private string[] ShootableTargets = { "Enemy", "Npc", "Monster", "Admiral", "Tower" };
    private float _rotation_z;
    /// <summary>
    /// Index into DesignSprites of the sprite on screen. It stays within 0 to 7 as written here,
    /// and 4 and above means the low-HP set.
    /// </summary>
    public int _lastIndex;
    private float _prevHp;
    private float _hp;
    private float _fullHp;
    private Sprite _sprite1;
    private Sprite _sprite2;
    private List<DesignFeatures> DesignFeaturesList = new List<DesignFeatures>();
    private RaycastHit2D _hit;
    public ParticleSystem SpeedUpParticleSystem;
    private GameObject CameraCollider;
    /// <summary>
    /// Input debounce. Each accepted tap or left click sets it to 0.15 s and Update counts it down,
    /// so further presses inside that window are dropped. Right clicks do not read or set it.
    /// </summary>
    private float lastClickTime;

    private JoystickHandler joystickHandler;

    /// <summary>
    /// Pearl the ship is sailing toward. Update collects it on arrival and drops it when it is
    /// already collected. Most other moves clear it.
    /// </summary>
    private PearlController _targetPearl;
    public GameObject BLLowHPPrefab;
    /// <summary>
    /// Seconds until SpeedUp may fire again. It is counted down on every local frame and drives the
    /// cooldown labels. Every check compares it with zero, so any value at or below zero means
    /// ready.
    /// </summary>
    public SecureFloat speedUpCooldownTimer;
    /// <summary>
    /// When set, the next accepted tap moves straight to the snapped node whatever the raycast hit,
    /// and the flag then clears.
    /// </summary>
    public bool AndroidStack;
    /// <summary>
    /// Last speed sent by CmdSetFullSpeed. The initial -1 differs from any real speed, so the first
    /// computed speed is always sent.
    /// </summary>
    private float _lastSentFullSpeed = -1f;
    /// <summary>
    /// Last boost state sent by CmdSetSpeedUp, so the command goes out only when the state flips.
    /// </summary>
    private bool _lastSentSpeedUp;

    /// <summary>
    /// Resolves references not wired in the inspector before Start and OnStartServer use them.
    /// GetComponentInChildren also searches this object first, so ShipSprite may end up being a
    /// renderer on the root.
    /// </summary>
    private void Awake()
    {
        if (Player == null)
        {
            Player = GetComponent<Player>();
        }
        if (AttackSystem == null)
        {
            AttackSystem = GetComponent<AttackSystem>();
        }
        if (AILerp == null)
        {
            AILerp = GetComponent<AILerp>();
        }
        if (ShipSprite == null)
        {
            ShipSprite = GetComponentInChildren<SpriteRenderer>();
        }
    }
    /// <summary>
    /// Gives a new server-side object a usable speed and a destination equal to its own spot, so
    /// the equality check in Update treats it as arrived rather than heading for (0,0).
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        if (FullSpeed <= 0f)
        {
            FullSpeed = 0.03f;
        }

        Vector3 snappedPosition = transform.position;
        if (AstarPath.active != null)
        {
            // Snaps only to a walkable node within 0.15 units. A spawn at (1.1, 2.0) with a node
            // at (1.0, 2.0) moves 0.1 and snaps; one with its nearest node 0.3 away keeps its
            // spawn position.
            NNInfo nn = AstarPath.active.GetNearest(transform.position, NNConstraint.Default);
            if (nn.node != null && nn.node.Walkable &&
                Vector3.Distance((Vector3)nn.node.position, transform.position) < 0.15f)
            {
                snappedPosition = (Vector3)nn.node.position;
                // Keeps the object on the z = 0 plane, which is where every click point is
                // projected.
                snappedPosition.z = 0f;
                transform.position = snappedPosition;
            }
        }

        Vector2 initialDestination = new Vector2(snappedPosition.x, snappedPosition.y);
        Destination = initialDestination;

        if (AILerp != null)
        {
            // Teleport with clearPath set drops any path from before the snap, so the agent starts
            // at rest on the snapped point.
            AILerp.Teleport(snappedPosition, true);
            AILerp.destination = snappedPosition;
        }
    }

    /// <summary>
    /// Fails when there is no active graph, no nearest node, or a nearest node that is not
    /// walkable. In the last case nodePosition already holds that node; in the first two it keeps
    /// the input point. Callers place the failure marker at this out value, so the marker appears
    /// on the blocked node or on the raw tap.
    /// </summary>
    private bool TryGetNearestWalkableNode(Vector3 point, out Vector3 nodePosition)
    {
        nodePosition = point;
        if (AstarPath.active == null)
        {
            return false;
        }

        NNInfo nearest = AstarPath.active.GetNearest(point, NNConstraint.Default);
        if (nearest.node == null)
        {
            return false;
        }

        nodePosition = (Vector3)nearest.node.position;
        return nearest.node.Walkable;
    }

    /// <summary>
    /// Snaps a target point to the nearest graph node so the player
    /// never ends up off the grid.
    /// Falls back to the original point when the graph isn't ready yet.
    /// </summary>
    private Vector3 GetSafeNodePosition(Vector3 point)
    {
        // Unlike TryGetNearestWalkableNode, this check ignores walkability and distance, so a
        // distant or blocked node is returned as is.
        if (AstarPath.active != null)
        {
            NNInfo nearest = AstarPath.active.GetNearest(point, NNConstraint.Default);
            if (nearest.node != null)
            {
                return (Vector3)nearest.node.position;
            }
        }
        return point;
    }

    /// <summary>
    /// Requires a scene object named CanvasController with that component, since the lookup result
    /// is used without a null check. Every instance caches the design features; only the local
    /// player goes on to take input and camera references.
    /// </summary>
    private void Start()
    {
        CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
        DesignController = CanvasController.DesignController; 
        DesignFeaturesList = CanvasController.DesignController.DesignFeaturesDict.Values.ToList();

        if (!isLocalPlayer) return;


        Input.multiTouchEnabled = true;
        // Registers this controller with the canvas as the player's own movement controller.
        CanvasController.PPlayerMovementControllerC = this;
        joystickHandler = CanvasController.JoystickHandler;
        
        // Must run after CanvasController and DesignFeaturesList are set above, because
        // SpeedController reads both to choose FullSpeed.
        SpeedController();
        Camera = CanvasController.Camera.gameObject.GetComponent<Camera>();
        CameraCollider = CanvasController.CameraCollider.gameObject;
        
        if (ShipSprite != null)
        {
            // Raises the local ship's sorting order to 99, above sprites with a lower order.
            ShipSprite.sortingOrder = 99;
        }
    }
    
    private void Update()
    {
        // Input, debounce, pearl pickup and cooldown UI run only for the owning client. The speed,
        // sprite and movement code further down runs on every instance.
        if (isLocalPlayer)
        {
            if (lastClickTime > 0) lastClickTime -= Time.deltaTime;
            // Touch input on mobile. Desktop uses the left and right mouse buttons in the else
            // branches, and only one of these paths runs per frame.
            if (Application.isMobilePlatform)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    // Only touches that begin this frame count. Each must also pass the UI check
                    // and the debounce before anything happens.
                    if (touch.phase == TouchPhase.Began)
                    {
                        if (IsPointerOverUIObjectAndroid()) { continue; }
                        if (lastClickTime > 0) continue;
                        lastClickTime = 0.15f;
                        // Every accepted press resets the canvas's pending quit, raid and
                        // pirate-map transition flags.
                        CanvasController.isQuitting = false;
                        CanvasController.isEnteringRaid = false;
                        CanvasController.isExittingRaid = false;
                        CanvasController.isEnteringPirateMap = false;
                        CanvasController.isExittingPirateMap = false;

                        // Adjust how you get the touch position based on your specific needs
                        touch = Input.GetTouch(0);
                        Vector2 touchPosition = touch.position;

                        // Assuming touch[0] is the joystick touch
                        if (Input.touchCount > 1 && joystickHandler.onDrag)
                        {
                            touch = Input.GetTouch(1);
                            touchPosition = touch.position;
                        }
                        // Converts the screen position to a world point. z is forced to 0 so that
                        // distances and bounds checks work in the 2D plane.
                        _screenPoint = Camera.ScreenToWorldPoint(touchPosition);
                        _screenPoint.z = 0f;
                        // Turns off the camera's own collider around the raycast so that it cannot
                        // be the collider reported under the point, then turns it back on.
                        CameraCollider.gameObject.SetActive(false);
                        // Vector3.forward becomes the 2D direction (0,0), so this behaves as a
                        // point query and returns a collider overlapping the tapped point, if
                        // there is one.
                        _hit = Physics2D.Raycast(_screenPoint, Vector3.forward);
                        CameraCollider.gameObject.SetActive(true);

                        // Pirate map — click-to-move constrained to the tent's
                        // safe zone so players can't wander back into the open
                        // world through the side gates. Bypasses every other
                        // branch (admiral HP, raycasted island, etc).
                        if (Player != null &&
                            Player.Map == (PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap"))
                        {
                            // The fallback bounds span 1.16 by 0.96 units. A tap at (-12.0, 12.0)
                            // is inside; one at x = -11.3 is outside and only shows the failure
                            // marker.
                            Vector2 minB = PirateModeConfig.Instance != null
                                ? PirateModeConfig.Instance.MapBoundsMin
                                : new Vector2(-12.58f, 11.52f);
                            Vector2 maxB = PirateModeConfig.Instance != null
                                ? PirateModeConfig.Instance.MapBoundsMax
                                : new Vector2(-11.42f, 12.48f);
                            if (_screenPoint.x < minB.x || _screenPoint.x > maxB.x
                                || _screenPoint.y < minB.y || _screenPoint.y > maxB.y)
                            {
                                SpawnClickAnimationFaill(_screenPoint);
                                return;
                            }
                            var pc = GetComponent<PirateCombatController>();
                            if (pc != null)
                            {
                                pc.CancelAutoApproach();   // manual input always overrides auto-approach
                            }
                            Vector3 target = _screenPoint;
                            NNInfo nn = AstarPath.active != null
                                ? AstarPath.active.GetNearest(_screenPoint, NNConstraint.Default)
                                : default;
                            // Snaps only to a walkable node within 0.25 units; otherwise the raw
                            // point is used, so pirate-map moves can end off a node. A node 0.1
                            // away is taken, one 0.3 away is ignored.
                            if (nn.node != null && Vector3.Distance((Vector3)nn.node.position, _screenPoint) < 0.25f && nn.node.Walkable)
                            {
                                target = (Vector3)nn.node.position;
                            }
                            // All three copies are updated together. The local agent starts moving
                            // at once, the SyncVar matches, and the command makes the server store
                            // the point so other clients follow through the hook.
                            AILerp.destination = target;
                            Destination = target; // base sync
                            if (isClient) CmdSetDestination(target); // pirate map sync (band/defender)
                            AILerp.SearchPath();

                            SpawnClickAnimation(target);
                            return;
                        }

                        // Outside the pirate map, a tap must resolve to a walkable node. Otherwise
                        // nothing moves and the failure marker shows at the out value. A Tower
                        // under the tap suppresses even the marker.
                        if (!TryGetNearestWalkableNode(_screenPoint, out Vector3 safeTarget))
                        {
                            if (_hit.collider != null && _hit.collider.gameObject.CompareTag("Tower"))
                            {
                                // Tower clicks are ignored here.
                                return;
                            }
                            SpawnClickAnimationFaill(safeTarget);
                            return;
                        }

                        if (AndroidStack)
                        {
                            // A manual move ends repairing unless the player is VIP; a missing
                            // Player counts as not VIP. The same rule is repeated in every branch
                            // below that moves.
                            if(this.AttackSystem != null && this.AttackSystem._isRepairing)
                            {
                                if (Player == null || !Player.Vip)
                                {
                                    this.AttackSystem._isRepairing = false;
                                }                                
                            }
                            Vector3 targetPosition = safeTarget;
                            _nearestNode = (Int3)targetPosition;
                            if (AILerp != null)
                            {
                                AILerp.destination = targetPosition;
                                Destination = targetPosition;
                                if (isClient) CmdSetDestination(targetPosition);
                                AILerp.SearchPath();
                            }
                            SpawnClickAnimation(targetPosition);
                            AndroidStack = false;
                        }
                        else if (_hit.collider != null)
                        {
                            // Move only when a non-combat target was tapped
                            if (!ShootableTargets.Contains(_hit.collider.gameObject.tag)
                                && (_hit.collider.gameObject.CompareTag("Corner")
                                    || _hit.collider.gameObject.CompareTag("Player")
                                    || _hit.collider.gameObject.CompareTag("Island")
                                    || _hit.collider.gameObject.CompareTag("Pearl")))
                            {
                                if(this.AttackSystem != null && this.AttackSystem._isRepairing)
                                {
                                    if (Player == null || !Player.Vip)
                                    {
                                        this.AttackSystem._isRepairing = false;
                                    }                                    
                                }
                                Vector3 targetPosition;
                                // An uncollected pearl sends the ship to the node nearest the
                                // pearl itself, not to the tap, and remembers the pearl for
                                // pickup. A collected or componentless pearl is handled like open
                                // water.
                                if (_hit.collider.gameObject.CompareTag("Pearl"))
                                {
                                    PearlController pearl = _hit.collider.gameObject.GetComponentInParent<PearlController>();
                                    if (pearl != null && !pearl.collected)
                                    {
                                        _targetPearl = pearl;
                                        targetPosition = GetSafeNodePosition(_hit.collider.transform.position);
                                    }
                                    else
                                    {
                                        _targetPearl = null;
                                        targetPosition = safeTarget;
                                    }
                                }
                                else
                                {
                                    _targetPearl = null;
                                    targetPosition = safeTarget;
                                }
                                _nearestNode = (Int3)targetPosition;
                                if (AILerp != null)
                                {
                                    AILerp.destination = targetPosition;
                                    Destination = targetPosition;
                                    if (isClient) CmdSetDestination(targetPosition);
                                    AILerp.SearchPath();
                                }
                                SpawnClickAnimation(targetPosition);
                            }
                        }
                        else
                        {
                            _targetPearl = null;
                            if(this.AttackSystem != null && this.AttackSystem._isRepairing)
                            {
                                if (Player == null || !Player.Vip)
                                {
                                    this.AttackSystem._isRepairing = false;
                                }
                            }
                            Vector3 targetPosition = safeTarget;
                            _nearestNode = (Int3)targetPosition;
                            if (AILerp != null)
                            {
                                AILerp.destination = targetPosition;
                                Destination = targetPosition;
                                if (isClient) CmdSetDestination(targetPosition);
                                AILerp.SearchPath();
                            }
                            SpawnClickAnimation(targetPosition);
                        }
                    }
                }
            }
            else if (Input.GetMouseButtonDown(0))
            {
                if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    if (lastClickTime > 0) return;
                    lastClickTime = 0.15f;
                    CanvasController.isQuitting = false;
                    CanvasController.isEnteringRaid = false;
                    CanvasController.isExittingRaid = false;
                    CanvasController.isEnteringPirateMap = false;
                    CanvasController.isExittingPirateMap = false;
                    _screenPoint = Camera.ScreenToWorldPoint(Input.mousePosition);
                    _screenPoint.z = 0f;
                    CameraCollider.gameObject.SetActive(false);
                    _hit = Physics2D.Raycast(_screenPoint, Vector3.forward);
                    CameraCollider.gameObject.SetActive(true);

                    // Pirate map — click-to-move constrained to the tent's
                    // safe zone so players can't wander back into the open
                    // world through the side gates. Bypasses every other
                    // branch (admiral HP, raycasted island, etc).
                    if (Player != null &&
                        Player.Map == (PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap"))
                    {
                        // RaycastAll with a zero direction lists every collider at the point. A
                        // shootable one anywhere in that stack blocks the move, even if another
                        // collider lies on top of it.
                        RaycastHit2D[] pirateAllHits = Physics2D.RaycastAll(_screenPoint, Vector2.zero);
                        foreach (var h in pirateAllHits)
                        {
                            if (h.collider != null && ShootableTargets.Contains(h.collider.gameObject.tag))
                            {
                                // A shootable target was clicked; don't move.
                                return;
                            }
                        }

                        Vector2 minB = PirateModeConfig.Instance != null
                            ? PirateModeConfig.Instance.MapBoundsMin
                            : new Vector2(-12.58f, 11.52f);
                        Vector2 maxB = PirateModeConfig.Instance != null
                            ? PirateModeConfig.Instance.MapBoundsMax
                            : new Vector2(-11.42f, 12.48f);
                        if (_screenPoint.x < minB.x || _screenPoint.x > maxB.x
                            || _screenPoint.y < minB.y || _screenPoint.y > maxB.y)
                        {
                            SpawnClickAnimationFaill(_screenPoint);
                            return;
                        }
                        var pc = GetComponent<PirateCombatController>();
                        if (pc != null)
                        {
                            pc.CancelAutoApproach();   // manual input always overrides auto-approach
                        }
                        Vector3 target = _screenPoint;
                        NNInfo nn = AstarPath.active != null
                            ? AstarPath.active.GetNearest(_screenPoint, NNConstraint.Default)
                            : default;
                        if (nn.node != null && Vector3.Distance((Vector3)nn.node.position, _screenPoint) < 0.25f && nn.node.Walkable)
                        {
                            target = (Vector3)nn.node.position;
                        }
                        AILerp.destination = target;
                        Destination = target; // base sync
                        if (isClient) CmdSetDestination(target); // pirate map sync (band/defender)
                        AILerp.SearchPath();

                        SpawnClickAnimation(target);
                        return;
                    }

                    Vector3 desktopTarget;
                    if (!TryGetNearestWalkableNode(_screenPoint, out desktopTarget))
                    {
                        if (_hit.collider != null && _hit.collider.gameObject.CompareTag("Tower"))
                        {
                            // Tower clicks are ignored here.
                            return;
                        }
                        SpawnClickAnimationFaill(desktopTarget);
                        return;
                    }

                    // With Left Control held, the ship goes to the snapped node whatever was
                    // clicked, including shootable targets.
                    if (Input.GetKey(KeyCode.LeftControl))
                    {
                        if(this.AttackSystem != null && this.AttackSystem._isRepairing)
                        {
                            if (Player == null || !Player.Vip)
                            {
                                this.AttackSystem._isRepairing = false;
                            }
                        }
                        Vector3 targetPosition = desktopTarget;
                        _nearestNode = (Int3)targetPosition;

                        if (AILerp != null)
                        {
                            AILerp.destination = targetPosition;
                            Destination = targetPosition;
                            if (isClient) CmdSetDestination(targetPosition);
                            AILerp.SearchPath();
                        }
                        SpawnClickAnimation(targetPosition);
                    }
                    else if (_hit.collider != null)
                    {
                        if (!ShootableTargets.Contains(_hit.collider.gameObject.tag)
                            && (_hit.collider.gameObject.CompareTag("Corner")
                                || _hit.collider.gameObject.CompareTag("Player")
                                || _hit.collider.gameObject.CompareTag("Island")
                                || _hit.collider.gameObject.CompareTag("Pearl")))
                        {
                            if(this.AttackSystem != null && this.AttackSystem._isRepairing)
                            {
                                if (Player == null || !Player.Vip)
                                {
                                    this.AttackSystem._isRepairing = false;
                                }
                            }
                            Vector3 targetPosition;
                            if (_hit.collider.gameObject.CompareTag("Pearl"))
                            {
                                PearlController pearl = _hit.collider.gameObject.GetComponentInParent<PearlController>();
                                if (pearl != null && !pearl.collected)
                                {
                                    _targetPearl = pearl;
                                    targetPosition = GetSafeNodePosition(_hit.collider.transform.position);
                                }
                                else
                                {
                                    _targetPearl = null;
                                    targetPosition = desktopTarget;
                                }
                            }
                            else
                            {
                                _targetPearl = null;
                                targetPosition = desktopTarget;
                            }
                            _nearestNode = (Int3)targetPosition;

                            if (AILerp != null)
                            {
                                AILerp.destination = targetPosition;
                                Destination = targetPosition;
                                if (isClient) CmdSetDestination(targetPosition);
                                AILerp.SearchPath();
                            }

                            SpawnClickAnimation(targetPosition);
                        }
                    }
                    else
                    {
                        _targetPearl = null;
                        if(this.AttackSystem != null && this.AttackSystem._isRepairing)
                        {
                            if (Player == null || !Player.Vip)
                            {
                                this.AttackSystem._isRepairing = false;
                            }
                        }
                        Vector3 targetPosition = desktopTarget;
                        _nearestNode = (Int3)targetPosition;

                        if (AILerp != null)
                        {
                            AILerp.destination = targetPosition;
                            Destination = targetPosition;
                            if (isClient) CmdSetDestination(targetPosition);
                            AILerp.SearchPath();
                        }

                        SpawnClickAnimation(targetPosition);
                    }
                }
            }
            else if (Input.GetMouseButtonDown(1))
            {
                if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    return;
                }
                _screenPoint = Camera.ScreenToWorldPoint(Input.mousePosition);
                _screenPoint.z = 0f;
                CameraCollider.gameObject.SetActive(false);
                _hit = Physics2D.Raycast(_screenPoint, Vector3.forward);
                CameraCollider.gameObject.SetActive(true);

                // Pirate map — constrain right-click movement to the safe zone.
                if (Player != null &&
                    Player.Map == (PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap"))
                {
                    Vector2 minB = PirateModeConfig.Instance != null
                        ? PirateModeConfig.Instance.MapBoundsMin
                        : new Vector2(-12.58f, 11.52f);
                    Vector2 maxB = PirateModeConfig.Instance != null
                        ? PirateModeConfig.Instance.MapBoundsMax
                        : new Vector2(-11.42f, 12.48f);
                    if (_screenPoint.x < minB.x || _screenPoint.x > maxB.x
                        || _screenPoint.y < minB.y || _screenPoint.y > maxB.y)
                    {
                        SpawnClickAnimationFaill(_screenPoint);
                        return;
                    }
                    var pc = GetComponent<PirateCombatController>();
                    if (pc != null)
                    {
                        pc.CancelAutoApproach();
                    }
                    Vector3 target = _screenPoint;
                    NNInfo nn = AstarPath.active != null
                        ? AstarPath.active.GetNearest(_screenPoint, NNConstraint.Default)
                        : default;
                    if (nn.node != null && Vector3.Distance((Vector3)nn.node.position, _screenPoint) < 0.25f && nn.node.Walkable)
                    {
                        target = (Vector3)nn.node.position;
                    }
                    AILerp.destination = target;
                    Destination = target; // base sync
                    if (isClient) CmdSetDestination(target); // pirate map sync (band/defender)
                    AILerp.SearchPath();
                    SpawnClickAnimation(target);
                    return;
                }

                Vector3 rightClickTarget;
                if (!TryGetNearestWalkableNode(_screenPoint, out rightClickTarget))
                {
                    if (_hit.collider != null && _hit.collider.gameObject.CompareTag("Tower"))
                    {
                        // Tower clicks are ignored here.
                        return;
                    }
                    SpawnClickAnimationFaill(rightClickTarget);
                    return;
                }

                // A right click drops any pearl target before moving.
                _targetPearl = null;

                if(this.AttackSystem != null && this.AttackSystem._isRepairing)
                {
                    if (Player == null || !Player.Vip)
                    {
                        this.AttackSystem._isRepairing = false;
                    }
                }
                Vector3 rightClickDestination = rightClickTarget;
                _nearestNode = (Int3)rightClickDestination;

                if (AILerp != null)
                {
                    AILerp.destination = rightClickDestination;
                    Destination = rightClickDestination;
                    if (isClient) CmdSetDestination(rightClickDestination);
                    AILerp.SearchPath();
                }

                SpawnClickAnimation(rightClickDestination);
            }
       
            // Pickup fires once the ship's position is within 0.01 units of the pearl. The target
            // is cleared right after sending, so CmdCollect goes out once per approach.
            if (_targetPearl != null)
            {
                if (_targetPearl.collected)
                {
                    _targetPearl = null;
                }
                else if (Vector2.Distance(transform.position, _targetPearl.transform.position) <= 0.01f)
                {
                    _targetPearl.CmdCollect(gameObject);
                    _targetPearl = null;
                }
            }

            // SpeedStone cooldown UI.
            speedUpCooldownTimer = (SecureFloat)((float)speedUpCooldownTimer - Time.deltaTime);
            if ((float)speedUpCooldownTimer > 0f)
            {
                CanvasController.SpeedStoneCooldownImageGO.SetActive(true);
                CanvasController.SpeedStoneCooldownImageAndroidGO.SetActive(true);
                CanvasController.SpeedStoneCooldownTMP.enabled = true;
                CanvasController.SpeedStoneCooldownAndroidTMP.enabled = true;
                CanvasController.SpeedStoneCooldownTMP.text =
                    ((int)((float)speedUpCooldownTimer + 1f)).ToString();
                CanvasController.SpeedStoneCooldownAndroidTMP.text =
                    ((int)((float)speedUpCooldownTimer + 1f)).ToString();
            }
            else
            {
                CanvasController.SpeedStoneCooldownImageGO.SetActive(false);
                CanvasController.SpeedStoneCooldownImageAndroidGO.SetActive(false);
                CanvasController.SpeedStoneCooldownTMP.enabled = false;
                CanvasController.SpeedStoneCooldownAndroidTMP.enabled = false;
                CanvasController.SpeedStoneCooldownTMP.text = "";
                CanvasController.SpeedStoneCooldownAndroidTMP.text = "";
            }
        }

        // Apply the synced FullSpeed on every instance
        if (AILerp != null)
        {
            float baseSpeed = FullSpeed > 0f ? FullSpeed : 0.03f;
            // The FullHp > 0 guard keeps a player whose full HP is not yet set from being slowed
            // as low HP.
            if (Player != null && Player.FullHp > 0 && Player.Hp < Player.FullHp / 3)
            {
                AILerp.speed = baseSpeed / 2f;
            }
            else
            {
                AILerp.speed = baseSpeed;
            }

            if (OnSpeedUp)
            {
                AILerp.speed += baseSpeed / 2f; 
                // Particles play only on clients, and Play is called only when they are not
                // already playing, so the effect is not restarted every frame.
                if (isClient && SpeedUpParticleSystem != null && !SpeedUpParticleSystem.isPlaying)
                { 
                    SpeedUpParticleSystem.Play(); 
                }
            }
            else
            {
                if (isClient && SpeedUpParticleSystem != null)
                {
                    SpeedUpParticleSystem.Stop();
                }
            }
        }
       
        // On the pirate map the ship sprite and the low-HP effect are hidden. Elsewhere the sprite
        // is shown, and _lastIndex moves between the healthy and low-HP sets by 4 as HP crosses a
        // third: facing index 2 becomes 6, and 6 returns to 2 after healing.
        if (isClient)
        {
            bool inPirate = Player != null &&
                Player.Map == (PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap");

            if (inPirate)
            {
                if (BLLowHPPrefab != null && BLLowHPPrefab.activeSelf) BLLowHPPrefab.SetActive(false);
                if (ShipSprite != null && ShipSprite.enabled) ShipSprite.enabled = false;
            }
            else
            {
                if (ShipSprite != null && !ShipSprite.enabled) ShipSprite.enabled = true;

                if (Player != null && Player.Hp < Player.FullHp / 3)
                {
                    if (_lastIndex < 4)
                    {
                        _lastIndex = _lastIndex + 4;
                    }
                    if (BLLowHPPrefab != null) BLLowHPPrefab.SetActive(true);

                }
                else
                {
                    if (_lastIndex >= 4)
                    {
                        _lastIndex = _lastIndex - 4;
                    }
                    if (BLLowHPPrefab != null) BLLowHPPrefab.SetActive(false);
                }
            }
        }

        // Applies _lastIndex on every client frame, within the list's bounds, so the HP swap above
        // shows even while the ship is standing still.
        if (isClient && DesignSprites != null && DesignSprites.Count > 0 &&
            ShipSprite != null && _lastIndex >= 0 && _lastIndex < DesignSprites.Count)
        {
            ShipSprite.sprite = DesignSprites[_lastIndex];
        }

        // A dedicated server stops here and never steps movement. Hosts and clients move every
        // instance locally from its AILerp.
        if (isServerOnly) return;
        if (AILerp == null) return;

        // An exact match between position and Destination means arrived, so the path is not
        // stepped.
        if (Destination == new Vector2(transform.position.x, transform.position.y)) return;

        // MovementUpdate returns the next position and rotation for this frame's time. They are
        // fed back into the agent's previousPosition1 and simulatedRotation and then written to
        // the transform with z forced to 0.
        AILerp.MovementUpdate(Time.deltaTime, out _nextPosition, out _nextRotation);
        AILerp.previousPosition1 = _nextPosition;
        AILerp.simulatedRotation = _nextRotation;
        _nextPosition.z = 0f;
        transform.position = _nextPosition;
        if (!isClient) return;
        // The path rotation's z angle is rounded and snapped to the nearest diagonal. At 100° the
        // gap is 55 to 45 and 35 to 135, so 135 wins. At 180° there is a tie between 135 and 225,
        // and OrderBy is stable, so the earlier entry, 135, is kept.
        _rotation_z = (Mathf.Round(_nextRotation.eulerAngles.z)); 

        _rotation_z = targetAngles.OrderBy(angle => Mathf.Abs(angle - _rotation_z)).First();

        if (Player != null)
        {
            _hp = Player.Hp;
            _fullHp = Player.FullHp;
        }

        // Heading-based sprites need all eight entries. With any other count, only the per-frame
        // _lastIndex assignment above sets the sprite.
        if (DesignSprites.Count != 8)
        {
            return;
        }

        // Same heading as the last choice while _prevHp differs from the current HP: re-pick the
        // healthy or low-HP sprite for that diagonal and position the low-HP effect. The mapping
        // is 45 to 2 or 6, 315 to 3 or 7, 135 to 1 or 5, and 225 to 0 or 4.
        if (_last_degree == _rotation_z && _prevHp != _hp)
        {
            switch (_last_degree)
            {
                case 45f: 
                    // Healthy means HP at least a third of full. With 300 full HP, 100 HP keeps
                    // the healthy sprite and 99 switches to the low-HP one.
                    if (_hp >= _fullHp / 3)
                    {
                        ShipSprite.sprite = DesignSprites[2];
                        _lastIndex = 2;
                    }
                    else
                    {
                        if (ShipSprite != null) ShipSprite.sprite = DesignSprites[6]; 
                        _lastIndex = 6; 
                        // For the 45° and 225° low-HP sprites the effect is offset slightly and
                        // turned 110°; the other two diagonals reset it to the origin with no
                        // rotation.
                        if (BLLowHPPrefab != null)
                        {
                            BLLowHPPrefab.transform.localPosition = new Vector3(0.00124f, 0.00305f, 0);
                            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0, 0, 110);
                        }
                    }
                    break;
                case 315f: 
                    if (_hp >= _fullHp / 3)
                    {
                        if (ShipSprite != null) ShipSprite.sprite = DesignSprites[3];
                        _lastIndex = 3;
                    }
                    else
                    {
                        if (ShipSprite != null) ShipSprite.sprite = DesignSprites[7]; 
                        _lastIndex = 7; 
                        if (BLLowHPPrefab != null)
                        {
                            BLLowHPPrefab.transform.localPosition = new Vector3(0, 0, 0);
                            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0, 0, 0);
                        }
                    }
                    break;
                case 135f: 
                    if (_hp >= _fullHp / 3)
                    {
                        if (ShipSprite != null) ShipSprite.sprite = DesignSprites[1];
                        _lastIndex = 1;
                    }
                    else
                    {
                        if (ShipSprite != null) ShipSprite.sprite = DesignSprites[5]; 
                        _lastIndex = 5; 
                        if (BLLowHPPrefab != null)
                        {
                            BLLowHPPrefab.transform.localPosition = new Vector3(0, 0, 0);
                            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0, 0, 0);
                        }
                    }
                    break;
                case 225f: 
                    if (_hp >= _fullHp / 3)
                    {
                        if (ShipSprite != null) ShipSprite.sprite = DesignSprites[0];
                        _lastIndex = 0;
                    }
                    else
                    {
                        if (ShipSprite != null) ShipSprite.sprite = DesignSprites[4]; 
                        _lastIndex = 4; 
                        if (BLLowHPPrefab != null)
                        {
                            BLLowHPPrefab.transform.localPosition = new Vector3(0.00124f, 0.00305f, 0);
                            BLLowHPPrefab.transform.rotation = Quaternion.Euler(0, 0, 110);
                        }
                    }
                    break;
            }
            // Returns so the heading-change code below does not run when the heading is unchanged.
            return;
        }
        // New heading: pick the sprite for the new diagonal with the same mapping and HP
        // threshold, then record the diagonal in _last_degree so the next frame can tell whether
        // it changed.
        if(_rotation_z == 45f || _rotation_z == 55f)
        {
            if (_hp >= _fullHp / 3)
            {
                ShipSprite.sprite = DesignSprites[2]; _lastIndex = 2;
            }
            else
            {
                ShipSprite.sprite = DesignSprites[6]; _lastIndex = 6;
            }
            _last_degree = 45f;

        }
        else if(_rotation_z == 315f || _rotation_z == 305f)
        {
            if (_hp >= _fullHp / 3)
            {
                ShipSprite.sprite = DesignSprites[3]; _lastIndex = 3;
            }
            else
            {
                ShipSprite.sprite = DesignSprites[7]; _lastIndex = 7;
            }
            _last_degree = 315f;
        }
        else if (_rotation_z == 135f || _rotation_z == 125f)
        {
            if (_hp >= _fullHp / 3)
            {
                ShipSprite.sprite = DesignSprites[1]; _lastIndex = 1;
            }
            else
            {
                ShipSprite.sprite = DesignSprites[5]; _lastIndex = 5;
            }
            _last_degree = 135f;
        }
        else if(_rotation_z == 225f || _rotation_z == 235f)
        {
            if (_hp >= _fullHp / 3)
            {
                ShipSprite.sprite = DesignSprites[0]; _lastIndex = 0;
            }
            else
            {
                ShipSprite.sprite = DesignSprites[4]; _lastIndex = 4;
            }
            _last_degree = 225f;
        }
        if (_rotation_z == 90f)
        {
            _last_degree = 90f;
            if (_lastIndex == 1 || _lastIndex == 5)
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(90, 2, 1));
                }
                else
                {
                    StartCoroutine(Movement(90, 6, 5));
                }
            }
            else
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(90, 1, 2));
                }
                else
                {
                    StartCoroutine(Movement(90, 5, 6));
                }
            }
        }
        else if(_rotation_z == 270f)
        {
            _last_degree = 270f;
            if (_lastIndex == 0 || _lastIndex == 4)
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(270, 3, 0));
                }
                else
                {
                    StartCoroutine(Movement(270, 7, 4));
                }
            }
            else 
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(270, 0, 3));
                }
                else
                {
                    StartCoroutine(Movement(270, 4, 7));
                }
            }
        }
        else if (_rotation_z == 0)
        {
            _last_degree = 0f;
            if (_lastIndex == 2 || _lastIndex == 6)
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(0, 3, 2));
                }
                else
                {
                    StartCoroutine(Movement(0, 7, 6));
                }
            }
            else
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(0, 2, 3));
                }
                else
                {
                    StartCoroutine(Movement(0, 6, 7));
                }
            }
        }
        else if (_rotation_z == 180)
        {
            _last_degree = 180f;
            if (_lastIndex == 0 || _lastIndex == 4)
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(180, 1, 0));
                }
                else
                {
                    StartCoroutine(Movement(180, 5, 4));
                }
            }
            else
            {
                if (_hp >= _fullHp / 3)
                {
                    StartCoroutine(Movement(180, 0, 1));
                }
                else
                {
                    StartCoroutine(Movement(180, 4, 5));
                }
            }
        }
    }
    /// <summary>
    /// Boost bookkeeping for the owner. OnSpeedUp follows speedUpTimer &gt; 0, and the server is
    /// told only when that flag flips, so one command goes out when a boost starts and one when it
    /// ends. Because the flag is also set locally, this client speeds up on the next Update without
    /// waiting for the server.
    /// </summary>
    private void LateUpdate()
    {
        if (isLocalPlayer)
        {
            bool active = speedUpTimer > 0f;
            if (active)
            {
                speedUpTimer -= Time.deltaTime;
            }
            OnSpeedUp = active;
            if (isClient && active != _lastSentSpeedUp)
            {
                _lastSentSpeedUp = active;
                CmdSetSpeedUp(active);
            }
        }
    }

    private IEnumerator Movement(float degree, int index_1, int index_2)
    {
        _sprite1 = DesignSprites[index_1];
        _sprite2 = DesignSprites[index_2];

        while (degree == _last_degree && (new Vector2(transform.localPosition.x, transform.localPosition.y) != Destination && Vector2.Distance(transform.position, Destination) > 0.2f))
        {
            ShipSprite.sprite = _sprite1;
            for (int i = 0; i <= 40; i++)
            {
                if (degree != _last_degree || new Vector2(transform.localPosition.x, transform.localPosition.y) == Destination) { yield break; }
                if (Vector2.Distance(transform.position, Destination) <= 0.2f) { yield break; }
                yield return new WaitForSeconds(Time.deltaTime);
            }

            ShipSprite.sprite = _sprite2;
            for (int i = 0; i <= 40; i++)
            {
                if (degree != _last_degree || new Vector2(transform.localPosition.x, transform.localPosition.y) == Destination) { yield break; }
                if (Vector2.Distance(transform.position, Destination) <= 0.2f) { yield break; }
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }
    }
    
    /// <summary>
    /// Returns early unless the string and integer arguments equal fixed values, while the cooldown
    /// is above zero, or when no SpeedStone is in stock. Otherwise it takes one stone, saves the
    /// new count through UpdateValue and refreshes both count labels. The 5 s boost and the 15 s
    /// cooldown start together, so the stone is usable again 10 s after the boost ends.
    /// </summary>
    public void SpeedUp(string key, bool speedBool, int speed, int speed2, string speedKey)
    {
        if (key != "PrivateKeyForFunction") return;
        if (speed != 1) return;
        if (speed2 != 2) return;
        if (speedKey != "3") return;

        // Cooldown gate.
        if ((float)speedUpCooldownTimer > 0f) return;

        // Charge the pearl from stock so the player can't fire it endlessly.
        if ((long)CanvasController.DatabaseController.SpeedStone <= 0L) return;
        CanvasController.DatabaseController.SpeedStone =
            (SecureLong)((long)CanvasController.DatabaseController.SpeedStone - 1L);
        CanvasController.DatabaseController.UpdateValue(
            ref CanvasController.DatabaseController.SpeedStone, "SpeedStone", "PrivateUpdate");
        CanvasController.SpeedStoneCountTMP.text =
            CanvasController.DatabaseController.SpeedStone.ToString();
        CanvasController.SpeedStoneCountAndroidTMP.text =
            CanvasController.DatabaseController.SpeedStone.ToString();

        // Boost for 5 s (Update adds half of FullSpeed while OnSpeedUp is set),
        // then a 15 s cooldown before the pearl is usable again.
        speedUpTimer = 5f;
        speedUpCooldownTimer = (SecureFloat)15f;
    }

     

    /// <summary>
    /// Runs on the server for this object. Storing Destination syncs it out to other clients. On a
    /// host, which also steps movement in Update, the server-side agent is repathed as well; a
    /// dedicated server skips pathfinding.
    /// </summary>
    [Command] 
    private void CmdSetDestination(Vector2 dest)
    {
        Destination = dest;
    
        if (!isServerOnly && AILerp != null)
        {
            AILerp.destination = new Vector3(dest.x, dest.y, 0f);
            AILerp.SearchPath();
        }
    }

    /// <summary>
    /// Keeps the server's value in range: a request of 0.5 is stored as 0.25, and 0.01 as 0.02.
    /// </summary>
    [Command] 
    private void CmdSetFullSpeed(float speed)
    {
        FullSpeed = Mathf.Clamp(speed, 0.02f, 0.25f);
    }

    /// <summary>
    /// The server copies the owner's boost flag so that every instance adds the boost in Update.
    /// </summary>
    [Command]
    private void CmdSetSpeedUp(bool active)
    {
        OnSpeedUp = active;
    }

    /// <summary>
    /// Runs when Destination changes, either from the server or through NetworkDestination. The
    /// owner returns early because its input code already set its own agent, so only remote copies
    /// repath here.
    /// </summary>
    public void DestinationHook(Vector2 oldDestination, Vector2 newDestination)
    {
        if (isLocalPlayer) return;
        if (AILerp != null)
        {
            AILerp.destination = new Vector3(newDestination.x, newDestination.y, 0f);
            AILerp.SearchPath();
        }
    }

    /// <summary>
    /// Each call instantiates a new marker at the given point. Nothing in this method removes it
    /// again.
    /// </summary>
    private void SpawnClickAnimation(Vector3 position)
    {
        if (clickAnimationPrefab != null)
        {
            Instantiate(clickAnimationPrefab, position, Quaternion.identity);
        }
    }

    private void SpawnClickAnimationFaill(Vector3 position)
    {
        if (clickAnimationFaillPrefab != null)
        {
            Instantiate(clickAnimationFaillPrefab, position, Quaternion.identity);
        }
    }

    /// <summary>
    /// Sends the ship to the graph node nearest its current spot, without a walkability check, and
    /// sets the agent, the SyncVar and the server like a normal move.
    /// </summary>
    public void MoveToClosestPosition()
    {
        Vector3 closestPoint = GetSafeNodePosition(transform.position);
        _nearestNode = (Int3)closestPoint;

        if (AILerp != null)
        {
        AILerp.destination = closestPoint;
        Destination = closestPoint;
        if (isClient) CmdSetDestination(closestPoint);
        AILerp.SearchPath();
    }

    SpawnClickAnimation(closestPoint);
}

/// <summary>
/// Raycasts all UI at Input.mousePosition through the current EventSystem. Any hit counts as over
/// UI, and the tap is then skipped.
/// </summary>
private bool IsPointerOverUIObjectAndroid()
    {
        UnityEngine.EventSystems.PointerEventData pointerEventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        pointerEventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerEventData, results);
        return results.Count > 0;
    }

    /// <summary>
    /// Starts the design swap in a coroutine because the design dictionary may not be filled yet
    /// when this is called.
    /// </summary>
    public void UpdateSpriteList(string designName)
    {
        StartCoroutine(UpdateSpriteListIENUM(designName));
    }

    private IEnumerator UpdateSpriteListIENUM(string designName)
    {
        // Waits one frame at a time until DesignController is set in Start and its sprite
        // dictionary has entries. There is no timeout, so it keeps waiting for as long as they
        // stay empty.
        while (DesignController == null || DesignController.DesignSpritesDict == null || DesignController.DesignSpritesDict.Count == 0)
        {
            yield return null;
        }

        // Fall back to the default "Boat" design when the requested one is unknown.
        string name = designName;
        if (string.IsNullOrEmpty(name) || !DesignController.DesignSpritesDict.ContainsKey(name))
        {
            name = DesignController.DesignSpritesDict.ContainsKey("Boat") ? "Boat" : null;
        }
        // When neither the requested design nor Boat exists, the current sprite list is kept.
        if (string.IsNullOrEmpty(name)) { yield break; }

        DesignSprites = DesignController.DesignSpritesDict[name];
        if (ShipSprite != null && DesignSprites != null && DesignSprites.Count > 0)
        {
            // Keeps the current facing where possible. _lastIndex 6 with a four-sprite set shows
            // index 3, and with an eight-sprite set shows 6.
            int idx = Mathf.Clamp(_lastIndex, 0, DesignSprites.Count - 1);
            ShipSprite.sprite = DesignSprites[idx];
        }
    }

    private IEnumerator FadeOutEffectIENUM()
    {
        float elapsedTime = 0f;
        Color startColor = ShipSprite.color;
        Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0.1f);
        while (elapsedTime < 0.1f)
        {
            elapsedTime += Time.deltaTime;
            ShipSprite.color = Color.Lerp(startColor, endColor, elapsedTime / 0.1f);
            yield return null;
        }
        ShipSprite.color = endColor;
    }
    /// <summary>
    /// Starts at alpha 0.2 and lerps to full opacity over 0.5 s of frame time, then sets the end
    /// colour so the sprite finishes exactly opaque.
    /// </summary>
    private IEnumerator FadeInEffectIENUM()
    {
        float elapsedTime = 0f;
        Color startColor = ShipSprite.color;
        startColor.a = 0.2f;
        ShipSprite.color = startColor;
        Color endColor = new Color(startColor.r, startColor.g, startColor.b, 1f);
        while (elapsedTime < 0.5f)
        {
            elapsedTime += Time.deltaTime;
            ShipSprite.color = Color.Lerp(startColor, endColor, elapsedTime / 0.5f);
            yield return null;
        }
        ShipSprite.color = endColor;
    }

    /// <summary>
    /// Only remote players, as seen on a client, fade in when the object is enabled; the local ship
    /// appears at once.
    /// </summary>
    private void OnEnable()
    {
        if(!isLocalPlayer && isClient)
        {
            StartCoroutine(FadeInEffectIENUM());
        }
    }


    /// <summary>
    /// Scans DesignFeaturesList from the end. Admin-only entries are skipped for non-admins, and
    /// the first elite entry whose Ep requirement the player meets sets the speed. The list comes
    /// from a dictionary's Values, so which entry counts as last follows that dictionary's order.
    /// </summary>
    public void SpeedController()
    {
        float newSpeed = 0f;

        // DesignFeaturesList and the database may not be loaded yet;
        // in that case the default speed below is used.
        if (DesignFeaturesList != null && CanvasController != null && CanvasController.DatabaseController != null)
        {
            for (int i = DesignFeaturesList.Count - 1; i >= 0; i--)
            {
                if (!(bool)CanvasController.DatabaseController.Admin && DesignFeaturesList[i].AdminShip)
                {
                    continue;
                }

                if (DesignFeaturesList[i].EliteShip && (long)CanvasController.DatabaseController.Ep >= DesignFeaturesList[i].Ep)
                {
                    newSpeed = DesignFeaturesList[i].Speed;
                    break;
                }
            }
        }

        // No matching entry, a non-positive speed, or data that is not loaded yet all fall back to
        // 0.03.
        if (newSpeed <= 0f)
        {
            newSpeed = 0.03f;
        }

        // A client's write to FullSpeed is local only, so the value is also sent to the server,
        // but only when it differs from the last sent value by more than 0.0001. The server clamps
        // it, so the synced value may differ from newSpeed.
        FullSpeed = newSpeed;

        if (isLocalPlayer && isClient &&
            Mathf.Abs(newSpeed - _lastSentFullSpeed) > 0.0001f)
        {
            _lastSentFullSpeed = newSpeed;
            CmdSetFullSpeed(newSpeed);
        }
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public Vector2 NetworkDestination { get => Destination; set { if (Destination == value) return; Vector2 old = Destination; Destination = value; DestinationHook(old, value); } }
}
