/*
 * Part of a networked player component that handles targeting visuals and, for the local player,
 * binds itself to the scene's UI controller. SetTargetReticleVisual toggles a highlight on a
 * chosen target object. GetTargetSprite picks an image to show for that target by checking ship,
 * NPC, monster and tower components in turn, then falling back to any renderer. Start runs only on
 * the local player: it locates the CanvasController and CanvasControllerNetwork, registers this
 * component and its GameObject with the canvas, and copies cannon, harpoon, gunpowder, armor and
 * auto-fire settings from it. If either controller is missing at Start, the canvas-derived fields
 * stay at their defaults.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public partial class AttackSystem : NetworkBehaviour
{
    [SerializeField] private Player Player;
    public PlayerMovementController PlayerMovementController;
    [SerializeField] private GameObject HollowballPrefab,FireworkballPrefab,SnowballPrefab,HealballPrefab ,HarpoonPrefab,RocketPrefab;
    public MapController MapController;
    public CanvasController CanvasController;
    private CanvasControllerNetwork CanvasControllerNetwork;
    public SecureFloat _fireCooldown;
    public SecureFloat _harpoonCooldown;
    public SecureFloat _rocketCooldown;
    int _tempDamage;
    public string Cannon, Harpoon;
    public GameObject NewTarget,Target;
    public Player TargetPlayer;
    public AttackSystem TargetAttackSystem;
    public NpcData TargetNpcData;
    public NpcController TargetNpcController;
    public MonsterController TargetMonsterController;
    public AdmiralController TargetAdmiralController;
    public TowerController TargetTowerController;
    private Camera Camera;
    private Inputfields Inputfields;
    private Vector3 _screenPoint;
    private RaycastHit2D _hit;
    private bool isGunpowder;
    /// <summary>
    /// isArmor is a Mirror SyncVar, so a value set on the server is replicated to clients; Start
    /// writes it through NetworkisArmor, which reads and writes this field directly.
    /// </summary>
    [SyncVar] public bool isArmor;
    public bool _shooting;
    private float lastClickTime;
    private GameObject CameraCollider;
    public bool _isRepairing;
    private const int NormalRepairAmount = 5000;
    private const int VipRepairAmount = 7500;
    public GameObject RepairGO;
    public float RepairStartCooldown;
    public bool AndroidStack;

    private static Sprite _whiteSpriteAttack;

    /// <summary>
    /// Hedef imleç (reticle) görselini açar veya kapatır.
    /// </summary>
    public void SetTargetReticleVisual(GameObject targetGO, bool active)
    {
        // A null target does nothing; with Unity's null check this also covers a target that has
        // already been destroyed.
        if (targetGO == null) return;

        // --- PIRATEDESTRUCTIBLE DESTEĞİ ---
        PirateDestructible pirateDestructible = targetGO.GetComponent<PirateDestructible>();
        // Destructible pirate objects manage their own highlight, so they skip the reticle search
        // and the styling below.
        if (pirateDestructible != null)
        {
            pirateDestructible.SetTargeted(active);
            return;
        }

        // Reticle objesini önce bilinen yollarda, sonra tüm alt objelerde ara
        Transform reticle = targetGO.transform.Find("TargetPlayerReticle")
                         ?? targetGO.transform.Find("GameObject/TargetPlayerReticle")
                         ?? targetGO.transform.Find("VisualContainer/TargetPlayerReticle");

        // If none of the three fixed paths matches, every descendant is scanned, including
        // inactive ones (the true argument). The first transform named TargetPlayerReticle wins,
        // and the root itself is part of that array.
        if (reticle == null)
        {
            Transform[] allTransforms = targetGO.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in allTransforms)
            {
                if (t.name == "TargetPlayerReticle")
                {
                    reticle = t;
                    break;
                }
            }
        }

        // If no reticle exists anywhere, the call silently does nothing.
        if (reticle != null)
        {
            reticle.gameObject.SetActive(active);

            // Deactivating only hides the object. Sprite, color, rotation and scale are applied
            // each time it is turned on, overriding whatever the prefab had.
            if (active)
            {
                SpriteRenderer sr = reticle.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    // Daire (Circle) görselini yükle
                    Sprite circleSprite = PirateMapArena.LoadSpriteSafe("Pictures/Circle", "Circle");
                    // Two resource paths are tried in order. If both fail, the renderer keeps its
                    // current sprite but still gets the yellow color and sorting order.
                    if (circleSprite == null)
                    {
                        circleSprite = PirateMapArena.LoadSpriteSafe("Reticles/Circle", "Circle");
                    }
                    
                    if (circleSprite != null)
                    {
                        sr.sprite = circleSprite;
                    }

                    sr.color = new Color(0.978f, 1f, 0f, 1f); // Sarı
                    sr.sortingOrder = 3;
                }

                // The reticle is tilted about the X axis regardless of the target type.
                reticle.localEulerAngles = new Vector3(32.25f, 0f, 0f);

                // PirateMap'teki oyuncularda ölçek değiştirilmez
                bool isPirateMap = false;
                Player pTarget = targetGO.GetComponent<Player>();
                // Only a target with a Player component whose Map is exactly "PirateMap" keeps its
                // own reticle scale. NPCs, monsters and players on other maps get the fixed scale
                // below.
                if (pTarget != null && pTarget.Map == "PirateMap")
                {
                    isPirateMap = true;
                }

                if (!isPirateMap)
                {
                    reticle.localScale = new Vector3(0.01416f, 0.01896f, 0.016f);
                }
            }
        }
    }

    /// <summary>
    /// Hedef objenin UI'da gösterilecek Spritini (ShipSprite veya GameObject) bulur
    /// </summary>
    public Sprite GetTargetSprite(GameObject targetGo)
    {
        // Returns null for a null target, and also when none of the checks below finds a sprite.
        if (targetGo == null) return null;

        // 1. Oyuncu Gemisi Kontrolü
        PlayerMovementController pmc = targetGo.GetComponent<PlayerMovementController>();
        // A player ship uses its current ShipSprite, falling back to the first DesignSprites
        // entry. If both are empty, the search continues with the later checks rather than
        // returning.
        if (pmc != null)
        {
            if (pmc.ShipSprite != null && pmc.ShipSprite.sprite != null)
                return pmc.ShipSprite.sprite;              

            if (pmc.DesignSprites != null && pmc.DesignSprites.Count > 0 && pmc.DesignSprites[0] != null)
                return pmc.DesignSprites[0];              
        }

        // 2. NPC Kontrolü
        NpcMovementController2 npc = targetGo.GetComponent<NpcMovementController2>();
        // NPCs follow the same pattern: the live renderer's sprite first, then the first entry of
        // SpriteList.
        if (npc != null)
        {
            if (npc._spriteRenderer != null && npc._spriteRenderer.sprite != null)
                return npc._spriteRenderer.sprite;              

            if (npc.SpriteList != null && npc.SpriteList.Length > 0 && npc.SpriteList[0] != null)
                return npc.SpriteList[0];              
        }

        // 3. Canavar Kontrolü
        MonsterController monster = targetGo.GetComponent<MonsterController>();
        // Monsters and towers return a dedicated damage-info sprite. One without that sprite falls
        // through to the generic renderer check.
        if (monster != null && monster.DamageInfoSprite != null)
            return monster.DamageInfoSprite;          

        // 4. Kule (Tower) Kontrolü
        TowerController tower = targetGo.GetComponent<TowerController>();
        if (tower != null && tower.TowerDamageInfoSprite != null)
            return tower.TowerDamageInfoSprite;     

        // 5. Genel Yedek SpriteRenderer Kontrolü
        SpriteRenderer sr = targetGo.GetComponentInChildren<SpriteRenderer>();
        // As a last resort, the first SpriteRenderer found on the object or its children is used,
        // which may be any part of the visual.
        if (sr != null && sr.sprite != null)
            return sr.sprite;     

        return null;
    }


    // Start is called before the first frame update
    void Start()
    {
        // Only the local player's instance binds to the UI; remote copies of this component leave
        // all canvas-related fields untouched.
        if (!isLocalPlayer) return;
        
        // Each controller is looked up by name first, then by type if the named object is missing
        // or lacks the component.
        GameObject cc = GameObject.Find("CanvasController");
        if (cc != null) this.CanvasController = cc.GetComponent<CanvasController>();
        if (this.CanvasController == null) this.CanvasController = FindObjectOfType<CanvasController>();

        GameObject ccn = GameObject.Find("CanvasControllerNetwork");
        if (ccn != null) this.CanvasControllerNetwork = ccn.GetComponent<CanvasControllerNetwork>();
        if (this.CanvasControllerNetwork == null) this.CanvasControllerNetwork = FindObjectOfType<CanvasControllerNetwork>();

        // Unity calls Start only once, so this early return leaves the camera, input fields,
        // Cannon, Harpoon and shooting mode unset by this method.
        if (this.CanvasController == null || this.CanvasControllerNetwork == null)
        {
            Debug.LogWarning("[AttackSystem] CanvasController or CanvasControllerNetwork not ready yet.");
            return;
        }

        // Registering this component and its GameObject gives the canvas a reference to the local
        // player's attack system.
        this.CanvasController.PAttackSystemC = this;
        this.CanvasController.Player = this.gameObject; 
        CameraCollider = this.CanvasController.CameraCollider.gameObject;
        Camera = this.CanvasController.Camera.gameObject.GetComponent<Camera>();
        Cannon = this.CanvasController.Cannon;
        Harpoon = this.CanvasController.Harpoon;
        this.Inputfields = this.CanvasController.Inputfields;
        // The welcome message is shown once. Clearing the flag on the canvas stops later spawns of
        // the local player from showing it again.
        if (this.CanvasController.WelcomeToSeaFirst)
        {
            this.CanvasController.KillInfoTextWriter("<color=yellow>" + this.CanvasController.Localize("WelcomeToSea") + "</color>");
            this.CanvasController.WelcomeToSeaFirst = false;
        }

        isGunpowder = CanvasController.isGunpowder;
        // Writing through NetworkisArmor sets the replicated armor flag from the local canvas
        // setting.
        this.NetworkisArmor = CanvasController.isArmor;
        // Called only after Cannon, Harpoon and isGunpowder have been copied from the canvas.
        CannonHarpoonSetter();
        // Auto-fire in the settings starts the ship in shooting mode; otherwise shooting starts
        // off.
        if (CanvasController.SettingsAutoFire_bool) _shooting = true;
        else _shooting = false;
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public bool NetworkisArmor { get => isArmor; set => isArmor = value; }
}
