/*
 * Builds a purely cosmetic layer of sea life, seabed props and water effects around the main
 * camera on clients, and removes itself in batch mode. On Awake it loads sprite sets and optional
 * prefabs per category from Resources, then spawns every group once into lists of value-type
 * records, scattering each item at random inside a box around the camera sized from its
 * orthographic size and aspect. Each Update moves and animates those records and wraps anything
 * leaving the box to the opposite side, so the same objects are reused rather than spawned and
 * destroyed; a large camera jump or re-enabling rescatters them all. Ship wakes come from a
 * preallocated pool handed out round-robin, fed by dolphin leaps and by a periodic scene scan that
 * treats nearby sprite renderers on sorting order 5 as ships. The external visual-effects event
 * shows or hides the whole root, while the public Enable flags hide or skip single groups each
 * frame.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A singleton component; every spawned visual lives under a child root of this GameObject, so
/// destroying it takes all of them with it.
/// </summary>
public class SeaMapEnhancer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, or by EnsureCreated when a component is found in the scene; OnDestroy clears
    /// it only if it still points to this component.
    /// </summary>
    public static SeaMapEnhancer Instance { get; private set; }

    [Header("General & Layer Toggles")]
    [Range(0.4f, 2.5f)] public float GlobalScaleMultiplier = 1.0f;
    /// <summary>
    /// The Enable flags are read every frame, so they can be flipped at runtime; a disabled group
    /// is hidden and its update is skipped, and disabling wakes deactivates every live wake at
    /// once.
    /// </summary>
    public bool EnableDeepWaterTint = true;
    public bool EnableLightRays = true;
    public bool EnableBubbles = true;
    public bool EnableParticles = true;
    public bool EnableCurrentsAndWaves = true;
    public bool EnablePlantsAndCorals = true;
    public bool EnableSeabedProps = true;
    public bool EnableFishAndSchools = true;
    public bool EnableSpecialCreatures = true;
    public bool EnableSeagulls = true;
    public bool EnableShipWakes = true;

    [Header("Sea Plants & Corals")]
    [Range(0, 60)] public int PlantCount = 26;
    [Range(0, 40)] public int CoralCount = 14;
    /// <summary>
    /// Plant scale is a lerp between these bounds using the same random fraction that sets sway
    /// amplitude, so bigger plants also sway further.
    /// </summary>
    public float PlantScaleMin = 0.036f, PlantScaleMax = 0.062f;
    public float CoralScaleMin = 0.030f, CoralScaleMax = 0.048f;
    /// <summary>
    /// Multiplies Time.time inside a sine, so it is an angular rate in radians per second.
    /// </summary>
    public float PlantSwaySpeedMin = 0.75f, PlantSwaySpeedMax = 1.55f;

    [Header("Fish & Schools")]
    [Range(0, 30)] public int SoloFishCount = 8;
    [Range(0, 10)] public int SchoolCount = 4;
    /// <summary>
    /// SchoolSizeMax is inclusive: the spawner passes SchoolSizeMax + 1 to the integer
    /// Random.Range, whose upper bound is exclusive.
    /// </summary>
    [Range(2, 10)] public int SchoolSizeMin = 4, SchoolSizeMax = 6;
    /// <summary>
    /// Read every frame by UpdateFish: fish of one school closer than this push apart, harder the
    /// closer they are.
    /// </summary>
    public float SchoolSeparationDist = 0.015f;
    public float FishScaleMin = 0.022f, FishScaleMax = 0.034f;
    /// <summary>
    /// World units per second; at spawn ClownFish are scaled by 1.15 and BlueFish by 0.92.
    /// </summary>
    public float FishSpeedMin = 0.015f, FishSpeedMax = 0.030f;

    [Header("Other Sea Creatures")]
    [Range(0, 10)] public int SharkCount = 2;
    [Range(0, 10)] public int StingrayCount = 2;
    [Range(0, 12)] public int TurtleCount = 3;
    [Range(0, 8)] public int DolphinCount = 2;
    [Range(0, 16)] public int JellyfishCount = 5;
    [Range(0, 10)] public int OctopusCount = 3;
    [Range(0, 14)] public int CrabCount = 4;
    [Range(0, 16)] public int StarfishCount = 6;

    [Header("Seabed Props")]
    [Range(0, 20)] public int RockCount = 8;
    [Range(0, 20)] public int ShellCount = 6;
    [Range(0, 10)] public int ChestCount = 3;
    [Range(0, 6)] public int ShipwreckCount = 2;

    [Header("Seagulls")]
    [Range(0, 16)] public int SeagullCount = 6;
    /// <summary>
    /// The speed range is read again whenever a gull leaves the side of its box, so runtime edits
    /// reach gulls as they re-enter.
    /// </summary>
    public float SeagullSpeedMin = 0.026f, SeagullSpeedMax = 0.052f;
    public float SeagullScaleMin = 0.024f, SeagullScaleMax = 0.036f;

    [Header("Underwater & Surface FX")]
    [Range(0, 60)] public int BubbleCount = 22;
    [Range(0, 40)] public int ParticleCount = 14;
    [Range(0, 12)] public int CurrentCount = 4;
    [Range(0, 20)] public int SurfaceWaveCount = 7;
    [Range(0, 12)] public int LightRayCount = 5;
    /// <summary>
    /// Fixed at InitializeVisuals; once every slot is used, SpawnWake reuses the next slot in
    /// round-robin order even if it is still fading.
    /// </summary>
    [Range(10, 200)] public int WakePoolSize = 110;
    /// <summary>
    /// Reapplied to the tint sprite every frame, so runtime edits show at once.
    /// </summary>
    [Range(0f, 0.35f)] public float DeepWaterTintAlpha = 0.09f;
    /// <summary>
    /// Light rays read this live every frame, not the copy stored at spawn.
    /// </summary>
    [Range(0f, 0.5f)] public float LightRayMaxAlpha = 0.24f;

    private Camera _mainCam;
    private bool _initialized;
    /// <summary>
    /// Mirrors the external visual-effects toggle; while false Update returns before moving
    /// anything.
    /// </summary>
    private bool _effectsEnabled = true;
    private GameObject _visualRoot;
    /// <summary>
    /// One container per group under _visualRoot, so UpdateToggleVisibility can hide a whole group
    /// with a single SetActive.
    /// </summary>
    private Transform _depthContainer;
    private Transform _seabedContainer;
    private Transform _floraContainer;
    private Transform _creatureContainer;
    private Transform _fishContainer;
    private Transform _fxContainer;
    private Transform _wakeContainer;
    private Transform _birdContainer;

    /// <summary>
    /// The item types are structs kept in lists: update loops copy an entry, change it and must
    /// write it back with list[i] = item for field changes to persist, while changes made through
    /// Tr or Sr persist without that because they are references.
    /// </summary>
    private struct FloraItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public float BaseRot;
        public float SwayAmp;
        public float SwaySpeed;
        public float Phase;
        public Vector3 BaseScale;
        /// <summary>
        /// Reapplied every frame after movement, so drifting never changes an item's depth.
        /// </summary>
        public float ZPos;
        public bool IsCoral;
        public bool MirrorX;
    }

    private struct SeabedPropItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public Animator Anim;
        public bool IsChest;
        public bool IsShell;
        public float Phase;
        public float BaseAlpha;
        public Vector3 BaseScale;
        public float ZPos;
        public float BaseRot;
        public Color BaseColor;
    }

    private struct CrustaceanItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public bool IsCrab;
        public float MoveDir;
        public float Speed;
        /// <summary>
        /// A crab's x stays within OriginX ± PatrolHalfSpan, and MoveDir flips sign at each end.
        /// </summary>
        public float PatrolHalfSpan;
        /// <summary>
        /// Shifted by the same amount as the crab whenever the crab wraps, so the patrol range
        /// travels with it.
        /// </summary>
        public float OriginX;
        public float Phase;
        public Vector3 BaseScale;
        public float ZPos;
    }

    private struct JellyItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public float Phase;
        public float PulseSpeed;
        public float FloatSpeed;
        public Vector2 Drift;
        public Vector3 BaseScale;
        public Color BaseColor;
        public float ZPos;
    }

    private struct LargeSwimmerItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public Animator Anim;
        public Sprite[] Frames;
        public int Kind; // 0 Shark, 1 Stingray, 2 Turtle, 3 Dolphin
        public Vector2 Heading;
        public float Speed;
        public float TurnAmp;
        public float TurnFreq;
        public float Phase;
        public Vector3 BaseScale;
        public float ZPos;
        /// <summary>
        /// Leap state is used only for dolphins (Kind 3): LeapProgress runs from 0 to 1 over one
        /// leap and NextLeapTime is in Time.time seconds.
        /// </summary>
        public bool IsLeaping;
        public float LeapProgress;
        public float NextLeapTime;
        public Vector3 LeapStartScale;
    }

    private struct FishItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public Animator Anim;
        public Sprite[] Frames;
        /// <summary>
        /// Solo fish carry -1 in both fields; a school's leader carries its own list index as
        /// LeaderIndex, which keeps it out of the follower steering.
        /// </summary>
        public int SchoolId;
        public int LeaderIndex;
        public float Speed;
        public float TurnAmp;
        public float TurnFreq;
        public float BobFreq;
        public float Phase;
        public Vector2 Heading;
        public Vector3 BaseScale;
        public float ZPos;
        /// <summary>
        /// Frames per second for the manual sprite-frame fallback used when the fish has no
        /// Animator with a controller.
        /// </summary>
        public float AnimRate;
    }

    private struct BirdItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public Animator Anim;
        public Transform ShadowTr;
        public SpriteRenderer ShadowSr;
        public Sprite[] Frames;
        public Vector2 Velocity;
        public float FlapSpeed;
        public float FlapPhase;
        public float SoarPhase;
        /// <summary>
        /// Multiplies the gull's scale and its shadow offset; rerolled each time the gull wraps off
        /// a side.
        /// </summary>
        public float Altitude;
        public Vector3 BaseScale;
    }

    private struct WakeItem
    {
        public GameObject Go;
        public Transform Tr;
        public SpriteRenderer Sr;
        /// <summary>
        /// Active mirrors Go's active state; Age counts up in seconds until it reaches Lifetime.
        /// </summary>
        public bool Active;
        public float Age;
        public float Lifetime;
        public Vector3 StartScale;
        public Vector3 EndScale;
        public Vector2 Velocity;
    }

    private struct BubbleItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public float RiseSpeed;
        public float WobbleFreq;
        public float WobbleAmp;
        public float Phase;
        public float BaseAlpha;
        public Vector3 BaseScale;
        public float ZPos;
        /// <summary>
        /// Bubbles and particles share one list; this flag picks which Enable flag, rise speed
        /// range and glow curve applies.
        /// </summary>
        public bool IsParticle;
    }

    private struct FlowFxItem
    {
        public Transform Tr;
        public SpriteRenderer Sr;
        public Sprite[] Frames;
        public int Kind; // 0 current, 1 surface wave, 2 light ray
        public float Phase;
        public float Freq;
        public float MaxAlpha;
        public float SpinSpeed;
        public Vector2 Drift;
        public Vector3 BaseScale;
        public float ZPos;
        public Color BaseColor;
    }

    /// <summary>
    /// A class rather than a struct so one instance is shared by _trackedShips and _shipLookup, and
    /// edits made in the update loop stick without write-back.
    /// </summary>
    private class TrackedShip
    {
        public Transform Transform;
        /// <summary>
        /// Position seen on the last processed frame, used for per-frame speed; LastWakePos is
        /// where the latest wake spawned, and Cooldown is seconds until another may spawn.
        /// </summary>
        public Vector3 LastPos;
        public Vector3 LastWakePos;
        public float Cooldown;
    }

    /// <summary>
    /// Sprites per category, sorted by trailing number; categories with nothing loaded hold an
    /// empty array, so lookups never yield null.
    /// </summary>
    private readonly Dictionary<string, Sprite[]> _spriteCache = new Dictionary<string, Sprite[]>(32);
    /// <summary>
    /// Only categories whose PF_ prefab exists get an entry; the rest fall back to bare sprite
    /// objects.
    /// </summary>
    private readonly Dictionary<string, GameObject> _prefabCache = new Dictionary<string, GameObject>(32);
    private readonly List<FloraItem> _flora = new List<FloraItem>(44);
    private readonly List<SeabedPropItem> _seabedProps = new List<SeabedPropItem>(24);
    private readonly List<FishItem> _fish = new List<FishItem>(48);
    private readonly List<LargeSwimmerItem> _swimmers = new List<LargeSwimmerItem>(16);
    private readonly List<JellyItem> _jellies = new List<JellyItem>(16);
    private readonly List<CrustaceanItem> _crustaceans = new List<CrustaceanItem>(12);
    private readonly List<BirdItem> _birds = new List<BirdItem>(16);
    private readonly List<BubbleItem> _bubbles = new List<BubbleItem>(64);
    private readonly List<FlowFxItem> _flowFx = new List<FlowFxItem>(32);
    private readonly List<WakeItem> _wakePool = new List<WakeItem>(120);
    private readonly List<TrackedShip> _trackedShips = new List<TrackedShip>(32);
    /// <summary>
    /// Keyed by the instance ID of the transform chosen for a ship, so each ship is added only once
    /// however many renderers match.
    /// </summary>
    private readonly Dictionary<int, TrackedShip> _shipLookup = new Dictionary<int, TrackedShip>(32);
    /// <summary>
    /// Scratch list reused on each scan, since entries cannot be removed from the dictionary while
    /// it is enumerated.
    /// </summary>
    private readonly List<int> _staleShipKeys = new List<int>(16);

    private SpriteRenderer _deepTintSr;
    private Texture2D _whitePixelTex;
    private Sprite _whitePixelSprite;
    private Texture2D _shadowTex;
    private Sprite _shadowSprite;
    /// <summary>
    /// Next pool slot SpawnWake will take, cycling from 0 to Count - 1.
    /// </summary>
    private int _wakeCursor;
    /// <summary>
    /// Time.time after which the next ship scan may run.
    /// </summary>
    private float _nextShipScanTime;
    /// <summary>
    /// The flag stays false until the first Update, so the first frame never compares against a
    /// default center and never triggers a rebase.
    /// </summary>
    private Vector2 _lastCamCenter;
    private bool _hasCamCenter;

    /// <summary>
    /// Returns null in batch mode, so callers must handle null; otherwise returns the singleton,
    /// adopting one already in the scene before creating a new one.
    /// </summary>
    public static SeaMapEnhancer EnsureCreated()
    {
        if (Application.isBatchMode) return null;
        if (Instance != null) return Instance;
        SeaMapEnhancer existing = FindFirstObjectByType<SeaMapEnhancer>();
        if (existing != null)
        {
            Instance = existing;
            return existing;
        }
        GameObject go = new GameObject("SeaMapEnhancer");
        // AddComponent on this new active GameObject runs Awake at once, which sets Instance and
        // builds the visuals before the component is returned.
        return go.AddComponent<SeaMapEnhancer>();
    }

    private void Awake()
    {
        // Headless runs get no visuals at all, which also keeps the ship scans and per-frame work
        // off servers.
        if (Application.isBatchMode)
        {
            Destroy(gameObject);
            return;
        }
        // A second copy destroys its own GameObject; its OnDestroy then leaves Instance pointing
        // at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        gameObject.layer = 0;

        // InitializeVisuals must run before SetEffectsEnabled: that call needs _visualRoot to
        // exist to hide it, and needs _initialized set to rescatter.
        CanvasController.OnVisualEffectsToggled += SetEffectsEnabled;
        InitializeVisuals();
        SetEffectsEnabled(CanvasController.VisualEffectsEnabled);
    }

    private void OnDestroy()
    {
        // Runtime-made textures and sprites are not freed with the GameObject, so they are
        // destroyed explicitly; the spawned objects go with this GameObject as its children.
        CanvasController.OnVisualEffectsToggled -= SetEffectsEnabled;
        if (Instance == this) Instance = null;
        if (_whitePixelSprite != null) Destroy(_whitePixelSprite);
        if (_whitePixelTex != null) Destroy(_whitePixelTex);
        if (_shadowSprite != null) Destroy(_shadowSprite);
        if (_shadowTex != null) Destroy(_shadowTex);
    }

    /// <summary>
    /// Subscribed to the external toggle event; the flag alone stops Update, and the root's active
    /// state hides everything.
    /// </summary>
    public void SetEffectsEnabled(bool enabled)
    {
        _effectsEnabled = enabled;
        if (_visualRoot != null) _visualRoot.SetActive(enabled);
        // Nothing moves while disabled, so on re-enable every item is rescattered around the
        // camera's current position and leftover wakes are cleared.
        if (enabled && _initialized) RebasePoolsAroundCamera(true);
    }

    private void LoadResources()
    {
        // These strings are folder names under SeaLife/Sprites, prefab name suffixes and
        // dictionary keys at once; the spawners look groups up by the same strings.
        string[] categories = {
            "Seagull", "Bubble", "YellowFish", "BlueFish", "ClownFish", "Shark", "Stingray", "Turtle", "Dolphin",
            "Seaweed", "WaterPlant", "CoralRed", "CoralPurple", "SeaGrass", "Jellyfish", "Octopus", "Crab", "Starfish",
            "SeaRock", "Seashell", "TreasureChest", "Shipwreck", "WaterCurrent", "WaterWave", "LightRays", "Particles"
        };

        foreach (string cat in categories)
        {
            string dir = "SeaLife/Sprites/" + cat;
            Sprite[] frames = Resources.LoadAll<Sprite>(dir);
            // Sorts by the number after the last underscore so that, for example, a name ending in
            // _2 comes before one ending in _10.
            if (frames != null && frames.Length > 1)
                System.Array.Sort(frames, CompareSpriteNamesNumeric);
            _spriteCache[cat] = frames ?? new Sprite[0];
            GameObject prefab = Resources.Load<GameObject>("SeaLife/Prefabs/PF_" + cat);
            if (prefab != null) _prefabCache[cat] = prefab;
        }

        // A 2×2 texture at 2 pixels per unit gives a sprite one world unit square with a centered
        // pivot; the deep-water tint stretches it by 4.
        _whitePixelTex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        _whitePixelTex.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white });
        _whitePixelTex.Apply(false, true);
        _whitePixelSprite = Sprite.Create(_whitePixelTex, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f), 2f);

        // Builds a soft round blob for seagull shadows: alpha is (1 - d²)² for the distance d from
        // the center in normalized units, clamped to 0 past radius 1.
        _shadowTex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        {
            Color[] pix = new Color[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                // Maps pixel rows 0..31 to -1..1; for example a pixel at nx 0.5, ny 0 has d² 0.25,
                // a 0.75 and alpha 0.5625.
                float ny = (y - 15.5f) / 15.5f;
                for (int x = 0; x < 32; x++)
                {
                    float nx = (x - 15.5f) / 15.5f;
                    float d2 = nx * nx + ny * ny;
                    float a = Mathf.Clamp01(1f - d2);
                    pix[y * 32 + x] = new Color(1f, 1f, 1f, a * a);
                }
            }
            _shadowTex.SetPixels(pix);
            _shadowTex.Apply(false, true);
            // 32 pixels per unit over 32 pixels makes the shadow sprite one world unit wide before
            // scaling.
            _shadowSprite = Sprite.Create(_shadowTex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32f);
        }
    }

    /// <summary>
    /// Null sprites sort first; otherwise the trailing integer decides, and equal numbers fall back
    /// to an ordinal name comparison so the order is deterministic.
    /// </summary>
    private static int CompareSpriteNamesNumeric(Sprite a, Sprite b)
    {
        if (a == null && b == null) return 0;
        if (a == null) return -1;
        if (b == null) return 1;
        int na = ExtractTrailingInt(a.name);
        int nb = ExtractTrailingInt(b.name);
        if (na != nb) return na.CompareTo(nb);
        return string.CompareOrdinal(a.name, b.name);
    }

    /// <summary>
    /// Takes the digits after the last underscore: "Fish_12" gives 12, while "Fish" or "Fish_a"
    /// give 0 and so sort together ahead of numbered names.
    /// </summary>
    private static int ExtractTrailingInt(string name)
    {
        if (string.IsNullOrEmpty(name)) return 0;
        int us = name.LastIndexOf('_');
        if (us >= 0 && us + 1 < name.Length && int.TryParse(name.Substring(us + 1), out int n))
            return n;
        return 0;
    }

    /// <summary>
    /// Wraps any hint into range by absolute value modulo length: with 3 frames, index 7 gives
    /// frame 1 and index -4 also gives frame 1; returns null when the category has no sprites.
    /// </summary>
    private Sprite GetSprite(string category, int index)
    {
        if (_spriteCache.TryGetValue(category, out Sprite[] frames) && frames != null && frames.Length > 0)
        {
            int len = frames.Length;
            int idx = Mathf.Abs(index) % len;
            return frames[idx];
        }
        return null;
    }

    /// <summary>
    /// Never returns null; items keep the cached array itself rather than a copy.
    /// </summary>
    private Sprite[] GetSprites(string category)
    {
        _spriteCache.TryGetValue(category, out Sprite[] frames);
        return frames ?? new Sprite[0];
    }

    /// <summary>
    /// With a prefab it instantiates it and keeps any Animator; without one it builds a bare sprite
    /// object. Either way it forces layer 0 and the Default sorting layer with the requested order.
    /// </summary>
    private GameObject SpawnCategoryObject(string category, string nameOverride, Transform parent, int sortingOrder, int frameHint, out SpriteRenderer sr, out Animator anim)
    {
        GameObject go;
        if (_prefabCache.TryGetValue(category, out GameObject prefab) && prefab != null)
        {
            go = Instantiate(prefab, parent, false);
            go.name = nameOverride;
            sr = go.GetComponent<SpriteRenderer>();
            if (sr == null) sr = go.AddComponent<SpriteRenderer>();
            anim = go.GetComponent<Animator>();
            // Animator.Play with state hash 0 sets the current state's time, here a random
            // normalized time, so copies of one prefab do not animate in lockstep.
            if (anim != null && anim.runtimeAnimatorController != null)
                anim.Play(0, 0, Random.value);
        }
        else
        {
            go = new GameObject(nameOverride);
            go.transform.SetParent(parent, false);
            sr = go.AddComponent<SpriteRenderer>();
            anim = null;
        }
        go.layer = 0;
        sr.sortingLayerName = "Default";
        sr.sortingOrder = sortingOrder;
        // The cached frame is assigned unless the object already has both a sprite and an
        // Animator; bare objects and Animator-less prefabs always get it.
        if (sr.sprite == null || anim == null)
        {
            Sprite frame = GetSprite(category, frameHint);
            if (frame != null) sr.sprite = frame;
        }
        return go;
    }

    /// <summary>
    /// Requires _visualRoot to exist, so it can only be called during InitializeVisuals after the
    /// root is created.
    /// </summary>
    private Transform CreateContainer(string containerName)
    {
        var go = new GameObject(containerName);
        go.layer = 0;
        go.transform.SetParent(_visualRoot.transform, false);
        return go.transform;
    }

    /// <summary>
    /// Runs once; _initialized is set only at the end, so Update and SetEffectsEnabled ignore a
    /// half-built state.
    /// </summary>
    private void InitializeVisuals()
    {
        if (_initialized) return;
        // If no camera is tagged main yet, the spawners use a center of zero and the default
        // bounds, and Update keeps retrying Camera.main.
        _mainCam = Camera.main;
        LoadResources();

        _visualRoot = new GameObject("SeaMapEnhancerRoot");
        _visualRoot.transform.SetParent(transform, false);
        _visualRoot.layer = 0;

        _depthContainer = CreateContainer("DepthAtmosphere");
        _seabedContainer = CreateContainer("SeabedProps");
        _floraContainer = CreateContainer("UnderwaterFlora");
        _creatureContainer = CreateContainer("SeaCreatures");
        _fishContainer = CreateContainer("FishAndSchools");
        _fxContainer = CreateContainer("UnderwaterFX");
        _wakeContainer = CreateContainer("ShipWakes");
        _birdContainer = CreateContainer("FlyingSeagulls");

        Vector2 camCenter = GetCameraCenter();
        GetPoolBounds(out float halfW, out float halfH);

        GameObject tintObj = new GameObject("DeepWaterMist");
        tintObj.layer = 0;
        tintObj.transform.SetParent(_depthContainer, false);
        // Centered on the camera at z 0.295 and four units square; UpdateToggleVisibility
        // recenters it every frame.
        tintObj.transform.position = new Vector3(camCenter.x, camCenter.y, 0.295f);
        tintObj.transform.localScale = new Vector3(4.0f, 4.0f, 1f);
        _deepTintSr = tintObj.AddComponent<SpriteRenderer>();
        _deepTintSr.sprite = _whitePixelSprite;
        _deepTintSr.sortingLayerName = "Default";
        _deepTintSr.sortingOrder = 2;
        _deepTintSr.color = new Color(0.03f, 0.22f, 0.42f, DeepWaterTintAlpha);

        SpawnSeabedProps(camCenter, halfW, halfH);
        SpawnPlantsAndCorals(camCenter, halfW, halfH);
        SpawnSpecialCreatures(camCenter, halfW, halfH);
        SpawnFishAndSchools(camCenter, halfW, halfH);
        SpawnUnderwaterAndSurfaceFx(camCenter, halfW, halfH);
        BuildWakePool();
        SpawnSeagulls(camCenter, halfW, halfH);
        _initialized = true;
    }

    /// <summary>
    /// Five prop kinds share one list; IsChest and IsShell pick the animation, and only starfish
    /// get a nonzero BaseRot, so shipwrecks and rocks stay still apart from wrapping.
    /// </summary>
    private void SpawnSeabedProps(Vector2 camCenter, float halfW, float halfH)
    {
        for (int i = 0; i < ShipwreckCount; i++)
        {
            var go = SpawnCategoryObject("Shipwreck", "Shipwreck_" + i, _seabedContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(0.048f, 0.068f);
            // A negative x scale mirrors the sprite; the sign is kept in BaseScale so later
            // rescaling preserves it.
            float mx = Random.value > 0.5f ? -1f : 1f;
            Vector3 baseScale = new Vector3(sc * mx, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.34f);
            Color baseColor = new Color(0.62f, 0.78f, 0.90f, 0.62f);
            sr.color = baseColor;
            _seabedProps.Add(new SeabedPropItem
            {
                Tr = go.transform, Sr = sr, Anim = anim, ZPos = 0.34f,
                BaseScale = baseScale, BaseColor = baseColor, BaseAlpha = 0.62f
            });
        }

        for (int i = 0; i < RockCount; i++)
        {
            var go = SpawnCategoryObject("SeaRock", "SeaRock_" + i, _seabedContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(0.036f, 0.055f);
            float mx = Random.value > 0.5f ? -1f : 1f;
            Vector3 baseScale = new Vector3(sc * mx, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.33f);
            Color baseColor = new Color(0.64f, 0.80f, 0.94f, 0.65f);
            sr.color = baseColor;
            _seabedProps.Add(new SeabedPropItem
            {
                Tr = go.transform, Sr = sr, Anim = anim, ZPos = 0.33f,
                BaseScale = baseScale, BaseColor = baseColor, BaseAlpha = 0.65f, Phase = Random.Range(0f, 6.28f)
            });
        }

        for (int i = 0; i < ChestCount; i++)
        {
            // Chests always ask for frame 0, relying on their Animator, if any, for variation.
            var go = SpawnCategoryObject("TreasureChest", "TreasureChest_" + i, _seabedContainer, 2, 0, out SpriteRenderer sr, out Animator anim);
            if (anim != null) anim.speed = Random.Range(0.75f, 1.15f);
            float sc = Random.Range(0.032f, 0.044f);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.31f);
            Color baseColor = new Color(0.86f, 0.92f, 0.96f, 0.78f);
            sr.color = baseColor;
            _seabedProps.Add(new SeabedPropItem
            {
                Tr = go.transform, Sr = sr, Anim = anim, IsChest = true, ZPos = 0.31f,
                BaseScale = baseScale, BaseColor = baseColor, BaseAlpha = 0.78f, Phase = Random.Range(0f, 6.28f)
            });
        }

        for (int i = 0; i < ShellCount; i++)
        {
            var go = SpawnCategoryObject("Seashell", "Seashell_" + i, _seabedContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(0.022f, 0.032f);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.305f);
            Color baseColor = new Color(0.76f, 0.88f, 0.95f, 0.68f);
            sr.color = baseColor;
            _seabedProps.Add(new SeabedPropItem
            {
                Tr = go.transform, Sr = sr, Anim = anim, IsShell = true, ZPos = 0.305f,
                BaseScale = baseScale, BaseColor = baseColor, BaseAlpha = 0.68f, Phase = Random.Range(0f, 6.28f)
            });
        }

        for (int i = 0; i < StarfishCount; i++)
        {
            var go = SpawnCategoryObject("Starfish", "Starfish_" + i, _seabedContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(0.018f, 0.027f);
            // The tilt is stored as BaseRot, which later marks starfish for the slow rocking in
            // UpdateSeabedProps.
            float rot = Random.Range(-25f, 25f);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.rotation = Quaternion.Euler(0f, 0f, rot);
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.3f);
            Color baseColor = new Color(0.76f, 0.88f, 0.94f, 0.68f);
            sr.color = baseColor;
            _seabedProps.Add(new SeabedPropItem
            {
                Tr = go.transform, Sr = sr, Anim = anim, ZPos = 0.3f,
                BaseScale = baseScale, BaseColor = baseColor, BaseAlpha = 0.68f, BaseRot = rot, Phase = Random.Range(0f, 6.28f)
            });
        }
    }

    private void SpawnPlantsAndCorals(Vector2 camCenter, float halfW, float halfH)
    {
        string[] plantTypes = { "Seaweed", "WaterPlant", "SeaGrass" };
        for (int i = 0; i < PlantCount; i++)
        {
            // Plant types cycle by index; with 26 plants that gives 9 Seaweed, 9 WaterPlant and 8
            // SeaGrass.
            string cat = plantTypes[i % plantTypes.Length];
            // A random hint from 0 to 4, wrapped by GetSprite to however many frames the category
            // has.
            int frameHint = Random.Range(0, 5);
            var go = SpawnCategoryObject(cat, cat + "_" + i, _floraContainer, 2, frameHint, out SpriteRenderer sr, out Animator anim);
            float depthFrac = Random.value;
            // One fraction drives both scale and sway: at 0.5 the default ranges give scale 0.049
            // and a sway amplitude of 7.85 degrees.
            float sc = Mathf.Lerp(PlantScaleMin, PlantScaleMax, depthFrac);
            float mx = Random.value > 0.5f ? -1f : 1f;
            Vector3 baseScale = new Vector3(sc * mx, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.28f);
            float tint = Random.Range(0.78f, 0.95f);
            // Dims the cool base tint uniformly by 78–95%, giving plants slightly varied
            // brightness.
            sr.color = new Color(0.66f * tint, 0.88f * tint, 0.90f * tint, Random.Range(0.62f, 0.78f));
            float amp = Mathf.Lerp(3.2f, 12.5f, depthFrac);
            _flora.Add(new FloraItem
            {
                Tr = go.transform, Sr = sr, BaseRot = Random.Range(-6f, 6f), SwayAmp = amp,
                SwaySpeed = Random.Range(PlantSwaySpeedMin, PlantSwaySpeedMax), Phase = Random.Range(0f, Mathf.PI * 2f),
                BaseScale = baseScale, ZPos = 0.28f, IsCoral = false, MirrorX = mx < 0f
            });
        }

        for (int i = 0; i < CoralCount; i++)
        {
            // Even indices get red coral and odd indices purple.
            string cat = (i % 2 == 0) ? "CoralRed" : "CoralPurple";
            int frameHint = Random.Range(0, 5);
            var go = SpawnCategoryObject(cat, cat + "_" + i, _floraContainer, 2, frameHint, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(CoralScaleMin, CoralScaleMax);
            float mx = Random.value > 0.5f ? -1f : 1f;
            Vector3 baseScale = new Vector3(sc * mx, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.275f);
            float tint = Random.Range(0.76f, 0.94f);
            sr.color = new Color(0.74f * tint, 0.84f * tint, 0.94f * tint, Random.Range(0.64f, 0.80f));
            _flora.Add(new FloraItem
            {
                Tr = go.transform, Sr = sr, BaseRot = Random.Range(-4f, 4f), SwayAmp = Random.Range(1.6f, 3.6f),
                SwaySpeed = Random.Range(0.55f, 1.05f), Phase = Random.Range(0f, Mathf.PI * 2f),
                BaseScale = baseScale, ZPos = 0.275f, IsCoral = true, MirrorX = mx < 0f
            });
        }
    }

    /// <summary>
    /// Octopuses go into the crustacean list with IsCrab false and zero speed, so they only pulse
    /// and rock in place.
    /// </summary>
    private void SpawnSpecialCreatures(Vector2 camCenter, float halfW, float halfH)
    {
        for (int i = 0; i < OctopusCount; i++)
        {
            var go = SpawnCategoryObject("Octopus", "Octopus_" + i, _creatureContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            if (anim != null) anim.speed = Random.Range(0.7f, 1.1f);
            float sc = Random.Range(0.028f, 0.038f);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;
            Vector3 pos = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.268f);
            go.transform.position = pos;
            sr.color = new Color(0.74f, 0.86f, 0.96f, 0.72f);
            _crustaceans.Add(new CrustaceanItem
            {
                Tr = go.transform, Sr = sr, IsCrab = false, OriginX = pos.x, Speed = 0f,
                PatrolHalfSpan = 0f, MoveDir = 1f, Phase = Random.Range(0f, 6.28f),
                BaseScale = baseScale, ZPos = 0.268f
            });
        }

        for (int i = 0; i < CrabCount; i++)
        {
            var go = SpawnCategoryObject("Crab", "Crab_" + i, _creatureContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            if (anim != null) anim.speed = Random.Range(0.85f, 1.25f);
            float sc = Random.Range(0.020f, 0.028f);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;
            Vector3 pos = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.262f);
            go.transform.position = pos;
            sr.color = new Color(0.76f, 0.86f, 0.94f, 0.72f);
            _crustaceans.Add(new CrustaceanItem
            {
                Tr = go.transform, Sr = sr, IsCrab = true, OriginX = pos.x,
                Speed = Random.Range(0.008f, 0.015f), PatrolHalfSpan = Random.Range(0.028f, 0.055f),
                MoveDir = Random.value > 0.5f ? 1f : -1f, Phase = Random.Range(0f, 6.28f),
                BaseScale = baseScale, ZPos = 0.262f
            });
        }

        for (int i = 0; i < JellyfishCount; i++)
        {
            var go = SpawnCategoryObject("Jellyfish", "Jellyfish_" + i, _creatureContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            if (anim != null) anim.speed = Random.Range(0.75f, 1.15f);
            float sc = Random.Range(0.026f, 0.036f);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.225f);
            Color baseColor = new Color(0.78f, 0.86f, 1f, 0.72f);
            sr.color = baseColor;
            _jellies.Add(new JellyItem
            {
                Tr = go.transform, Sr = sr, Phase = Random.Range(0f, 6.28f),
                PulseSpeed = Random.Range(1.8f, 2.8f), FloatSpeed = Random.Range(0.006f, 0.012f),
                Drift = new Vector2(Random.Range(-0.004f, 0.004f), Random.Range(0.004f, 0.009f)),
                BaseScale = baseScale, BaseColor = baseColor, ZPos = 0.225f
            });
        }

        // Arguments after the category are the kind code, count, scale range, speed range and
        // fixed z for that species.
        SpawnSwimmersKind("Shark", 0, SharkCount, 0.046f, 0.064f, 0.009f, 0.014f, 0.245f, camCenter, halfW, halfH);
        SpawnSwimmersKind("Stingray", 1, StingrayCount, 0.036f, 0.050f, 0.010f, 0.016f, 0.240f, camCenter, halfW, halfH);
        SpawnSwimmersKind("Turtle", 2, TurtleCount, 0.028f, 0.038f, 0.009f, 0.015f, 0.232f, camCenter, halfW, halfH);
        SpawnSwimmersKind("Dolphin", 3, DolphinCount, 0.036f, 0.048f, 0.022f, 0.032f, 0.22f, camCenter, halfW, halfH);
    }

    /// <summary>
    /// Every swimmer gets a random heading and a first leap time 5–16 seconds after spawn, though
    /// only dolphins ever use it.
    /// </summary>
    private void SpawnSwimmersKind(string cat, int kind, int count, float minSc, float maxSc, float minSpd, float maxSpd, float zPos, Vector2 camCenter, float halfW, float halfH)
    {
        var frames = GetSprites(cat);
        for (int i = 0; i < count; i++)
        {
            var go = SpawnCategoryObject(cat, cat + "_" + i, _creatureContainer, 2, 0, out SpriteRenderer sr, out Animator anim);
            if (anim != null) anim.speed = Random.Range(0.8f, 1.15f);
            float sc = Random.Range(minSc, maxSc);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), zPos);
            sr.color = new Color(0.76f, 0.88f, 0.98f, 0.78f);
            float ang = Random.Range(0f, Mathf.PI * 2f);
            Vector2 h = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            _swimmers.Add(new LargeSwimmerItem
            {
                Tr = go.transform, Sr = sr, Anim = anim, Frames = frames, Kind = kind,
                Heading = h.normalized, Speed = Random.Range(minSpd, maxSpd),
                TurnAmp = kind == 3 ? 0.35f : 0.20f, TurnFreq = kind == 3 ? 0.55f : 0.35f,
                Phase = Random.Range(0f, Mathf.PI * 2f), BaseScale = baseScale, ZPos = zPos,
                IsLeaping = false, LeapProgress = 0f, NextLeapTime = Time.time + Random.Range(5f, 16f),
                LeapStartScale = baseScale
            });
        }
    }

    private void SpawnFishAndSchools(Vector2 camCenter, float halfW, float halfH)
    {
        // Solo fish cycle Yellow, Blue, Clown by index, while schools start one species later so
        // school 0 is BlueFish.
        string[] speciesCats = { "YellowFish", "BlueFish", "ClownFish" };
        for (int i = 0; i < SoloFishCount; i++)
        {
            string sp = speciesCats[i % speciesCats.Length];
            SpawnSingleFish(sp, "SoloFish_" + i, -1, -1, camCenter, halfW, halfH, Vector2.zero, Vector3.zero, false);
        }

        for (int s = 0; s < SchoolCount; s++)
        {
            string sp = speciesCats[(s + 1) % speciesCats.Length];
            int size = Random.Range(SchoolSizeMin, SchoolSizeMax + 1);
            float ang = Random.Range(0f, Mathf.PI * 2f);
            Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            Vector3 center = new Vector3(camCenter.x + Random.Range(-halfW * 0.9f, halfW * 0.9f), camCenter.y + Random.Range(-halfH * 0.9f, halfH * 0.9f), 0.23f);
            // The index the first fish of this school will receive, so that fish becomes the
            // leader the others follow.
            int leaderIdx = _fish.Count;
            for (int f = 0; f < size; f++)
            {
                // The leader sits exactly on the school center and followers are scattered up to
                // 0.025 units across and 0.02 up or down.
                Vector3 pos = (f == 0) ? center : center + new Vector3(Random.Range(-0.025f, 0.025f), Random.Range(-0.020f, 0.020f), 0f);
                SpawnSingleFish(sp, "SchoolFish_" + s + "_" + f, s, leaderIdx, camCenter, halfW, halfH, dir, pos, true);
            }
        }
    }

    /// <summary>
    /// hasOverride selects school placement, with a jittered shared heading and given position,
    /// over random solo placement.
    /// </summary>
    private void SpawnSingleFish(string speciesCat, string objName, int schoolId, int leaderIdx, Vector2 camCenter, float halfW, float halfH, Vector2 dirOverride, Vector3 posOverride, bool hasOverride)
    {
        var go = SpawnCategoryObject(speciesCat, objName, _fishContainer, 2, 0, out SpriteRenderer sr, out Animator anim);
        if (anim != null) anim.speed = Random.Range(0.85f, 1.30f);

        float speedScale = 1f;
        float scaleMod = Random.Range(FishScaleMin, FishScaleMax);
        // Example: a ClownFish rolling scale 0.030 ends at 0.0276 and swims 15% faster.
        if (speciesCat == "ClownFish") { speedScale = 1.15f; scaleMod *= 0.92f; }
        else if (speciesCat == "BlueFish") { speedScale = 0.92f; scaleMod *= 1.04f; }

        Vector3 baseScale = new Vector3(scaleMod, scaleMod, 1f);
        go.transform.localScale = baseScale;

        Vector2 heading;
        Vector3 pos;
        if (hasOverride)
        {
            // Each follower's heading is the school direction plus up to ±0.15 of noise per axis,
            // renormalized.
            Vector2 noisy = dirOverride + new Vector2(Random.Range(-0.15f, 0.15f), Random.Range(-0.15f, 0.15f));
            heading = noisy.normalized;
            pos = posOverride;
        }
        else
        {
            float ang = Random.Range(0f, Mathf.PI * 2f);
            heading = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            pos = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.23f);
        }
        // Fish depth is forced to 0.23 whichever branch chose the position.
        pos.z = 0.23f;
        go.transform.position = pos;

        sr.color = new Color(0.78f, 0.90f, 0.98f, 0.78f);
        _fish.Add(new FishItem
        {
            Tr = go.transform, Sr = sr, Anim = anim, Frames = GetSprites(speciesCat), SchoolId = schoolId, LeaderIndex = leaderIdx,
            Speed = Random.Range(FishSpeedMin, FishSpeedMax) * speedScale,
            TurnAmp = Random.Range(0.25f, 0.65f), TurnFreq = Random.Range(0.55f, 1.25f),
            BobFreq = Random.Range(1.8f, 3.0f), Phase = Random.Range(0f, Mathf.PI * 2f),
            Heading = heading.normalized, BaseScale = baseScale, ZPos = 0.23f,
            AnimRate = Random.Range(8f, 12f)
        });
    }

    /// <summary>
    /// Light rays, currents and surface waves go into one list tagged by Kind; bubbles and
    /// particles go into another tagged by IsParticle.
    /// </summary>
    private void SpawnUnderwaterAndSurfaceFx(Vector2 camCenter, float halfW, float halfH)
    {
        var lightRaySprites = GetSprites("LightRays");
        for (int i = 0; i < LightRayCount; i++)
        {
            var go = SpawnCategoryObject("LightRays", "LightRay_" + i, _fxContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            float sx = Random.Range(0.055f, 0.088f);
            float sy = Random.Range(0.110f, 0.165f);
            Vector3 bs = new Vector3(sx, sy, 1f);
            go.transform.localScale = bs;
            go.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(-6f, 6f));
            // Rays sit in a band 72% of the box half-height above the camera center, not across
            // the whole box.
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + halfH * 0.72f + Random.Range(-0.02f, 0.02f), 0.17f);
            Color baseColor = new Color(0.75f, 0.94f, 1f, LightRayMaxAlpha * 0.6f);
            sr.color = baseColor;
            _flowFx.Add(new FlowFxItem
            {
                Tr = go.transform, Sr = sr, Frames = lightRaySprites, Kind = 2,
                Phase = Random.Range(0f, 6.28f), Freq = Random.Range(0.45f, 0.85f), MaxAlpha = LightRayMaxAlpha,
                Drift = new Vector2(Random.Range(0.002f, 0.005f), 0f),
                BaseScale = bs, ZPos = 0.17f, BaseColor = baseColor
            });
        }

        var currentFrames = GetSprites("WaterCurrent");
        for (int i = 0; i < CurrentCount; i++)
        {
            var go = SpawnCategoryObject("WaterCurrent", "WaterCurrent_" + i, _fxContainer, 2, i, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(0.036f, 0.055f);
            Vector3 bs = new Vector3(sc, sc, 1f);
            go.transform.localScale = bs;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.19f);
            Color baseColor = new Color(0.72f, 0.93f, 1f, 0.26f);
            sr.color = baseColor;
            _flowFx.Add(new FlowFxItem
            {
                Tr = go.transform, Sr = sr, Frames = currentFrames, Kind = 0,
                Phase = Random.Range(0f, 6.28f), Freq = Random.Range(0.55f, 1.00f), MaxAlpha = 0.34f,
                SpinSpeed = ((i % 2 == 0) ? 1f : -1f) * Random.Range(10f, 20f),
                Drift = new Vector2(Random.Range(0.004f, 0.008f), Random.Range(-0.003f, 0.003f)),
                BaseScale = bs, ZPos = 0.19f, BaseColor = baseColor
            });
        }

        var waveFrames = GetSprites("WaterWave");
        for (int i = 0; i < SurfaceWaveCount; i++)
        {
            // Waves use sorting order 3, one above the underwater effects.
            var go = SpawnCategoryObject("WaterWave", "WaterWave_" + i, _fxContainer, 3, i, out SpriteRenderer sr, out Animator anim);
            float sx = Random.Range(0.022f, 0.034f);
            float sy = sx * 0.72f;
            Vector3 bs = new Vector3(sx, sy, 1f);
            go.transform.localScale = bs;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.11f);
            Color baseColor = new Color(0.84f, 0.96f, 1f, 0.24f);
            sr.color = baseColor;
            _flowFx.Add(new FlowFxItem
            {
                Tr = go.transform, Sr = sr, Frames = waveFrames, Kind = 1,
                Phase = Random.Range(0f, 6.28f), Freq = Random.Range(0.8f, 1.45f), MaxAlpha = 0.34f,
                Drift = new Vector2(Random.Range(0.006f, 0.012f), Random.Range(-0.002f, 0.002f)),
                BaseScale = bs, ZPos = 0.11f, BaseColor = baseColor
            });
        }

        for (int i = 0; i < BubbleCount; i++)
        {
            // Bubbles pick one of four frame hints at random, while particles alternate between
            // two by index.
            int variant = Random.Range(0, 4);
            var go = SpawnCategoryObject("Bubble", "Bubble_" + i, _fxContainer, 2, variant, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(0.014f, 0.026f);
            Vector3 bs = new Vector3(sc, sc, 1f);
            go.transform.localScale = bs;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.18f);
            float alpha = Random.Range(0.42f, 0.72f);
            sr.color = new Color(0.85f, 0.96f, 1f, alpha);
            _bubbles.Add(new BubbleItem
            {
                Tr = go.transform, Sr = sr, RiseSpeed = Random.Range(0.014f, 0.028f), WobbleFreq = Random.Range(2f, 3.8f),
                WobbleAmp = Random.Range(0.003f, 0.007f), Phase = Random.Range(0f, 6.28f),
                BaseAlpha = alpha, BaseScale = bs, ZPos = 0.18f, IsParticle = false
            });
        }

        for (int i = 0; i < ParticleCount; i++)
        {
            int variant = i % 2;
            var go = SpawnCategoryObject("Particles", "Particle_" + i, _fxContainer, 2, variant, out SpriteRenderer sr, out Animator anim);
            float sc = Random.Range(0.012f, 0.022f);
            Vector3 bs = new Vector3(sc, sc, 1f);
            go.transform.localScale = bs;
            go.transform.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), 0.175f);
            float alpha = Random.Range(0.24f, 0.48f);
            sr.color = new Color(0.8f, 0.95f, 1f, alpha);
            _bubbles.Add(new BubbleItem
            {
                Tr = go.transform, Sr = sr, RiseSpeed = Random.Range(0.004f, 0.009f), WobbleFreq = Random.Range(1f, 2.2f),
                WobbleAmp = Random.Range(0.004f, 0.009f), Phase = Random.Range(0f, 6.28f),
                BaseAlpha = alpha, BaseScale = bs, ZPos = 0.175f, IsParticle = true
            });
        }
    }

    /// <summary>
    /// Wakes reuse the WaterWave sprites and start inactive and fully transparent until SpawnWake
    /// claims them.
    /// </summary>
    private void BuildWakePool()
    {
        for (int i = 0; i < WakePoolSize; i++)
        {
            var go = SpawnCategoryObject("WaterWave", "ShipWake_" + i, _wakeContainer, 3, i % 3, out SpriteRenderer sr, out Animator anim);
            go.SetActive(false);
            sr.color = new Color(0.88f, 0.97f, 1f, 0f);
            _wakePool.Add(new WakeItem { Go = go, Tr = go.transform, Sr = sr, Active = false });
        }
    }

    /// <summary>
    /// Each gull gets a separate shadow object in the same container using the generated blob
    /// sprite.
    /// </summary>
    private void SpawnSeagulls(Vector2 camCenter, float halfW, float halfH)
    {
        var seagullFrames = GetSprites("Seagull");
        for (int i = 0; i < SeagullCount; i++)
        {
            var go = SpawnCategoryObject("Seagull", "Seagull_" + i, _birdContainer, 18, 0, out SpriteRenderer sr, out Animator anim);
            if (anim != null) anim.speed = Random.Range(0.85f, 1.35f);
            float tint = Random.Range(0.93f, 1f);
            sr.color = new Color(tint, tint, 1f, 0.96f);
            float sc = Random.Range(SeagullScaleMin, SeagullScaleMax);
            Vector3 baseScale = new Vector3(sc, sc, 1f);
            go.transform.localScale = baseScale;

            var shadow = new GameObject("SeagullShadow_" + i);
            shadow.layer = 0;
            shadow.transform.SetParent(_birdContainer, false);
            var shadowSr = shadow.AddComponent<SpriteRenderer>();
            shadowSr.sprite = _shadowSprite;
            shadowSr.sortingLayerName = "Default";
            shadowSr.sortingOrder = 3;
            shadowSr.color = new Color(0.03f, 0.10f, 0.20f, 0.24f);
            shadow.transform.localScale = new Vector3(sc * 0.72f, sc * 0.42f, 1f);

            // Even-indexed gulls fly right and odd-indexed ones left, with vertical speed up to a
            // quarter of horizontal speed.
            float dir = (i % 2 == 0) ? 1f : -1f;
            float speed = Random.Range(SeagullSpeedMin, SeagullSpeedMax);
            Vector2 vel = new Vector2(dir * speed, Random.Range(-speed * 0.25f, speed * 0.25f));
            // Gulls start within 1.15 times the pool box; UpdateBirds wraps them at 1.18 times.
            Vector3 p = new Vector3(camCenter.x + Random.Range(-halfW * 1.15f, halfW * 1.15f), camCenter.y + Random.Range(-halfH * 1.15f, halfH * 1.15f), -0.05f);
            go.transform.position = p;
            // The shadow starts slightly right of and below the gull at z 0.12; UpdateBirds then
            // keeps it offset by altitude.
            shadow.transform.position = new Vector3(p.x + 0.013f, p.y - 0.015f, 0.12f);

            _birds.Add(new BirdItem
            {
                Tr = go.transform, Sr = sr, Anim = anim, ShadowTr = shadow.transform, ShadowSr = shadowSr, Frames = seagullFrames,
                Velocity = vel, FlapSpeed = Random.Range(7.5f, 11.5f), FlapPhase = Random.Range(0f, Mathf.PI * 2f), SoarPhase = Random.Range(0f, Mathf.PI * 2f),
                Altitude = Random.Range(0.85f, 1.25f), BaseScale = baseScale
            });
        }
    }

    /// <summary>
    /// Each frame it rescatters on a big camera jump, then runs every group's update against the
    /// same center, bounds and time.
    /// </summary>
    private void Update()
    {
        if (Application.isBatchMode || !_effectsEnabled || !_initialized) return;
        if (_mainCam == null)
        {
            _mainCam = Camera.main;
            if (_mainCam == null) return;
        }

        Vector2 camCenter = new Vector2(_mainCam.transform.position.x, _mainCam.transform.position.y);
        // A move of more than 0.45 units in one frame is treated as a jump: items are rescattered
        // rather than wrapped one span at a time, and live wakes are kept.
        if (_hasCamCenter && Vector2.Distance(camCenter, _lastCamCenter) > 0.45f)
            RebasePoolsAroundCamera(false);
        _lastCamCenter = camCenter;
        _hasCamCenter = true;

        // Bounds are recomputed each frame so zoom or aspect changes resize the wrap box.
        GetPoolBounds(out float halfW, out float halfH);
        float dt = Time.deltaTime;
        float t = Time.time;

        UpdateToggleVisibility(camCenter);
        if (EnableSeabedProps) UpdateSeabedProps(camCenter, halfW, halfH, t);
        if (EnablePlantsAndCorals) UpdateFlora(camCenter, halfW, halfH, t);
        if (EnableSpecialCreatures)
        {
            UpdateCrustaceans(camCenter, halfW, halfH, dt, t);
            UpdateJellies(camCenter, halfW, halfH, dt, t);
            UpdateLargeSwimmers(camCenter, halfW, halfH, dt, t);
        }
        if (EnableFishAndSchools) UpdateFish(camCenter, halfW, halfH, dt, t);
        // Bubbles, particles and flow effects handle their own Enable flags per item inside this
        // call.
        UpdateUnderwaterAndSurfaceFx(camCenter, halfW, halfH, dt, t);
        if (EnableShipWakes) UpdateShipsAndWakes(camCenter, halfW, halfH, dt);
        else DeactivateAllWakes();
        // Gulls wrap in a box 18% larger than the others, so they fly further past the edges
        // before reappearing.
        if (EnableSeagulls) UpdateBirds(camCenter, halfW * 1.18f, halfH * 1.18f, dt, t);
    }

    /// <summary>
    /// Only the tint and the five group containers are toggled here; effects and wakes are switched
    /// per item elsewhere.
    /// </summary>
    private void UpdateToggleVisibility(Vector2 camCenter)
    {
        if (_deepTintSr != null)
        {
            _deepTintSr.gameObject.SetActive(EnableDeepWaterTint);
            if (EnableDeepWaterTint)
            {
                _deepTintSr.transform.position = new Vector3(camCenter.x, camCenter.y, 0.295f);
                var c = _deepTintSr.color;
                c.a = DeepWaterTintAlpha;
                _deepTintSr.color = c;
            }
        }
        // SetActive is called only when the state differs, to avoid redundant calls every frame.
        if (_seabedContainer != null && _seabedContainer.gameObject.activeSelf != EnableSeabedProps) _seabedContainer.gameObject.SetActive(EnableSeabedProps);
        if (_floraContainer != null && _floraContainer.gameObject.activeSelf != EnablePlantsAndCorals) _floraContainer.gameObject.SetActive(EnablePlantsAndCorals);
        if (_creatureContainer != null && _creatureContainer.gameObject.activeSelf != EnableSpecialCreatures) _creatureContainer.gameObject.SetActive(EnableSpecialCreatures);
        if (_fishContainer != null && _fishContainer.gameObject.activeSelf != EnableFishAndSchools) _fishContainer.gameObject.SetActive(EnableFishAndSchools);
        if (_birdContainer != null && _birdContainer.gameObject.activeSelf != EnableSeagulls) _birdContainer.gameObject.SetActive(EnableSeagulls);
    }

    /// <summary>
    /// Falls back to the origin when no main camera exists.
    /// </summary>
    private Vector2 GetCameraCenter()
    {
        if (_mainCam == null) _mainCam = Camera.main;
        if (_mainCam == null) return Vector2.zero;
        return new Vector2(_mainCam.transform.position.x, _mainCam.transform.position.y);
    }

    /// <summary>
    /// Half-extents are 1.55 times the clamped visible half-size: for orthographic size 0.2 and
    /// aspect 1.5, halfH is 0.31 and halfW 0.465; with no camera they come from 0.12 and 1.77.
    /// </summary>
    private void GetPoolBounds(out float halfW, out float halfH)
    {
        float orthoSize = _mainCam != null ? Mathf.Clamp(_mainCam.orthographicSize, 0.06f, 0.30f) : 0.12f;
        float aspect = _mainCam != null ? Mathf.Clamp(_mainCam.aspect, 0.8f, 3.0f) : 1.77f;
        halfH = orthoSize * 1.55f;
        halfW = orthoSize * aspect * 1.55f;
    }

    /// <summary>
    /// Shifts by one full span when a value leaves the range: with center 0 and half-extent 0.3,
    /// 0.35 becomes -0.25; a value more than a span out needs several calls to come back.
    /// </summary>
    private static float WrapAxis(float val, float center, float halfExtent)
    {
        float minB = center - halfExtent;
        float maxB = center + halfExtent;
        float span = halfExtent * 2f;
        if (val < minB) return val + span;
        if (val > maxB) return val - span;
        return val;
    }

    /// <summary>
    /// Scatters every pool item to a random point in the current box, keeping each item's depth;
    /// light rays keep their top band and gulls use the larger 1.15 box.
    /// </summary>
    private void RebasePoolsAroundCamera(bool clearWakes)
    {
        Vector2 camCenter = GetCameraCenter();
        GetPoolBounds(out float halfW, out float halfH);

        for (int i = 0; i < _seabedProps.Count; i++)
        {
            var it = _seabedProps[i];
            it.Tr.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), it.ZPos);
        }
        for (int i = 0; i < _flora.Count; i++)
        {
            var it = _flora[i];
            it.Tr.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), it.ZPos);
        }
        for (int i = 0; i < _crustaceans.Count; i++)
        {
            // Crabs get a new OriginX matching their new x, and this list needs write-back because
            // OriginX is a struct field.
            var it = _crustaceans[i];
            it.OriginX = camCenter.x + Random.Range(-halfW, halfW);
            it.Tr.position = new Vector3(it.OriginX, camCenter.y + Random.Range(-halfH, halfH), it.ZPos);
            _crustaceans[i] = it;
        }
        for (int i = 0; i < _jellies.Count; i++)
        {
            var it = _jellies[i];
            it.Tr.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), it.ZPos);
        }
        for (int i = 0; i < _swimmers.Count; i++)
        {
            var it = _swimmers[i];
            it.Tr.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), it.ZPos);
        }
        for (int i = 0; i < _fish.Count; i++)
        {
            var it = _fish[i];
            it.Tr.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), it.ZPos);
        }
        for (int i = 0; i < _bubbles.Count; i++)
        {
            var it = _bubbles[i];
            it.Tr.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), camCenter.y + Random.Range(-halfH, halfH), it.ZPos);
        }
        for (int i = 0; i < _flowFx.Count; i++)
        {
            var it = _flowFx[i];
            float y = it.Kind == 2 ? camCenter.y + halfH * 0.72f + Random.Range(-0.02f, 0.02f) : camCenter.y + Random.Range(-halfH, halfH);
            it.Tr.position = new Vector3(camCenter.x + Random.Range(-halfW, halfW), y, it.ZPos);
        }
        for (int i = 0; i < _birds.Count; i++)
        {
            _birds[i].Tr.position = new Vector3(camCenter.x + Random.Range(-halfW * 1.15f, halfW * 1.15f), camCenter.y + Random.Range(-halfH * 1.15f, halfH * 1.15f), -0.05f);
        }
        // Only re-enabling clears wakes; a camera jump leaves them to fade where they are.
        if (clearWakes) DeactivateAllWakes();
    }

    /// <summary>
    /// Only active entries are touched and written back.
    /// </summary>
    private void DeactivateAllWakes()
    {
        for (int i = 0; i < _wakePool.Count; i++)
        {
            if (_wakePool[i].Active)
            {
                var it = _wakePool[i];
                it.Active = false;
                it.Go.SetActive(false);
                _wakePool[i] = it;
            }
        }
    }

    /// <summary>
    /// Wraps each prop into the box, applies scale, and animates chests, shells and starfish; no
    /// write-back is needed as only transforms and renderers change.
    /// </summary>
    private void UpdateSeabedProps(Vector2 camCenter, float halfW, float halfH, float t)
    {
        for (int i = 0; i < _seabedProps.Count; i++)
        {
            var item = _seabedProps[i];
            Vector3 p = item.Tr.position;
            p.x = WrapAxis(p.x, camCenter.x, halfW);
            p.y = WrapAxis(p.y, camCenter.y, halfH);
            p.z = item.ZPos;
            item.Tr.position = p;
            item.Tr.localScale = item.BaseScale * GlobalScaleMultiplier;
            if (item.IsChest)
            {
                // Brightness swings between 70% and 100% of the base color while alpha stays
                // fixed.
                float glow = 0.85f + 0.15f * Mathf.Sin(t * 2.2f + item.Phase);
                item.Sr.color = new Color(item.BaseColor.r * glow, item.BaseColor.g * glow, item.BaseColor.b * glow, item.BaseAlpha);
            }
            else if (item.IsShell)
            {
                float glow = 0.9f + 0.1f * Mathf.Sin(t * 1.6f + item.Phase);
                item.Sr.color = new Color(item.BaseColor.r * glow, item.BaseColor.g * glow, item.BaseColor.b * glow, item.BaseAlpha);
                // Shells rock ±2.5 degrees around zero, ignoring BaseRot.
                item.Tr.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 0.9f + item.Phase) * 2.5f);
            }
            else if (item.BaseRot != 0f)
            {
                // Reached only by props with a nonzero BaseRot, which in practice are starfish: a
                // slow ±2.5 degree rock around their spawn tilt.
                item.Tr.rotation = Quaternion.Euler(0f, 0f, item.BaseRot + Mathf.Sin(t * 0.6f + item.Phase) * 2.5f);
            }
        }
    }

    /// <summary>
    /// Plants and corals stay in place, only wrapping, and sway by rotation plus a slight
    /// horizontal stretch.
    /// </summary>
    private void UpdateFlora(Vector2 camCenter, float halfW, float halfH, float t)
    {
        for (int i = 0; i < _flora.Count; i++)
        {
            var item = _flora[i];
            Vector3 p = item.Tr.position;
            p.x = WrapAxis(p.x, camCenter.x, halfW);
            p.y = WrapAxis(p.y, camCenter.y, halfH);
            p.z = item.ZPos;
            item.Tr.position = p;

            // Two sines weighted 0.78 and 0.22 sum to at most 1, so the rotation stays within
            // BaseRot ± SwayAmp.
            float sway = Mathf.Sin(t * item.SwaySpeed + item.Phase) * 0.78f
                + Mathf.Sin(t * (item.SwaySpeed * 1.71f) + item.Phase * 1.4f) * 0.22f;
            float rot = item.BaseRot + sway * item.SwayAmp;
            item.Tr.rotation = Quaternion.Euler(0f, 0f, rot);

            // Stretches x only: up to ±5.5% for plants and ±2.5% for corals; multiplying a
            // negative BaseScale.x keeps mirrored sprites mirrored.
            float pulse = 1f + sway * (item.IsCoral ? 0.025f : 0.055f);
            item.Tr.localScale = new Vector3(item.BaseScale.x * GlobalScaleMultiplier * pulse, item.BaseScale.y * GlobalScaleMultiplier, 1f);
        }
    }

    /// <summary>
    /// Crabs patrol sideways and jitter; octopuses stay put and squash; both wrap and need
    /// write-back because crabs change MoveDir and OriginX.
    /// </summary>
    private void UpdateCrustaceans(Vector2 camCenter, float halfW, float halfH, float dt, float t)
    {
        for (int i = 0; i < _crustaceans.Count; i++)
        {
            var item = _crustaceans[i];
            Vector3 p = item.Tr.position;

            if (item.IsCrab)
            {
                p.x += item.MoveDir * item.Speed * dt;
                // Past either end of the patrol range, the crab is clamped to that end and
                // reverses.
                if (p.x > item.OriginX + item.PatrolHalfSpan)
                {
                    p.x = item.OriginX + item.PatrolHalfSpan;
                    item.MoveDir = -1f;
                }
                else if (p.x < item.OriginX - item.PatrolHalfSpan)
                {
                    p.x = item.OriginX - item.PatrolHalfSpan;
                    item.MoveDir = 1f;
                }
                float wrappedX = WrapAxis(p.x, camCenter.x, halfW);
                // When wrapping moves the crab, OriginX moves by the same delta: a crab at 0.31
                // with center 0 and half-width 0.3 jumps to -0.29, and its origin moves by -0.6.
                if (!Mathf.Approximately(wrappedX, p.x))
                {
                    float delta = wrappedX - p.x;
                    p.x = wrappedX;
                    item.OriginX += delta;
                }
                p.y = WrapAxis(p.y, camCenter.y, halfH);
                item.Tr.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 9.0f + item.Phase) * 5f);
                item.Tr.localScale = item.BaseScale * GlobalScaleMultiplier;
            }
            else
            {
                p.x = WrapAxis(p.x, camCenter.x, halfW);
                p.y = WrapAxis(p.y, camCenter.y, halfH);
                // Pulse runs 0.94 to 1.06; width is multiplied by it and height divided by it, so
                // at 1.06 the octopus is 6% wider and about 6% shorter.
                float pulse = 1f + Mathf.Sin(t * 2.1f + item.Phase) * 0.06f;
                item.Tr.localScale = new Vector3(item.BaseScale.x * GlobalScaleMultiplier * pulse, item.BaseScale.y * GlobalScaleMultiplier / Mathf.Max(0.92f, pulse), 1f);
                item.Tr.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 0.9f + item.Phase) * 3.5f);
            }

            p.z = item.ZPos;
            item.Tr.position = p;
            _crustaceans[i] = item;
        }
    }

    /// <summary>
    /// Jellies drift, rise faster as they pulse, squash in time with the pulse and fade with it.
    /// </summary>
    private void UpdateJellies(Vector2 camCenter, float halfW, float halfH, float dt, float t)
    {
        for (int i = 0; i < _jellies.Count; i++)
        {
            var item = _jellies[i];
            float pulse = Mathf.Sin(t * item.PulseSpeed + item.Phase);
            // Remaps the pulse from -1..1 to 0..1 for upward speed and alpha.
            float bell = 0.5f + 0.5f * pulse;
            Vector3 p = item.Tr.position;
            p.x += item.Drift.x * dt;
            p.y += (item.Drift.y + bell * item.FloatSpeed) * dt;
            p.x = WrapAxis(p.x, camCenter.x, halfW);
            p.y = WrapAxis(p.y, camCenter.y, halfH);
            p.z = item.ZPos;
            item.Tr.position = p;

            // Width and height move in opposite directions: at a pulse of 1 the bell is 11% wider
            // and 10% shorter.
            float wScale = 1f + pulse * 0.11f;
            float hScale = 1f - pulse * 0.10f;
            item.Tr.localScale = new Vector3(item.BaseScale.x * GlobalScaleMultiplier * wScale, item.BaseScale.y * GlobalScaleMultiplier * hScale, 1f);
            item.Tr.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 0.8f + item.Phase) * 7.5f);

            Color c = item.BaseColor;
            // Alpha is 72% to 107% of base, clamped so it never exceeds 1.
            c.a = Mathf.Clamp01(item.BaseColor.a * (0.72f + 0.35f * bell));
            item.Sr.color = c;
        }
    }

    /// <summary>
    /// Swimmers wander by rotating their heading a little each frame, move, wrap, and tilt with
    /// their heading; dolphins also leap on a timer.
    /// </summary>
    private void UpdateLargeSwimmers(Vector2 camCenter, float halfW, float halfH, float dt, float t)
    {
        for (int i = 0; i < _swimmers.Count; i++)
        {
            var s = _swimmers[i];
            // The heading turns by this many radians this frame through a 2D rotation;
            // renormalizing keeps rounding from growing its length.
            float wander = Mathf.Sin(t * s.TurnFreq + s.Phase) * s.TurnAmp * dt;
            float c2 = Mathf.Cos(wander);
            float s2 = Mathf.Sin(wander);
            Vector2 dir = new Vector2(s.Heading.x * c2 - s.Heading.y * s2, s.Heading.x * s2 + s.Heading.y * c2).normalized;
            s.Heading = dir;

            Vector3 p = s.Tr.position;
            float speed = s.Speed * (s.IsLeaping ? 1.55f : 1f);
            p.x += dir.x * speed * dt;
            p.y += dir.y * speed * dt;
            p.x = WrapAxis(p.x, camCenter.x, halfW);
            p.y = WrapAxis(p.y, camCenter.y, halfH);

            bool facingRight = dir.x > 0f;
            // flipX is set whenever the heading has a positive x component.
            s.Sr.flipX = facingRight;

            if (s.Kind == 3) // Dolphin surface breaching
            {
                // Starts a leap once its time arrives, schedules the next 10–20 seconds later, and
                // leaves a wake at the entry point.
                if (!s.IsLeaping && t >= s.NextLeapTime)
                {
                    s.IsLeaping = true;
                    s.LeapProgress = 0f;
                    s.NextLeapTime = t + Random.Range(10f, 20f);
                    SpawnWake(new Vector2(p.x, p.y), dir, speed * 1.4f);
                }
                if (s.IsLeaping)
                {
                    // A leap lasts 1.35 seconds, and speed is 1.55 times normal throughout.
                    s.LeapProgress += dt / 1.35f;
                    if (s.LeapProgress >= 1f)
                    {
                        s.IsLeaping = false;
                        s.LeapProgress = 0f;
                        s.Sr.sortingOrder = 2;
                        s.Sr.color = new Color(0.76f, 0.88f, 0.98f, 0.78f);
                        SpawnWake(new Vector2(p.x, p.y), dir, speed * 1.6f);
                    }
                    else
                    {
                        // liftY rises from 0 to 1 at mid-leap and back; velY runs from 1 to -1, so
                        // the dolphin climbs then sinks and pitches nose-up then nose-down.
                        float liftY = Mathf.Sin(Mathf.PI * s.LeapProgress);
                        float velY = Mathf.Cos(Mathf.PI * s.LeapProgress);
                        p.y += velY * 0.025f * dt;
                        float pitchDeg = velY * 30f * (facingRight ? 1f : -1f);
                        s.Tr.rotation = Quaternion.Euler(0f, 0f, pitchDeg);
                        float szZ = 1f + 0.34f * liftY;
                        s.Tr.localScale = s.BaseScale * GlobalScaleMultiplier * szZ;
                        // Above a lift of 0.25, that is for roughly the middle 84% of the leap, it
                        // draws on order 8 at z -0.01; otherwise it returns to order 2 and its
                        // usual depth.
                        s.Sr.sortingOrder = (liftY > 0.25f) ? 8 : 2;
                        p.z = liftY > 0.25f ? -0.01f : s.ZPos;
                        s.Sr.color = Color.Lerp(new Color(0.76f, 0.88f, 0.98f, 0.82f), Color.white, liftY);
                        s.Tr.position = p;
                        _swimmers[i] = s;
                        // Mid-leap frames skip the normal pitch and undulation below; the landing
                        // frame falls through so normal values are restored.
                        continue;
                    }
                }
            }

            float flipDir = facingRight ? 1f : -1f;
            // Pitch follows vertical heading and saturates at ±16 degrees once |dir.y| reaches
            // 0.8, mirrored by facing.
            float headingPitch = Mathf.Clamp(dir.y * 20f, -16f, 16f) * flipDir;
            float undulation = Mathf.Sin(t * (s.Kind == 0 ? 3.2f : 4.2f) + s.Phase) * 2.5f;
            s.Tr.rotation = Quaternion.Euler(0f, 0f, headingPitch + undulation);
            s.Tr.localScale = s.BaseScale * GlobalScaleMultiplier;
            s.Sr.sortingOrder = 2;
            p.z = s.ZPos;
            s.Tr.position = p;
            _swimmers[i] = s;
        }
    }

    /// <summary>
    /// Every fish wanders; followers also align with, approach and space from their school, then
    /// move, wrap, tilt and, if needed, step sprite frames themselves.
    /// </summary>
    private void UpdateFish(Vector2 camCenter, float halfW, float halfH, float dt, float t)
    {
        float sep2 = SchoolSeparationDist * SchoolSeparationDist;
        for (int i = 0; i < _fish.Count; i++)
        {
            var f = _fish[i];
            float wander = Mathf.Sin(t * f.TurnFreq + f.Phase) * f.TurnAmp * dt;
            float c2 = Mathf.Cos(wander);
            float s2 = Mathf.Sin(wander);
            Vector2 desired = new Vector2(f.Heading.x * c2 - f.Heading.y * s2, f.Heading.x * s2 + f.Heading.y * c2);

            // Only school members that are not the leader, with a valid leader index, get school
            // steering.
            if (f.SchoolId >= 0 && f.LeaderIndex >= 0 && f.LeaderIndex < _fish.Count && f.LeaderIndex != i)
            {
                var lead = _fish[f.LeaderIndex];
                // Blends toward the leader's heading at a rate of 1.6 per second of frame time.
                desired = Vector2.Lerp(desired, lead.Heading, 1.6f * dt);
                Vector2 toward = new Vector2(lead.Tr.position.x - f.Tr.position.x, lead.Tr.position.y - f.Tr.position.y);
                float d = toward.magnitude;
                // Cohesion acts only between 0.045 and 0.25 units from the leader: too close adds
                // nothing, and very far fish swim on alone.
                if (d > 0.045f && d < 0.25f) desired += toward / d * (1.2f * dt);
                for (int j = 0; j < _fish.Count; j++)
                {
                    if (j == i || _fish[j].SchoolId != f.SchoolId) continue;
                    var other = _fish[j];
                    Vector2 sep = new Vector2(f.Tr.position.x - other.Tr.position.x, f.Tr.position.y - other.Tr.position.y);
                    float sd2 = sep.sqrMagnitude;
                    // Separation: at the default 0.015 distance, a neighbor 0.005 away gives push
                    // 0.667 and adds 2.0 × dt away from it; exactly overlapping fish are ignored
                    // to avoid dividing by zero.
                    if (sd2 > 1e-6f && sd2 < sep2)
                    {
                        float sd = Mathf.Sqrt(sd2);
                        float push = (SchoolSeparationDist - sd) / SchoolSeparationDist;
                        desired += sep / sd * (push * 3.0f * dt);
                    }
                }
            }

            // A near-zero steering result keeps the old heading instead of normalizing noise.
            if (desired.sqrMagnitude > 1e-4f) f.Heading = desired.normalized;

            Vector3 p = f.Tr.position;
            p.x += f.Heading.x * f.Speed * dt;
            // A small sine bob is added on top of vertical travel.
            p.y += f.Heading.y * f.Speed * dt + Mathf.Sin(t * f.BobFreq + f.Phase) * 0.0045f * dt;
            p.x = WrapAxis(p.x, camCenter.x, halfW);
            p.y = WrapAxis(p.y, camCenter.y, halfH);
            p.z = f.ZPos;
            f.Tr.position = p;

            bool facingRight = f.Heading.x > 0f;
            f.Sr.flipX = facingRight;
            float flip = facingRight ? 1f : -1f;
            float pitch = Mathf.Clamp(f.Heading.y * 22f, -18f, 18f) * flip;
            float wiggle = Mathf.Sin(t * 7.5f + f.Phase) * 4f;
            f.Tr.rotation = Quaternion.Euler(0f, 0f, pitch + wiggle);
            f.Tr.localScale = f.BaseScale * GlobalScaleMultiplier;

            // Manual frame stepping only when no Animator with a controller drives the sprite.
            if (f.Anim == null || f.Anim.runtimeAnimatorController == null)
            {
                if (f.Frames != null && f.Frames.Length > 0)
                {
                    // Example: at t = 2, rate 10, phase 1 and 4 frames, (20 + 1) mod 4 = 1, so
                    // frame 1 shows.
                    int fi = Mathf.FloorToInt((t * f.AnimRate + f.Phase) % f.Frames.Length);
                    f.Sr.sprite = f.Frames[fi];
                }
            }
            _fish[i] = f;
        }
    }

    /// <summary>
    /// Bubbles and particles rise and twinkle; flow effects drift, pulse in alpha and size, and
    /// currents spin. Per-item SetActive applies the Enable flags.
    /// </summary>
    private void UpdateUnderwaterAndSurfaceFx(Vector2 camCenter, float halfW, float halfH, float dt, float t)
    {
        for (int i = 0; i < _bubbles.Count; i++)
        {
            var b = _bubbles[i];
            // A disabled item is deactivated and skipped, so it resumes from the same place when
            // re-enabled.
            bool active = b.IsParticle ? EnableParticles : EnableBubbles;
            if (b.Tr.gameObject.activeSelf != active) b.Tr.gameObject.SetActive(active);
            if (!active) continue;
            Vector3 p = b.Tr.position;
            p.y += b.RiseSpeed * dt;
            p.x += Mathf.Sin(t * b.WobbleFreq + b.Phase) * b.WobbleAmp * dt;
            p.x = WrapAxis(p.x, camCenter.x, halfW);
            // A bubble leaving the top respawns at the bottom edge with a new random x, rather
            // than wrapping, so it does not reappear in the same column.
            if (p.y > camCenter.y + halfH)
            {
                p.y = camCenter.y - halfH;
                p.x = camCenter.x + Random.Range(-halfW, halfW);
            }
            else if (p.y < camCenter.y - halfH)
                p.y = WrapAxis(p.y, camCenter.y, halfH);
            p.z = b.ZPos;
            b.Tr.position = p;

            // Glow factor: particles swing from -0.1 to 1.0, bubbles from 0.5 to 1.0, times their
            // base alpha.
            float glow = b.IsParticle
                ? 0.45f + 0.55f * Mathf.Sin(t * 2.4f + b.Phase)
                : 0.75f + 0.25f * Mathf.Sin(t * 3.0f + b.Phase);
            var c = b.Sr.color;
            c.a = b.BaseAlpha * glow;
            b.Sr.color = c;
            b.Tr.localScale = b.BaseScale * GlobalScaleMultiplier;
        }

        for (int i = 0; i < _flowFx.Count; i++)
        {
            var f = _flowFx[i];
            bool active = (f.Kind == 2) ? EnableLightRays : EnableCurrentsAndWaves;
            if (f.Tr.gameObject.activeSelf != active) f.Tr.gameObject.SetActive(active);
            if (!active) continue;

            Vector3 p = f.Tr.position;
            p.x += f.Drift.x * dt;
            p.y += f.Drift.y * dt;
            p.x = WrapAxis(p.x, camCenter.x, halfW);
            // Rays keep their top band, swaying ±0.008 units; their vertical drift is discarded
            // each frame.
            if (f.Kind == 2)
                p.y = camCenter.y + halfH * 0.72f + Mathf.Sin(t * 0.35f + f.Phase) * 0.008f;
            else
                p.y = WrapAxis(p.y, camCenter.y, halfH);
            p.z = f.ZPos;
            f.Tr.position = p;

            // Pulse 0..1 sets alpha between 28% and 100% of the maximum and scale between 92% and
            // 106% of base.
            float pulse = 0.5f + 0.5f * Mathf.Sin(t * f.Freq + f.Phase);
            Color c = f.BaseColor;
            // Rays use the live LightRayMaxAlpha; currents and waves use the 0.34 stored at spawn.
            float maxA = (f.Kind == 2) ? LightRayMaxAlpha : f.MaxAlpha;
            c.a = maxA * (0.28f + 0.72f * pulse);
            f.Sr.color = c;

            f.Tr.localScale = new Vector3(f.BaseScale.x * GlobalScaleMultiplier * (0.92f + 0.14f * pulse),
                                          f.BaseScale.y * GlobalScaleMultiplier * (0.92f + 0.14f * pulse), 1f);
            // Currents spin continuously, in degrees per second, on top of whatever rotation they
            // already have.
            if (f.Kind == 0 && f.SpinSpeed != 0f)
                f.Tr.Rotate(0f, 0f, f.SpinSpeed * dt);
        }
    }

    /// <summary>
    /// Gulls fly in straight lines with a gentle vertical soar; leaving a side respawns them on a
    /// random side with new speed, height and altitude.
    /// </summary>
    private void UpdateBirds(Vector2 camCenter, float halfW, float halfH, float dt, float t)
    {
        for (int i = 0; i < _birds.Count; i++)
        {
            var b = _birds[i];
            Vector3 p = b.Tr.position;
            p.x += b.Velocity.x * dt;
            p.y += (b.Velocity.y + Mathf.Sin(t * 1.10f + b.SoarPhase) * 0.005f) * dt;

            bool wrapped = false;
            // The wrap position set here is a placeholder; the block below picks the real entry
            // side.
            if (p.x > camCenter.x + halfW) { p.x = camCenter.x - halfW; wrapped = true; }
            else if (p.x < camCenter.x - halfW) { p.x = camCenter.x + halfW; wrapped = true; }

            if (p.y > camCenter.y + halfH || p.y < camCenter.y - halfH)
                p.y = WrapAxis(p.y, camCenter.y, halfH);

            // The new direction is random, so a gull may come back from either side.
            if (wrapped)
            {
                p.y = camCenter.y + Random.Range(-halfH * 0.85f, halfH * 0.85f);
                float dir = Random.value > 0.5f ? 1f : -1f;
                p.x = dir > 0f ? camCenter.x - halfW : camCenter.x + halfW;
                float speed = Random.Range(SeagullSpeedMin, SeagullSpeedMax);
                b.Velocity = new Vector2(dir * speed, Random.Range(-speed * 0.22f, speed * 0.22f));
                b.Altitude = Random.Range(0.85f, 1.25f);
            }

            p.z = -0.05f;
            b.Tr.position = p;
            bool faceLeft = b.Velocity.x < 0f;
            b.Sr.flipX = faceLeft;
            float flip = faceLeft ? -1f : 1f;
            // Tilt follows the slope of the velocity: vy 0.01 over vx 0.04 gives 4.5 degrees; the
            // 0.01 floor guards division, and the clamp keeps it within ±15.
            float rotY = Mathf.Clamp((b.Velocity.y / Mathf.Max(0.01f, Mathf.Abs(b.Velocity.x))) * 18f, -15f, 15f) * flip;
            b.Tr.rotation = Quaternion.Euler(0f, 0f, rotY);

            // Manual flap frames only when no Animator with a controller is present.
            if (b.Anim == null || b.Anim.runtimeAnimatorController == null)
            {
                if (b.Frames != null && b.Frames.Length > 0)
                {
                    int fi = Mathf.FloorToInt((t * b.FlapSpeed + b.FlapPhase) % b.Frames.Length);
                    b.Sr.sprite = b.Frames[fi];
                }
            }

            // Altitude varies ±0.06 over time and scales the gull, so it appears to rise and fall.
            float takt = b.Altitude + Mathf.Sin(t * 0.9f + b.SoarPhase) * 0.06f;
            b.Tr.localScale = b.BaseScale * GlobalScaleMultiplier * takt;
            if (b.ShadowTr != null)
            {
                // The shadow offset grows with altitude: at 1.2 the shadow sits 0.0156 right and
                // 0.0179 below the gull.
                float ofs = 0.013f * takt;
                b.ShadowTr.position = new Vector3(p.x + ofs, p.y - ofs * 1.15f, 0.12f);
                // Shadow size ignores altitude and stays at a fixed fraction of base scale.
                b.ShadowTr.localScale = new Vector3(b.BaseScale.x * GlobalScaleMultiplier * 0.72f, b.BaseScale.y * GlobalScaleMultiplier * 0.42f, 1f);
            }
            _birds[i] = b;
        }
    }

    /// <summary>
    /// Refreshes the tracked ship list on a timer, spawns wakes behind ships that moved far enough,
    /// then ages and fades every live wake.
    /// </summary>
    private void UpdateShipsAndWakes(Vector2 camCenter, float halfW, float halfH, float dt)
    {
        // Scanning walks every active sprite renderer, so it runs at most once every 0.8 seconds.
        if (Time.time >= _nextShipScanTime)
        {
            _nextShipScanTime = Time.time + 0.8f;
            // Ships are picked up within 1.8 times the pool box, so wakes start before a ship
            // enters view.
            RefreshTrackedShips(camCenter, halfW * 1.8f, halfH * 1.8f);
        }

        for (int i = _trackedShips.Count - 1; i >= 0; i--)
        {
            var ship = _trackedShips[i];
            // Inactive ships are skipped without updating LastPos, so on return their first delta
            // covers the whole gap.
            if (ship.Transform == null || !ship.Transform.gameObject.activeInHierarchy) continue;
            Vector3 curr = ship.Transform.position;
            Vector3 delta = curr - ship.LastPos;
            delta.z = 0f;
            float moveDist = delta.magnitude;

            // More than 0.2 units in one frame is treated as a teleport: positions reset and no
            // wake spawns.
            if (moveDist > 0.2f)
            {
                ship.LastPos = curr;
                ship.LastWakePos = curr;
                continue;
            }

            // The cooldown only counts down on frames with ordinary movement.
            ship.Cooldown -= dt;
            float wakeDist = Vector2.Distance(new Vector2(curr.x, curr.y), new Vector2(ship.LastWakePos.x, ship.LastWakePos.y));
            float speed = dt > 0.0001f ? moveDist / dt : 0f;
            // A wake needs speed above 0.0045 units per second, at least 0.0075 units since the
            // last wake, and an expired cooldown.
            if (speed > 0.0045f && wakeDist >= 0.0075f && ship.Cooldown <= 0f)
            {
                Vector2 dir = ((Vector2)(curr - ship.LastWakePos)).normalized;
                // Guards against a zero-length direction if the ship sits exactly on its last wake
                // position.
                if (dir.sqrMagnitude > 0.01f)
                {
                    // Placed 0.012 units behind the ship along its direction of travel.
                    Vector2 wakePos = new Vector2(curr.x, curr.y) - dir * 0.012f;
                    SpawnWake(wakePos, dir, speed);
                    ship.LastWakePos = curr;
                    // The 0.11 second cooldown caps each ship at about nine wakes per second.
                    ship.Cooldown = 0.11f;
                }
            }
            ship.LastPos = curr;
        }

        for (int i = 0; i < _wakePool.Count; i++)
        {
            var w = _wakePool[i];
            if (!w.Active) continue;
            w.Age += dt;
            // Expired wakes go back to the pool inactive; slots are never removed from the list.
            if (w.Age >= w.Lifetime)
            {
                w.Active = false;
                w.Go.SetActive(false);
                _wakePool[i] = w;
                continue;
            }
            // Growth eases out: halfway through its life (t = 0.5) a wake has done 75% of its
            // growth.
            float t = w.Age / w.Lifetime;
            float easeOut = 1f - (1f - t) * (1f - t);
            w.Tr.localScale = Vector3.Lerp(w.StartScale, w.EndScale, easeOut) * GlobalScaleMultiplier;
            Vector3 p = w.Tr.position;
            p.x += w.Velocity.x * dt;
            p.y += w.Velocity.y * dt;
            w.Tr.position = p;
            Color c = w.Sr.color;
            // Fades linearly from the 0.45 alpha set at spawn to zero at end of life.
            c.a = Mathf.Lerp(0.45f, 0f, t);
            w.Sr.color = c;
            _wakePool[i] = w;
        }
    }

    /// <summary>
    /// Drops destroyed ships, then adds each new ship found near the camera; ships that leave the
    /// range stay tracked until destroyed.
    /// </summary>
    private void RefreshTrackedShips(Vector2 camCenter, float rangeX, float rangeY)
    {
        // Walks backwards so RemoveAt does not shift unvisited entries.
        for (int i = _trackedShips.Count - 1; i >= 0; i--)
        {
            if (_trackedShips[i].Transform == null)
                _trackedShips.RemoveAt(i);
        }

        // Stale keys are collected first and removed after enumeration ends.
        _staleShipKeys.Clear();
        foreach (var kv in _shipLookup)
        {
            if (kv.Value == null || kv.Value.Transform == null)
                _staleShipKeys.Add(kv.Key);
        }
        for (int i = 0; i < _staleShipKeys.Count; i++)
            _shipLookup.Remove(_staleShipKeys[i]);

        SpriteRenderer[] all = FindObjectsByType<SpriteRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            SpriteRenderer sr = all[i];
            // A ship is any active sprite renderer on sorting order 5 whose name lacks "Minimap"
            // in any case, with z at most 0.5 and within range.
            if (sr == null || sr.sortingOrder != 5) continue;
            if (sr.gameObject.name.IndexOf("Minimap", System.StringComparison.OrdinalIgnoreCase) >= 0) continue;
            Vector3 p = sr.transform.position;
            if (p.z > 0.5f) continue;
            if (Mathf.Abs(p.x - camCenter.x) > rangeX || Mathf.Abs(p.y - camCenter.y) > rangeY) continue;
            // Uses the Mirror NetworkIdentity's transform when one exists above the renderer, so a
            // networked object with several renderers counts once.
            NetworkIdentity ni = sr.GetComponentInParent<NetworkIdentity>();
            Transform tr = (ni != null) ? ni.transform : sr.transform;
            int id = tr.GetInstanceID();
            // Already tracked ships keep their stored positions and cooldown.
            if (_shipLookup.ContainsKey(id)) continue;

            TrackedShip item = new TrackedShip
            {
                Transform = tr, LastPos = tr.position, LastWakePos = tr.position, Cooldown = 0f
            };
            _shipLookup[id] = item;
            _trackedShips.Add(item);
        }
    }

    /// <summary>
    /// Claims the next pool slot round-robin, active or not, and restarts it at the given position
    /// facing the given direction.
    /// </summary>
    private void SpawnWake(Vector2 pos, Vector2 dir, float speed)
    {
        if (_wakePool.Count == 0) return;
        WakeItem w = _wakePool[_wakeCursor];
        // Advance before writing back; the write-back index below recovers the slot just read.
        _wakeCursor = (_wakeCursor + 1) % _wakePool.Count;
        w.Active = true;
        w.Age = 0f;
        w.Lifetime = Random.Range(0.95f, 1.35f);
        // Size factor is speed × 1.8 clamped to 0.85–1.35: a ship at 0.05 units per second gets
        // 0.85, and anything below about 0.47 stays at 0.85.
        float k = Mathf.Clamp(speed * 1.8f, 0.85f, 1.35f);
        w.StartScale = new Vector3(0.012f * k, 0.012f * k, 1f);
        w.EndScale = new Vector3(0.032f * k, 0.032f * k, 1f);
        // Wakes drift slowly backwards, opposite the direction of travel.
        w.Velocity = -dir * 0.004f;
        w.Tr.position = new Vector3(pos.x, pos.y, 0.1f);
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        w.Tr.rotation = Quaternion.Euler(0f, 0f, angle);
        w.Tr.localScale = w.StartScale * GlobalScaleMultiplier;
        Color c = w.Sr.color;
        c.a = 0.45f;
        w.Sr.color = c;
        w.Go.SetActive(true);
        // One less than the advanced cursor, or the last slot when the cursor wrapped to 0, which
        // is the slot read at the start.
        _wakePool[(_wakeCursor == 0 ? _wakePool.Count : _wakeCursor) - 1] = w;
    }
}
