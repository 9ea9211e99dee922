/*
 * Drives the player's on-foot pirate avatar. Each frame it checks whether the player is on the
 * pirate map and swaps between the normal ship visuals and a sprite-based avatar. It animates that
 * avatar with four-direction walk and idle cycles, a shield aura, attack clips run as coroutines,
 * and world-space effects and damage numbers. All instances share one static sprite catalog,
 * loaded once and filled from Resources-style paths through PirateMapArena.LoadSpriteSafe. Visual
 * children are found by name or created on first use, so the scene may already hold them or not.
 * Entering pirate mode saves the canvas and reticle transforms once, and leaving restores those
 * saved values.
 */
using UnityEngine;
using System.Collections;
using Pathfinding;

public class PirateAvatarController : MonoBehaviour
{
    [Header("Visual Components")]
    public GameObject PirateVisualGO;
    public SpriteRenderer PirateSpriteRenderer;
    public GameObject EffectOverlayGO;
    public SpriteRenderer EffectOverlayRenderer;
    public GameObject ShieldAuraGO;
    public SpriteRenderer ShieldAuraRenderer;

    [Header("State")]
    public bool IsInPirateMode = false;

    private Player _player;
    private PirateCombatController _combatController;
    private Vector3 _originalCanvasPos;
    private bool _hasSavedCanvasPos = false;
    private Vector3 _originalReticlePos;
    private Vector3 _originalReticleScale;
    private Quaternion _originalReticleRot;
    private bool _hasSavedReticleTransform = false;
    private Vector3 _originalTargetReticlePos;
    private Vector3 _originalTargetReticleScale;
    private Quaternion _originalTargetReticleRot;
    private int _originalTargetReticleSortingOrder;
    private bool _hasSavedTargetReticleTransform = false;

    private Vector3 _lastFramePosition;
    private bool _hasLastFramePosition = false;
    private bool _initialized = false;

    private float _avatarBaseScale = 0.022f;
    /// <summary>
    /// Defaults to DownLeft until the first movement, FaceTowards call or attack sets a direction;
    /// every sprite table is indexed by this value in the range 0 to 3.
    /// </summary>
    private int _currentAngleIndex = 2; // 0: UpRight, 1: UpLeft, 2: DownLeft, 3: DownRight

    /// <summary>
    /// Latch set for the length of an attack coroutine; while it is true, Update neither changes
    /// facing nor overwrites the body sprite, so the attack frames show through.
    /// </summary>
    private bool _isPlayingActionAnim = false;

    // Shared frame catalog, indexed by [angle, frame]
    private static bool _spritesLoaded = false;
    /// <summary>
    /// Static and shared by all avatars; rows are the four angle indices used by
    /// _currentAngleIndex, columns are animation frames. A missing asset leaves a null entry, and
    /// every reader checks for null before use.
    /// </summary>
    private static readonly Sprite[,] _idleSprites = new Sprite[4, 4];
    private static readonly Sprite[,] _walkSprites = new Sprite[4, 4];
    private static readonly Sprite[,] _attackSprites = new Sprite[4, 4];
    private static readonly Sprite[,] _kickSprites = new Sprite[4, 3];
    private static readonly Sprite[] _slashTrailSprites = new Sprite[4];
    private static readonly Sprite[] _kickImpactSprites = new Sprite[3];
    private static readonly Sprite[] _whirlwindSprites = new Sprite[4];
    private static readonly Sprite[] _dashTrailSprites = new Sprite[3];
    private static readonly Sprite[] _parryShieldSprites = new Sprite[3];
    private static readonly Sprite[] _hitSparkSprites = new Sprite[4];
    private static readonly Sprite[] _clickRingSprites = new Sprite[3];

    private void Awake()
    {
        // Both lookups can return null; Update fetches the combat controller again later, and
        // every use of _player is null-checked.
        _player = GetComponent<Player>();
        _combatController = GetComponent<PirateCombatController>();
        // Loaded in Awake so static helpers and other avatars can use the catalog before this
        // object's Start runs.
        EnsureSpritesLoaded();
    }

    private void Start()
    {
        // Deferred to Start so that children built in Awake by other components can be found by
        // name first.
        InitializeVisuals();
    }

    public static void EnsureSpritesLoaded()
    {
        // The second condition makes the loader run again on later calls while the first idle
        // frame is still missing, so a failed first load gets retried rather than latched.
        if (_spritesLoaded && _idleSprites[0, 0] != null) return;

        // Set before loading so that the guard above, not this flag alone, decides whether a
        // reload happens.
        _spritesLoaded = true;
        for (int angle = 0; angle < 4; angle++)
        {
            for (int f = 0; f < 4; f++)
            {
                // Path pattern is PirateMode/Sprites/Character/Pirate_A{angle}_{clip}_{frame}; for
                // angle 1 and frame 2 this gives Pirate_A1_Walk_2, with the bare file name passed
                // as the second argument.
                _idleSprites[angle, f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Character/Pirate_A{angle}_Idle_{f}", $"Pirate_A{angle}_Idle_{f}");
                _walkSprites[angle, f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Character/Pirate_A{angle}_Walk_{f}", $"Pirate_A{angle}_Walk_{f}");
                _attackSprites[angle, f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Character/Pirate_A{angle}_Attack_{f}", $"Pirate_A{angle}_Attack_{f}");
            }
            for (int k = 0; k < 3; k++)
            {
                _kickSprites[angle, k] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/Character/Pirate_A{angle}_Kick_{k}", $"Pirate_A{angle}_Kick_{k}");
            }
        }

        // Each effect frame tries the VFX folder first and falls back to the Effects folder only
        // when the first load returned null.
        for (int f = 0; f < 4; f++)
        {
            _slashTrailSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/VFX/SlashTrail_{f}", $"SlashTrail_{f}");
            if (_slashTrailSprites[f] == null) _slashTrailSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Effects/SlashTrail_{f}", $"SlashTrail_{f}");

            _whirlwindSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/VFX/WhirlwindEffect_{f}", $"WhirlwindEffect_{f}");
            if (_whirlwindSprites[f] == null) _whirlwindSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Effects/WhirlwindEffect_{f}", $"WhirlwindEffect_{f}");

            _hitSparkSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/VFX/HitSpark_{f % 3}", $"HitSpark_{f % 3}");
            if (_hitSparkSprites[f] == null) _hitSparkSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Effects/HitSpark_{f}", $"HitSpark_{f}");
        }
        for (int f = 0; f < 3; f++)
        {
            _kickImpactSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/VFX/KickImpact_{f}", $"KickImpact_{f}");
            if (_kickImpactSprites[f] == null) _kickImpactSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Effects/KickImpact_{f}", $"KickImpact_{f}");

            _dashTrailSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/VFX/DashTrail_{f}", $"DashTrail_{f}");
            if (_dashTrailSprites[f] == null) _dashTrailSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Effects/DashTrail_{f}", $"DashTrail_{f}");

            _parryShieldSprites[f] = PirateMapArena.LoadSpriteSafe("PirateMode/Sprites/VFX/ParryShieldAura", "ParryShieldAura");
            if (_parryShieldSprites[f] == null) _parryShieldSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Effects/ParryShield_{f}", $"ParryShield_{f}");

            _clickRingSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Sprites/VFX/ClickTargetRing_{f}", $"ClickTargetRing_{f}");
            if (_clickRingSprites[f] == null) _clickRingSprites[f] = PirateMapArena.LoadSpriteSafe($"PirateMode/Effects/ClickTargetRing_{f}", $"ClickTargetRing_{f}");
        }
    }

    private void InitializeVisuals()
    {
        // Runs again if the visual object was destroyed, so calling it from SetPirateVisuals or
        // TriggerAttackAnimation rebuilds the avatar in that case.
        if (_initialized && PirateVisualGO != null) return;
        _initialized = true;

        EnsureSpritesLoaded();

        // Reusing an existing child named PirateVisual keeps repeated setup from stacking
        // duplicate avatars.
        Transform existingPirate = transform.Find("PirateVisual");
        if (existingPirate != null)
        {
            PirateVisualGO = existingPirate.gameObject;
            PirateSpriteRenderer = PirateVisualGO.GetComponent<SpriteRenderer>();
        }
        else
        {
            PirateVisualGO = new GameObject("PirateVisual");
            PirateVisualGO.transform.SetParent(this.transform);
            PirateVisualGO.transform.localPosition = Vector3.zero;

            PirateSpriteRenderer = PirateVisualGO.AddComponent<SpriteRenderer>();
        }

        // Uses the DownRight first idle frame as the reference sprite and falls back to a single
        // PirateCaptain sprite when the catalog lacks it.
        Sprite baseSprite = _idleSprites[3, 0] != null ? _idleSprites[3, 0] : PirateMapArena.LoadSpriteSafe("PirateMode/Sprites/PirateCaptain", "PirateCaptain");
        PirateSpriteRenderer.sprite = baseSprite;
        PirateSpriteRenderer.sortingOrder = 100;

        if (baseSprite != null)
        {
            float nativeHeight = baseSprite.bounds.size.y;
            if (nativeHeight > 0f)
            {
                // Normalizes any source art to the same on-screen height: a sprite 2 units tall
                // gets scale 0.011, giving a height of 0.022 units. With no sprite, the 0.022
                // default is kept.
                _avatarBaseScale = 0.022f / nativeHeight;
            }
        }
        // Child effects inherit this scale, so their local offsets such as 0.24 are in sprite
        // space, not world units.
        PirateVisualGO.transform.localScale = new Vector3(_avatarBaseScale, _avatarBaseScale, 1f);

        // Lazy setup Effect Overlay sorting in front of character
        Transform existingOverlay = PirateVisualGO.transform.Find("EffectOverlay");
        if (existingOverlay != null)
        {
            EffectOverlayGO = existingOverlay.gameObject;
            EffectOverlayRenderer = EffectOverlayGO.GetComponent<SpriteRenderer>();
        }
        else
        {
            EffectOverlayGO = new GameObject("EffectOverlay");
            // Passing false keeps the local values as given instead of recomputing them to hold
            // the world pose under the scaled parent.
            EffectOverlayGO.transform.SetParent(PirateVisualGO.transform, false);
            EffectOverlayGO.transform.localPosition = Vector3.zero;
            EffectOverlayRenderer = EffectOverlayGO.AddComponent<SpriteRenderer>();
            // Sorting order 106 draws slash and kick effects above the shield aura at 105 and the
            // body at 100.
            EffectOverlayRenderer.sortingOrder = 106;
            EffectOverlayGO.SetActive(false);
        }

        // Lazy setup Shield Aura
        Transform existingShield = PirateVisualGO.transform.Find("ShieldAura");
        if (existingShield != null)
        {
            ShieldAuraGO = existingShield.gameObject;
            ShieldAuraRenderer = ShieldAuraGO.GetComponent<SpriteRenderer>();
        }
        else
        {
            ShieldAuraGO = new GameObject("ShieldAura");
            ShieldAuraGO.transform.SetParent(PirateVisualGO.transform, false);
            ShieldAuraGO.transform.localPosition = Vector3.zero;
            ShieldAuraRenderer = ShieldAuraGO.AddComponent<SpriteRenderer>();
            ShieldAuraRenderer.sortingOrder = 105;
            ShieldAuraGO.SetActive(false);
        }

        // Matches the avatar's visibility to the current mode, both when it is first built and
        // when it is rebuilt.
        PirateVisualGO.SetActive(IsInPirateMode);
    }

    private void Update()
    {
        if (_player != null)
        {
            // Falls back to the literal map name when no config instance exists.
            string pMap = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap";
            bool currentlyInPirateMap = (_player.Map == pMap);
            // Only a change of mode triggers the costly renderer sweep in SetPirateVisuals, so
            // that sweep runs once per map change, not every frame.
            if (currentlyInPirateMap != IsInPirateMode)
            {
                SetPirateVisuals(currentlyInPirateMap);
            }
        }

        // The map check above runs first so a player arriving on the pirate map gets switched on
        // even though pirate mode was off.
        if (!IsInPirateMode || PirateVisualGO == null) return;

        // Keep the sprites unrotated
        PirateVisualGO.transform.rotation = Quaternion.identity;

        // The low-HP object is forced off on every pirate-mode frame, since other code may turn it
        // back on.
        if (_player != null && _player.PlayerMovementController != null &&
            _player.PlayerMovementController.BLLowHPPrefab != null)
        {
            if (_player.PlayerMovementController.BLLowHPPrefab.activeSelf)
            {
                _player.PlayerMovementController.BLLowHPPrefab.SetActive(false);
            }
        }

        // Covers a combat controller added after Awake.
        if (_combatController == null)
        {
            _combatController = GetComponent<PirateCombatController>();
        }

        if (_combatController != null && _combatController.IsShieldActive)
        {
            if (ShieldAuraGO != null && !ShieldAuraGO.activeSelf)
            {
                ShieldAuraGO.SetActive(true);
            }
            if (ShieldAuraRenderer != null && _parryShieldSprites[0] != null)
            {
                // Cycles the three parry frames at 8 per second; at Time.time 1.0 the frame is
                // floor(8) % 3 = 2.
                int shieldFrame = Mathf.FloorToInt(Time.time * 8f) % 3;
                ShieldAuraRenderer.sprite = _parryShieldSprites[shieldFrame];
                // Pulses the aura between 0.97 and 1.13 of the avatar's size.
                float shieldScale = 1.05f + Mathf.Sin(Time.time * 10f) * 0.08f;
                ShieldAuraGO.transform.localScale = new Vector3(shieldScale, shieldScale, 1f);
            }
        }
        else
        {
            if (ShieldAuraGO != null && ShieldAuraGO.activeSelf)
            {
                ShieldAuraGO.SetActive(false);
            }
        }

        // Motion detection: Actual player displacement + active AI Destination vector
        if (!_hasLastFramePosition)
        {
            // Seeds the previous position on the first frame so the first displacement is zero and
            // not a jump from the origin.
            _lastFramePosition = transform.position;
            _hasLastFramePosition = true;
        }

        // The cast to Vector2 drops z, so depth changes never count as movement.
        Vector2 displacement = transform.position - _lastFramePosition;
        _lastFramePosition = transform.position;

        // The Max keeps a zero deltaTime from dividing by zero; moving 0.0001 units in 0.016 s
        // gives 0.00625 units per second.
        float speed = displacement.magnitude / Mathf.Max(0.0001f, Time.deltaTime);

        // 1. Calculate actual Walk or Idle state
        Vector2 remainingDest = Vector2.zero;
        // Distance still left to the movement controller's destination lets the walk cycle keep
        // running on frames where the position did not change.
        if (_player != null && _player.PlayerMovementController != null)
        {
            remainingDest = _player.PlayerMovementController.Destination - (Vector2)transform.position;
        }

        // Either sign counts: the example speed above is over 0.003, and a destination 0.004 units
        // away also counts as walking while the avatar stands still.
        bool isWalking = (speed > 0.003f) || (remainingDest.magnitude > 0.0035f);

        // 2. Direction & Facing Angle Tracking (latched during combat actions)
        if (!_isPlayingActionAnim)
        {
            // Actual movement over about 0.0001 units wins; otherwise facing follows the
            // destination if it is more than about 0.002 units away, and otherwise the last facing
            // is kept.
            if (displacement.sqrMagnitude > 0.00000001f)
            {
                _currentAngleIndex = GetAngleIndexFromVector(displacement);
            }
            else if (remainingDest.sqrMagnitude > 0.000004f)
            {
                _currentAngleIndex = GetAngleIndexFromVector(remainingDest);
            }
        }

        // 3. Frame Selection (4-frame walk and idle cycles)
        if (!_isPlayingActionAnim && PirateSpriteRenderer != null)
        {
            if (isWalking)
            {
                // Walk runs at 9.5 frames per second; at Time.time 1.0 this is floor(9.5) % 4 = 1.
                int animFrame = Mathf.FloorToInt(Time.time * 9.5f) % 4;
                Sprite walkSprite = _walkSprites[_currentAngleIndex, animFrame];
                if (walkSprite != null) PirateSpriteRenderer.sprite = walkSprite;

                // Adds a small bounce of 0 to 0.001 local units that repeats at twice the sine
                // rate, since the absolute value folds the negative half.
                float bobOffset = Mathf.Abs(Mathf.Sin(Time.time * 14f)) * 0.001f;
                PirateVisualGO.transform.localPosition = new Vector3(0f, bobOffset, 0f);
            }
            else
            {
                // Idle runs slower, at 4.5 frames per second, and the position is reset so a
                // bounce from walking does not stick.
                int idleFrame = Mathf.FloorToInt(Time.time * 4.5f) % 4;
                Sprite idleSprite = _idleSprites[_currentAngleIndex, idleFrame];
                if (idleSprite != null) PirateSpriteRenderer.sprite = idleSprite;
                PirateVisualGO.transform.localPosition = Vector3.zero;
            }
        }
    }

    public static int GetAngleIndexFromVector(Vector2 dir)
    {
        // A near-zero vector maps to DownRight, which matches the default reference sprite.
        if (dir.sqrMagnitude < 0.0000001f) return 3;

        // The sign of y picks up or down, and x below zero picks left; y of exactly 0 counts as
        // up, so (-1, 0) gives 1 (UpLeft) and (1, 0) gives 0.
        if (dir.y >= 0f)
        {
            return (dir.x < 0f) ? 1 : 0; // 1:UpLeft, 0:UpRight
        }
        else
        {
            return (dir.x < 0f) ? 2 : 3; // 2:DownLeft, 3:DownRight
        }
    }

    public static Vector3 GetLocalOffsetForAngle(int angleIndex, float distance)
    {
        // The vertical part is always 0.75 of the horizontal, so each offset sits on a shallow
        // diagonal; any index outside 0 to 3 gets a plain offset to the right.
        switch (angleIndex)
        {
            case 0: return new Vector3(distance, distance * 0.75f, 0f); // UpRight
            case 1: return new Vector3(-distance, distance * 0.75f, 0f); // UpLeft
            case 2: return new Vector3(-distance, -distance * 0.75f, 0f); // DownLeft
            case 3: return new Vector3(distance, -distance * 0.75f, 0f); // DownRight
            default: return new Vector3(distance, 0f, 0f);
        }
    }

    public void ActivatePirateMode(bool activate)
    {
        SetPirateVisuals(activate);
    }

    public void SetPirateVisuals(bool activate)
    {
        // The mode flag is set before InitializeVisuals so that a freshly built avatar starts with
        // the matching visibility.
        IsInPirateMode = activate;
        InitializeVisuals();

        if (PirateVisualGO != null)
        {
            PirateVisualGO.SetActive(activate);
        }

        // Includes inactive children, so renderers turned on later keep the state set here.
        SpriteRenderer[] allRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        Transform uiCanvas = transform.Find("Canvas") ?? transform.Find("GameObject/Canvas");

        foreach (SpriteRenderer sr in allRenderers)
        {
            if (sr == null) continue;
            // Skips the avatar's own renderers, anything under the UI canvas, layer 7, and any
            // renderer whose name contains Minimap, Reticle or Circle; every other sprite is
            // hidden in pirate mode and shown again when leaving it.
            if (PirateVisualGO != null && sr.transform.IsChildOf(PirateVisualGO.transform)) continue;
            if (uiCanvas != null && sr.transform.IsChildOf(uiCanvas)) continue;
            if (sr.gameObject.layer == 7) continue;
            if (sr.name.Contains("Minimap") || sr.name.Contains("Reticle") || sr.name.Contains("Circle")) continue;

            sr.enabled = !activate;
        }

        // The ship sprite is toggled directly so it follows the mode even if the filters above let
        // it through.
        if (_player != null && _player.PlayerMovementController != null && _player.PlayerMovementController.ShipSprite != null)
        {
            _player.PlayerMovementController.ShipSprite.enabled = !activate;
            // On exit the ship's alpha is forced back to fully opaque and its sprites are rebuilt
            // from the saved design, when one is set.
            if (!activate)
            {
                Color sc = _player.PlayerMovementController.ShipSprite.color;
                _player.PlayerMovementController.ShipSprite.color = new Color(sc.r, sc.g, sc.b, 1f);
                if (_player.DatabaseController != null && !string.IsNullOrEmpty(_player.DatabaseController.Design))
                {
                    _player.PlayerMovementController.UpdateSpriteList(_player.DatabaseController.Design);
                }
            }
        }

        if (activate && _player != null && _player.PlayerMovementController != null && _player.PlayerMovementController.BLLowHPPrefab != null)
        {
            _player.PlayerMovementController.BLLowHPPrefab.SetActive(false);
        }

        // This lookup prefers GameObject/Canvas and falls back to any child Canvas, inactive ones
        // included, unlike the exclusion lookup above.
        Transform goCanvas = transform.Find("GameObject/Canvas") ?? transform.Find("Canvas") ?? GetComponentInChildren<Canvas>(true)?.transform;
        if (goCanvas != null)
        {
            Canvas canvasComp = goCanvas.GetComponent<Canvas>();
            if (activate)
            {
                // The original position is saved only on the first activation, so later toggles
                // always restore that first value and never a pirate-mode one.
                if (!_hasSavedCanvasPos)
                {
                    _originalCanvasPos = goCanvas.localPosition;
                    _hasSavedCanvasPos = true;
                }
                if (canvasComp != null)
                {
                    canvasComp.overrideSorting = true;
                    canvasComp.sortingOrder = 200;
                }
                // Lifts the UI just above the short avatar and sorts it at 200, above the sprites
                // but below the damage text at 250.
                goCanvas.localPosition = new Vector3(0f, 0.026f, 0f);
            }
            else
            {
                if (canvasComp != null)
                {
                    canvasComp.overrideSorting = false;
                }
                if (_hasSavedCanvasPos)
                {
                    goCanvas.localPosition = _originalCanvasPos;
                }
            }
        }

        // Checks three possible locations, because the reticle may sit in any of these places in
        // the hierarchy.
        Transform localReticle = transform.Find("GameObject/LocalPlayerReticle") ?? transform.Find("LocalPlayerReticle") ?? transform.Find("Canvas/LocalPlayerReticle");
        if (localReticle != null)
        {
            if (activate)
            {
                // Position, scale and rotation are saved once and restored on exit; the color and
                // sorting order set below are not part of that saved state.
                if (!_hasSavedReticleTransform)
                {
                    _originalReticlePos = localReticle.localPosition;
                    _originalReticleScale = localReticle.localScale;
                    _originalReticleRot = localReticle.localRotation;
                    _hasSavedReticleTransform = true;
                }
                // Tilts the reticle about x and flattens it into a ring under the avatar's feet,
                // drawn at 95 so it stays below the body at 100.
                localReticle.localEulerAngles = new Vector3(32.25f, 0f, 0f);
                localReticle.localPosition = new Vector3(0f, -0.0035f, 0f);
                localReticle.localScale = new Vector3(0.013f, 0.017f, 1f);
                
                SpriteRenderer reticleSprite = localReticle.GetComponent<SpriteRenderer>();
                if (reticleSprite != null)
                {
                    reticleSprite.color = new Color(0f, 1f, 0.02f, 1f);
                    reticleSprite.sortingOrder = 95;
                }
            }
            else
            {
                if (_hasSavedReticleTransform)
                {
                    localReticle.localPosition = _originalReticlePos;
                    localReticle.localScale = _originalReticleScale;
                    localReticle.localRotation = _originalReticleRot;
                }
            }
        }

        // Gets the same shape as the local reticle but sorts at 105, above the avatar body, and
        // its sorting order is also saved for restoring.
        Transform targetReticle = transform.Find("GameObject/TargetPlayerReticle") ?? transform.Find("TargetPlayerReticle");
        if (targetReticle != null)
        {
            // The target reticle is changed on entry and restored on exit.
            if (activate)
            {
                if (!_hasSavedTargetReticleTransform)
                {
                    _originalTargetReticlePos = targetReticle.localPosition;
                    _originalTargetReticleScale = targetReticle.localScale;
                    _originalTargetReticleRot = targetReticle.localRotation;
                    SpriteRenderer savedTargetSprite = targetReticle.GetComponent<SpriteRenderer>();
                    if (savedTargetSprite != null) _originalTargetReticleSortingOrder = savedTargetSprite.sortingOrder;
                    _hasSavedTargetReticleTransform = true;
                }
                targetReticle.localEulerAngles = new Vector3(32.25f, 0f, 0f);
                targetReticle.localPosition = new Vector3(0f, -0.0035f, 0f);
                targetReticle.localScale = new Vector3(0.013f, 0.017f, 1f);
                
                SpriteRenderer targetSprite = targetReticle.GetComponent<SpriteRenderer>();
                if (targetSprite != null)
                {
                    targetSprite.sortingOrder = 105;
                }
            }
            else if (_hasSavedTargetReticleTransform)
            {
                targetReticle.localPosition = _originalTargetReticlePos;
                targetReticle.localScale = _originalTargetReticleScale;
                targetReticle.localRotation = _originalTargetReticleRot;
                SpriteRenderer restoredTargetSprite = targetReticle.GetComponent<SpriteRenderer>();
                if (restoredTargetSprite != null) restoredTargetSprite.sortingOrder = _originalTargetReticleSortingOrder;
            }
        }
    }

    public void FaceTowards(Vector3 targetPos)
    {
        Vector2 dir = targetPos - transform.position;
        // Very small offsets, under 0.001 units, keep the current facing instead of snapping to
        // the zero-vector default. It can be called during an attack and changes the angle used by
        // the following frames.
        if (dir.sqrMagnitude > 0.000001f)
        {
            _currentAngleIndex = GetAngleIndexFromVector(dir);
        }
    }

    /// <summary>
    /// Slot 0 is the basic slash clip.
    /// </summary>
    public void TriggerSwordSlash()
    {
        TriggerAttackAnimation(0);
    }

    public void TriggerAttackAnimation(int slotIndex)
    {
        // Both setup calls make this safe to use before Start has run.
        EnsureSpritesLoaded();
        InitializeVisuals();
        // Coroutines cannot start on an inactive object, so the clip is skipped when the object is
        // inactive.
        if (!gameObject.activeInHierarchy) return;
        // Stops every coroutine on this component, including a running attack or hit flash, so
        // only the new clip drives the sprites.
        StopAllCoroutines();
        StartCoroutine(PlayAttackSlotRoutine(slotIndex));
    }

    private IEnumerator PlayAttackSlotRoutine(int slotIndex)
    {
        _isPlayingActionAnim = true;

        // Slots 0, 1 and 6 share the slash clip: four attack frames with trail frames 0 to 3, each
        // shown for 0.055 s, 0.22 s in all.
        if (slotIndex == 0 || slotIndex == 1 || slotIndex == 6)
        {
            if (EffectOverlayGO != null)
            {
                EffectOverlayGO.SetActive(true);
                // Puts the trail in front of the facing direction, and the negative x scale
                // mirrors it for the two left-facing angles 1 and 2.
                EffectOverlayGO.transform.localPosition = GetLocalOffsetForAngle(_currentAngleIndex, 0.24f);
                EffectOverlayGO.transform.localScale = new Vector3((_currentAngleIndex == 1 || _currentAngleIndex == 2) ? -0.75f : 0.75f, 0.75f, 1f);
            }

            for (int f = 0; f < 4; f++)
            {
                if (PirateSpriteRenderer != null && _attackSprites[_currentAngleIndex, f] != null)
                    PirateSpriteRenderer.sprite = _attackSprites[_currentAngleIndex, f];
                if (EffectOverlayRenderer != null && _slashTrailSprites[f] != null)
                    EffectOverlayRenderer.sprite = _slashTrailSprites[f];
                yield return new WaitForSeconds(0.055f);
            }
        }
        else if (slotIndex == 2 || slotIndex == 7)
        {
            if (EffectOverlayGO != null)
            {
                EffectOverlayGO.SetActive(true);
                // Slots 2 and 7 use the same body frames but push the trail a little further out,
                // make it larger, and shift its frames by one, showing trail frames 1, 2, 3, 0.
                EffectOverlayGO.transform.localPosition = GetLocalOffsetForAngle(_currentAngleIndex, 0.26f);
                EffectOverlayGO.transform.localScale = new Vector3((_currentAngleIndex == 1 || _currentAngleIndex == 2) ? -0.82f : 0.82f, 0.82f, 1f);
            }

            for (int f = 0; f < 4; f++)
            {
                if (PirateSpriteRenderer != null && _attackSprites[_currentAngleIndex, f] != null)
                    PirateSpriteRenderer.sprite = _attackSprites[_currentAngleIndex, f];
                if (EffectOverlayRenderer != null && _slashTrailSprites[(f + 1) % 4] != null)
                    EffectOverlayRenderer.sprite = _slashTrailSprites[(f + 1) % 4];
                yield return new WaitForSeconds(0.055f);
            }
        }
        else if (slotIndex == 3)
        {
            if (EffectOverlayGO != null)
            {
                EffectOverlayGO.SetActive(true);
                EffectOverlayGO.transform.localPosition = Vector3.zero;
                EffectOverlayGO.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
            }

            // Whirlwind spins the body through all angles twice; starting at angle 2 it shows 2,
            // 3, 0, 1, 2, 3, 0, 1 over 8 × 0.045 = 0.36 s.
            int startAngle = _currentAngleIndex;
            for (int step = 0; step < 8; step++)
            {
                int currentAngle = (startAngle + step) % 4;
                int currentFrame = step % 4;

                if (PirateSpriteRenderer != null && _attackSprites[currentAngle, currentFrame] != null)
                    PirateSpriteRenderer.sprite = _attackSprites[currentAngle, currentFrame];
                if (EffectOverlayRenderer != null && _whirlwindSprites[currentFrame] != null)
                    EffectOverlayRenderer.sprite = _whirlwindSprites[currentFrame];

                yield return new WaitForSeconds(0.045f);
            }
        }
        else if (slotIndex == 4)
        {
            // Slot 4 leaves a dash trail at the starting world position, sized 0.02 units and
            // drawn behind the body at 102, then plays the normal slash clip.
            SpawnWorldFrameEffect(transform.position, _dashTrailSprites, 0.065f, 0.020f, 102);

            if (EffectOverlayGO != null)
            {
                EffectOverlayGO.SetActive(true);
                EffectOverlayGO.transform.localPosition = GetLocalOffsetForAngle(_currentAngleIndex, 0.25f);
                EffectOverlayGO.transform.localScale = new Vector3((_currentAngleIndex == 1 || _currentAngleIndex == 2) ? -0.85f : 0.85f, 0.85f, 1f);
            }

            for (int f = 0; f < 4; f++)
            {
                if (PirateSpriteRenderer != null && _attackSprites[_currentAngleIndex, f] != null)
                    PirateSpriteRenderer.sprite = _attackSprites[_currentAngleIndex, f];
                if (EffectOverlayRenderer != null && _slashTrailSprites[f] != null)
                    EffectOverlayRenderer.sprite = _slashTrailSprites[f];
                yield return new WaitForSeconds(0.055f);
            }
        }
        else if (slotIndex == 5)
        {
            // Slot 5 shows the parry frames on the shield aura and leaves the aura on afterwards;
            // Update hides it on the next frame if the combat controller's shield is not active.
            if (ShieldAuraGO != null)
            {
                ShieldAuraGO.SetActive(true);
            }

            for (int f = 0; f < 3; f++)
            {
                if (PirateSpriteRenderer != null && _attackSprites[_currentAngleIndex, f] != null)
                    PirateSpriteRenderer.sprite = _attackSprites[_currentAngleIndex, f];
                if (ShieldAuraRenderer != null && _parryShieldSprites[f] != null)
                    ShieldAuraRenderer.sprite = _parryShieldSprites[f];
                yield return new WaitForSeconds(0.070f);
            }
        }
        else
        {
            // Any other slot index, negative ones included, plays the three-frame kick with impact
            // frames, 0.195 s in all.
            if (EffectOverlayGO != null)
            {
                EffectOverlayGO.SetActive(true);
                EffectOverlayGO.transform.localPosition = GetLocalOffsetForAngle(_currentAngleIndex, 0.28f);
                EffectOverlayGO.transform.localScale = new Vector3((_currentAngleIndex == 1 || _currentAngleIndex == 2) ? -0.78f : 0.78f, 0.78f, 1f);
            }

            for (int f = 0; f < 3; f++)
            {
                if (PirateSpriteRenderer != null && _kickSprites[_currentAngleIndex, f] != null)
                    PirateSpriteRenderer.sprite = _kickSprites[_currentAngleIndex, f];
                if (EffectOverlayRenderer != null && _kickImpactSprites[f] != null)
                    EffectOverlayRenderer.sprite = _kickImpactSprites[f];
                yield return new WaitForSeconds(0.065f);
            }
        }

        // Resetting the scale clears the mirroring, so the next clip starts from a known state.
        if (EffectOverlayGO != null)
        {
            EffectOverlayGO.SetActive(false);
            EffectOverlayGO.transform.localScale = Vector3.one;
        }

        // Releases the latch, so Update resumes walk or idle and facing tracking on its next run.
        _isPlayingActionAnim = false;
    }

    public void PlayHitImpactAndFloatingDamage(int damage, int slotIndex, bool isFatal)
    {
        SpawnHitSparkEffect(transform.position);
        // Any slot above 0 is styled as a skill hit; slot 0 gets the plain style.
        SpawnFloatingDamageText(transform.position, damage, slotIndex > 0);
        if (gameObject.activeInHierarchy && PirateSpriteRenderer != null)
        {
            // The flash is skipped on inactive objects, where coroutines cannot start.
            StartCoroutine(HitFlashRoutine());
        }
    }

    private IEnumerator HitFlashRoutine()
    {
        // The renderer is checked again after the wait, since it may have been destroyed in the
        // meantime.
        if (PirateSpriteRenderer == null) yield break;
        PirateSpriteRenderer.color = new Color(1f, 0.45f, 0.45f, 1f);
        yield return new WaitForSeconds(0.12f);
        if (PirateSpriteRenderer != null)
        {
            PirateSpriteRenderer.color = Color.white;
        }
    }

    public static void SpawnHitSparkEffect(Vector3 worldPos)
    {
        EnsureSpritesLoaded();
        // Random horizontal jitter of up to ±0.003 with a fixed 0.005 lift keeps repeated hits
        // from stacking on the same spot.
        Vector3 jitter = new Vector3(Random.Range(-0.003f, 0.003f), 0.005f, 0f);
        SpawnWorldFrameEffect(worldPos + jitter, _hitSparkSprites, 0.055f, 0.015f, 220);
    }

    public static void SpawnClickTargetEffect(Vector3 worldPos)
    {
        EnsureSpritesLoaded();
        // A static helper that can be called without an avatar instance; the ring is drawn at 95,
        // under the avatar.
        SpawnWorldFrameEffect(worldPos, _clickRingSprites, 0.07f, 0.012f, 95);
    }

    private static void SpawnWorldFrameEffect(Vector3 worldPos, Sprite[] frames, float frameDelay, float targetWorldSize, int sortingOrder)
    {
        // Needs at least a loaded first frame, because it sets both the initial sprite and the
        // scale.
        if (frames == null || frames.Length == 0 || frames[0] == null) return;
        GameObject fxGO = new GameObject("PirateFrameEffect");
        fxGO.transform.position = new Vector3(worldPos.x, worldPos.y, 0f);
        SpriteRenderer sr = fxGO.AddComponent<SpriteRenderer>();
        sr.sprite = frames[0];
        sr.sortingOrder = sortingOrder;
        // Scales by width so the effect spans targetWorldSize: a 0.5-unit-wide hit spark at 0.015
        // gets a ratio of 0.03. A zero width falls back to 0.025.
        float nativeSize = frames[0].bounds.size.x;
        float ratio = 0.025f;
        if (nativeSize > 0f)
        {
            ratio = targetWorldSize / nativeSize;
        }
        fxGO.transform.localScale = new Vector3(ratio, ratio, 1f);

        // Frame stepping for the spawned object is handed to PirateTransientFrameEffect, together
        // with the renderer, the frames and the per-frame delay.
        PirateTransientFrameEffect trans = fxGO.AddComponent<PirateTransientFrameEffect>();
        trans.Initialize(sr, frames, frameDelay);
    }

    public static void SpawnFloatingDamageText(Vector3 worldPos, int damage, bool isSkill)
    {
        GameObject textGO = new GameObject("PirateFloatingDamage");
        // Starts 0.024 above the hit with up to ±0.008 horizontal jitter so numbers from quick
        // hits do not overlap.
        Vector3 jitteredPos = worldPos + new Vector3(Random.Range(-0.008f, 0.008f), 0.024f, 0f);
        textGO.transform.position = jitteredPos;
        TextMesh tm = textGO.AddComponent<TextMesh>();
        // The N0 format groups thousands by the current culture; where that separator is a comma,
        // 12345 becomes 12,345 and then 12.345.
        string formatted = damage.ToString("N0").Replace(',', '.');
        tm.text = (isSkill ? "💥 -" : "-") + formatted;
        tm.fontSize = isSkill ? 36 : 30;
        tm.characterSize = 0.0022f;
        tm.anchor = TextAnchor.MiddleCenter;
        tm.alignment = TextAlignment.Center;
        tm.fontStyle = FontStyle.Bold;
        // Skill hits are larger and gold, normal hits red.
        tm.color = isSkill ? new Color(1f, 0.84f, 0.2f, 1f) : new Color(1f, 0.3f, 0.24f, 1f);
        MeshRenderer mr = textGO.GetComponent<MeshRenderer>();
        // Sorting order 250 puts damage numbers above every other order set in this class,
        // including the UI canvas at 200.
        if (mr != null) mr.sortingOrder = 250;
        textGO.AddComponent<PirateFloatingTextAnimator>();
    }
}
