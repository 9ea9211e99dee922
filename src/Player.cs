/*
 * Drives one networked ship. It holds synced identity, fleet, rank, design, hit points, admin flag
 * and map, and each field has a hook that redraws name tags, health bars, rank badges, sprites or
 * effects. On the local player, Start finds the scene's canvas controllers and loads profile
 * values from the database controller into the Network* accessors. It then sends those values to
 * the server through SetterCMD, which checks them before storing. The Network* accessors at the
 * end store a value and call its hook on the calling side, so local writes redraw the UI at once.
 * Commands and target RPCs carry death, quitting, item delivery, kicks and trading between client
 * and server, and the trade calls pass straight to TradeManager.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using System.Collections;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.PlayerLoop;
using LeagueOfSea.Trade;

/// <summary>
/// Other scripts reach the local instance through CanvasController.PPlayerC, which Start assigns on
/// the local player.
/// </summary>
public class Player : NetworkBehaviour
{
    /// <summary>
    /// Each synced field below carries a server change to every client, where Mirror calls the
    /// named hook; Fleet and Name share NicknameHook because both feed the same label.
    /// </summary>
    [SyncVar(hook = nameof(IdHook))]
    public int Id;
    /// <summary>
    /// The nickname code treats null, empty and "NOFLEET" alike as having no fleet.
    /// </summary>
    [SyncVar(hook = nameof(NicknameHook))]
    public string Fleet = "NOFLEET";
    [SyncVar(hook = nameof(RankHook))]
    public int Rank;
    /// <summary>
    /// Holds the raw Bp value copied from the database, not a sprite index; BpRankHook maps it
    /// through rankThresholds.
    /// </summary>
    [SyncVar(hook = nameof(BpRankHook))]
    public int BpRank;
    [SyncVar(hook = nameof(NicknameHook))]
    public string Name;
    [SyncVar(hook = nameof(DesignHook))]
    public string DesignName;
    [SyncVar(hook = nameof(FullHpHook))]
    public int FullHp;
    [SyncVar(hook = nameof(HpHook))]
    public int Hp;
    [SyncVar(hook = nameof(AdminHook))]
    public bool Admin;
    /// <summary>
    /// CheckDie compares this name with the pirate map name, and MapHook switches the pirate
    /// visuals from it.
    /// </summary>
    [SyncVar(hook = nameof(MapHook))] public string Map;
    /// <summary>
    /// Synced without a hook, so clients receive the value but nothing in this class reacts when it
    /// changes.
    /// </summary>
    [SyncVar] public long BoardedProtectionTicks;

    public GameObject AdminBones;
    private Color darkGreen = new Color(0f, 0.55f, 0f);
    private Color darkRedL = new Color32(72, 8, 1, 255);
    private Color darkGreenL = new Color32(0, 99, 3, 255);
    public Image RankImage;
    public Image BpRankImage;
    public DatabaseController DatabaseController;
    private List<DesignFeatures> DesignFeaturesList = new List<DesignFeatures>();
    public PlayerMovementController PlayerMovementController;
    /// <summary>
    /// Both properties look the component up on every access instead of caching it.
    /// </summary>
    public MapController MapController => GetComponent<MapController>();
    public AILerp AILerp => GetComponent<AILerp>();

    /// <summary>
    /// Ascending Bp limits for the battle-point badge. The highest limit reached, at index i,
    /// selects BpRankSprites[i + 1], and below the first limit sprite 1 stays. Example: Bp 650
    /// passes 600 at index 1 and shows sprite 2.
    /// </summary>
    private int[] rankThresholds = new int[]
    {
    500,600,700,800,900,1000,1100,1200,1500,2000,2600,3300,4200,5300,6600,8100,9800,12000,14000,17000,20000,23000,26000
    ,30000,35000,39000,44000,50000,55000,65000,70000,80000,85000,95000,100000,110000,130000,140000,150000,160000,180000,190000
    ,200000,220000,240000,260000,270000,290000,310000,330000,360000,380000,400000,430000,460000,480000,525000,550000,575000,600000
    ,650000,675000,700000,750000,775000,825000,875000,900000,950000,1000000
    };

    [Header("Hp")]

    [SerializeField] private TextMeshProUGUI IdTMP;
    /// <summary>
    /// Overhead bars on the ship itself, updated for every player, local or remote.
    /// </summary>
    [SerializeField] private Image HpIMG1;
    [SerializeField] private Image HpIMG2;
    [SerializeField] private TextMeshProUGUI NicknameTMP;

    /// <summary>
    /// HUD bars owned by the canvas. Start copies them in, or the HP hooks fetch them lazily, and
    /// only the local player writes to them.
    /// </summary>
    [SerializeField] private Image HpIMGCanvas;
    [SerializeField] private Image HpIMGCanvas2;
    [SerializeField] private TextMeshProUGUI HpTMPCanvas;
    [SerializeField] private TextMeshProUGUI HpTMPCanvas2;

    [SerializeField] private Image HpIMGCanvasAndroid;
    [SerializeField] private TextMeshProUGUI HpTMPCanvasAndroid;

    public CanvasController CanvasController;
    public CanvasControllerNetwork CanvasControllerNetwork;
    [SerializeField] SpriteRenderer LocalPlayerReticle;
    [SerializeField] SpriteRenderer TargetPlayerReticle;

    public CoordinateSystem CoordinateSystem;
    public PlayerMovementController2 PlayerMovementController2;
    public CameraController CameraController;

    public GameObject MinimapLocal;
    public GameObject MinimapEnemy;
    public PlayerFadeEffect PlayerFadeEffect;

    public GameObject WinterEffect;
    public GameObject GoldEffect;

    /// <summary>
    /// Copied from the database in GetDatabaseData; the respawn HP choice reads the database's Vip
    /// directly, not this field.
    /// </summary>
    public bool Vip;

    [Header("AudioEffects")]

    public AudioSource FireAudioSource;
    public AudioSource RepairAudioSource;
    public AudioSource LowHpAudioSource;

    [Header("EffectSettings")]

    public ParticleSystem FireEffectBLTR1;
    public ParticleSystem FireEffectBLTR2;
    public ParticleSystem FireEffectBLTR3;
    public ParticleSystem FireEffectBRTL1;
    public ParticleSystem FireEffectBRTL2;
    public ParticleSystem FireEffectBRTL3;

    /// <summary>
    /// Play the fire effect if the ship is shot.
    /// </summary>
    /// <param name="state">Effect type. true: BLTR / False: BRLT </param>
    public void FireEffect(bool state)
    {
        // Runs as a coroutine so the three bursts can be spaced 0.2 s apart without blocking the
        // frame.
        StartCoroutine(FireEffectIENUM(state));
    }

    private IEnumerator FireEffectIENUM(bool state)
    {
        // true plays the BLTR set and false the BRTL set; each set fires its three systems at 0,
        // 0.2 and 0.4 s.
        if (state)
        {
            FireEffectBLTR1.Play();
            yield return new WaitForSeconds(0.2f);
            FireEffectBLTR2.Play();
            yield return new WaitForSeconds(0.2f);
            FireEffectBLTR3.Play();
            // Ends here so the BRTL sequence below does not also play.
            yield break;
        }

        FireEffectBRTL1.Play();
        yield return new WaitForSeconds(0.2f);
        FireEffectBRTL2.Play();
        yield return new WaitForSeconds(0.2f);
        FireEffectBRTL3.Play();
    }

    //then make calculations and send all variables
    private void GetDatabaseData()
    {
        // Called from Start on the local player after DesignFeaturesList is filled. Writes go
        // through the Network* accessors, so the hooks redraw this client before SetterCMD sends
        // anything to the server.
        DatabaseController = CanvasController.DatabaseController;
        NetworkId = DatabaseController.Id;
        NetworkName = DatabaseController.Name;
        Vip = DatabaseController.Vip;

        //Full Hp settings
        int baseHp = 0;
        // Walks the list from the end and takes the first elite design whose Ep requirement the
        // player meets, skipping admin-only ships unless the player is admin. When several designs
        // qualify, list order decides which one wins.
        for (int i = DesignFeaturesList.Count - 1; i >= 0; i -= 1)
        {
            if (CanvasController.DatabaseController.Admin || !DesignFeaturesList[i].AdminShip)
            {
                if (DesignFeaturesList[i].EliteShip && CanvasController.DatabaseController.Ep >= DesignFeaturesList[i].Ep)
                {
                    baseHp = DesignFeaturesList[i].Hp;
                    break;
                }
            }
        }
        // Fallback when no design qualifies. SetterCMD accepts it only if some elite design has
        // exactly 20,000 Hp.
        if (baseHp <= 0)
        {
            baseHp = 20000;
        }
        // Set before Hp, so HpHook, which divides by FullHp, draws the ratio against the new
        // maximum.
        NetworkFullHp = baseHp;
        NetworkMap = DatabaseController.Map;
        NetworkBpRank = (int)DatabaseController.Bp;

        //Hp settings
        if (CanvasController.isFirstSpawn && DatabaseController.Hp > 0)
        {
            CanvasController.isFirstSpawn = false;
            NetworkHp = DatabaseController.Hp;
        }
        else if (DatabaseController.Vip)
        {
            NetworkHp = 15_000;
        }
        else
        {
            NetworkHp = 7_500;
        }

        //Player Card
        CanvasController.GoldValueTMP.text = DatabaseController.Gold.Value.ToString("#,0").Replace(',', '.');
        // "#,0" groups thousands and the comma is then swapped for a dot, so 1234567 becomes
        // 1.234.567 where the culture groups with commas.
        CanvasController.GoldValueTMP2.text = DatabaseController.Gold.Value.ToString("#,0").Replace(',', '.');
        CanvasController.PearlValueTMP.text = DatabaseController.Pearl.Value.ToString("#,0").Replace(',', '.');
        CanvasController.PearlValueTMP2.text = DatabaseController.Pearl.Value.ToString("#,0").Replace(',', '.');

        // Shows current Ep against the Ep of the next design, as given by CalculateNextDesignEp.
        CanvasController.EpTMP.text = DatabaseController.Ep.ToString("#,0").Replace(',', '.') + " / " + CanvasController.CalculateNextDesignEp().ToString("#,0").Replace(',', '.');
        CanvasController.TpTMP.text = CanvasController.Localize("ExperiencePoint") + DatabaseController.Tp.ToString("#,0").Replace(',', '.');
        CanvasController.TpTMP2.text = CanvasController.Localize("ExperiencePoint") + DatabaseController.Tp.ToString("#,0").Replace(',', '.');
        CanvasController.TpTMPAndroid.text = CanvasController.Localize("ExperiencePoint") + DatabaseController.Tp.ToString("#,0").Replace(',', '.');

        // Replaces the TP labels just written with the "current/target" form and refreshes the map
        // locks.
        UpdateUIController();
    }

    void Awake()
    {
        // Adds the pirate components when the object lacks them, so MapHook's lookup finds
        // PirateAvatarController on every instance.
        if (GetComponent<PirateAvatarController>() == null)
        {
            gameObject.AddComponent<PirateAvatarController>();
        }

        if (GetComponent<PirateCombatController>() == null)
        {
            gameObject.AddComponent<PirateCombatController>();
        }
    }

    void Start()
    {
        // All setup below is for the local player; remote copies change only through the synced
        // hooks.
        if (netIdentity == null || !isLocalPlayer)
            return;

        // Robust CanvasController search
        GameObject canvasObj = GameObject.Find("CanvasController");
        if (canvasObj != null)
            CanvasController = canvasObj.GetComponent<CanvasController>();
        
        // Falls back to a scene-wide search when no object has the exact name or that object lacks
        // the component.
        if (CanvasController == null)
            CanvasController = UnityEngine.Object.FindObjectOfType<CanvasController>();

        // Robust CanvasControllerNetwork search
        GameObject canvasNetObj = GameObject.Find("CanvasControllerNetwork");
        if (canvasNetObj != null)
            CanvasControllerNetwork = canvasNetObj.GetComponent<CanvasControllerNetwork>();

        if (CanvasControllerNetwork == null)
            CanvasControllerNetwork = UnityEngine.Object.FindObjectOfType<CanvasControllerNetwork>();

        // Without both controllers nothing below can be wired, so the method returns before
        // touching either of them.
        if (CanvasController == null || CanvasControllerNetwork == null)
        {
            Debug.LogWarning("[Player] CanvasController or CanvasControllerNetwork not ready yet.");
            return;
        }

        // Registers this ship and its AttackSystem and camera controller with the canvas
        // controllers, through which other scripts reach the local player.
        CanvasController.Player = gameObject;
        CanvasController.PPlayerC = GetComponent<Player>();
        CanvasController.PAttackSystemC = GetComponent<AttackSystem>();
        CanvasController.PlayerCameraControllerC = GetComponent<CameraController>();
        CanvasController.DamageInfoChilds.Clear();
        CanvasController.CameraSizeChanged();

        CanvasControllerNetwork.Player = gameObject;

        if (CanvasController.LeagueOfSeaFadeOut != null)
        {
            CanvasController.LeagueOfSeaFadeOut.StartFadeOut();
        }

        // Caches the HUD references that HpHookLocal, HpHook and FullHpHook write to.
        HpIMGCanvas = CanvasController.HpIMG;
        HpIMGCanvas2 = CanvasController.HpIMG2;
        HpTMPCanvas = CanvasController.HpTMP;
        HpTMPCanvas2 = CanvasController.HpTMP2;
        HpIMGCanvasAndroid = CanvasController.HpIMGAndroid;
        HpTMPCanvasAndroid = CanvasController.HpTMPAndroid;

        // Must be filled before GetDatabaseData, whose full-HP search reads this list.
        DesignFeaturesList = CanvasController.DesignController.DesignFeaturesDict.Values.ToList();
        GetDatabaseData();

        // Same badge lookup as BpRankHook, but it reads the database Bp rather than the synced
        // value.
        BpRankImage.sprite = CanvasController.BpRankSprites[1];
        for (int i = rankThresholds.Length - 1; i >= 0; i -= 1)
        {
            if (CanvasController.DatabaseController.Bp >= rankThresholds[i])
            {
                BpRankImage.sprite = CanvasController.BpRankSprites[i + 1];
                break;
            }
        }
        BpRankImage.enabled = true;
        // On the first data load the fleet is requested from FleetController and the flag is
        // cleared. On later spawns the cached fleet tag is applied, and any exception while
        // reading it counts as no fleet.
        if (CanvasController.FleetController.IsFirstData)
        {
            CanvasController.FleetController.GetPlayerFleet("Privkey");
            CanvasController.FleetController.IsFirstData = false;
        }
        else
        {
            try
            {
                if (CanvasController.FleetController.PlayerFleetData != null)
                {
                    NetworkFleet = CanvasController.FleetController.PlayerFleetData.Tag;
                }
                else
                {
                    NetworkFleet = "";
                }
            }
            catch
            {
                NetworkFleet = "";
            }
            // Sends the tag to the server so other clients receive it, then redraws this label in
            // the plain yellow form.
            CanvasController.PPlayerC.SetterFleetCMD(Fleet);
            CanvasController.PPlayerC.NicknameHookLocal();
        }

        tag = "Player";
        // CoordinateSystem needs the canvas and the map positions before UpdateMap can place the
        // current map.
        CoordinateSystem.CanvasController = CanvasController;
        CoordinateSystem.MapPositions = CanvasController.MapPositions;
        CoordinateSystem.UpdateMap(Map);
        // Sends the values loaded above to the server. SetterCMD drops them unless the key string
        // matches, FullHp equals an elite design's HP and Hp is not above FullHp.
        SetterCMD(Id, Name, FullHp, Hp, CanvasController.DatabaseController.Design, Map, "PrivateKeyForFunction", CanvasController.DatabaseController.Rank, CanvasController.DatabaseController.Admin, (int)CanvasController.DatabaseController.Bp);

        CanvasController.DesignController.ChangeDesignCMD(NetworkClient.localPlayer.gameObject, CanvasController.DatabaseController.Design, "Private");
        // Points every corner-click controller in the scene at this player's camera controller.
        foreach (CornerClickController cornerClickController in FindObjectsByType<CornerClickController>(FindObjectsSortMode.None))
        {
            cornerClickController.CameraController = CanvasController.PlayerCameraControllerC;
        }

        // For the local ship only the local minimap marker stays visible.
        MinimapEnemy.SetActive(false);
        MinimapLocal.SetActive(true);

        CanvasController.QuestController.GetQuests();
        CanvasController.BallController.CalculateTotalBallsMax();

        PlayerMovementController.SpeedController();
        HpController();
        UpdateUIController();

        // LocalSetter runs 0.5 s later and PlayerPrefsSetter 1 s later, both after the rest of
        // Start has finished.
        Invoke(nameof(LocalSetter), 0.5f);
        // Integer division: with FullHp 20,000 the limit is 6,666, so Hp 6,000 starts the warning
        // sound.
        if (Hp < FullHp / 3)
        {
            LowHpAudioSource.Play();
        }
        Invoke(nameof(PlayerPrefsSetter), 1f);
    }

    private void PlayerPrefsSetter()
    {
        // Writes a default for each missing loadout key, so the reads below always find a value.
        if (!PlayerPrefs.HasKey("Cannon"))
        {
            PlayerPrefs.SetString("Cannon", "Hollowball");
        }

        if (!PlayerPrefs.HasKey("Harpoon"))
        {
            PlayerPrefs.SetString("Harpoon", "Woodharpoon");
        }

        if (!PlayerPrefs.HasKey("Gunpowder"))
        {
            PlayerPrefs.SetInt("Gunpowder", 0);
        }

        if (!PlayerPrefs.HasKey("Armor"))
        {
            PlayerPrefs.SetInt("Armor", 0);
        }

        string Cannon = PlayerPrefs.GetString("Cannon");
        string Harpoon = PlayerPrefs.GetString("Harpoon");
        int Gunpowder = PlayerPrefs.GetInt("Gunpowder");
        int Armor = PlayerPrefs.GetInt("Armor");

        int CannonIndex = 0;
        int HarpoonIndex = 0;
        // Names not listed keep index 0, so an unrecognised saved cannon falls back to the first
        // list entry; the harpoon switch works the same way.
        switch (Cannon)
        {
            case "Hollowball":
                CannonIndex = 0;
                break;
            case "Eliteball":
                CannonIndex = 1;
                break;
            case "Fireworkball":
                CannonIndex = 2;
                break;
            case "Healball":
                CannonIndex = 3;
                break;
            default:
                break;
        }
        switch (Harpoon)
        {
            case "Woodharpoon":
                HarpoonIndex = 0;
                break;
            case "Eliteharpoon":
                HarpoonIndex = 1;
                break;
            default:
                break;
        }

        // The indexes assume CannonballList has at least four entries and HarpoonList at least
        // two.
        CanvasController.ChangeCannon(CanvasController.CannonballList[CannonIndex]);
        CanvasController.ChangeHarpoon(CanvasController.HarpoonList[HarpoonIndex]);
        // Only a stored value of 1 re-applies gunpowder or armor; any other value skips the call.
        if (Gunpowder == 1) { CanvasController.UIGunpowderPlayerPrefs(); }
        if (Armor == 1) { CanvasController.UIArmorPlayerPrefs(); }

    }

    /// <summary>
    /// Runs on the server with values from the owning client. Each accepted write goes through a
    /// Network* accessor, so the server runs the hooks too.
    /// </summary>
    [Command] private void SetterCMD(int id, string name, int fullHp, int hp, string Designname, string map, string key, int rank, bool admin, int bp)
    {
        // A call whose key string does not match changes nothing.
        if (key != "PrivateKeyForFunction")
        {
            return;
        }
        // The full HP is an elite design's, and the HP no more than it.
        if (!IsEliteDesignHp(fullHp) || hp > fullHp)
        {
            return;
        }

        NetworkId = id;
        NetworkName = name;
        NetworkFullHp = fullHp;
        NetworkHp = hp;
        NetworkDesignName = Designname;
        NetworkMap = map;
        NetworkRank = rank;
        NetworkAdmin = admin;
        NetworkBpRank = bp;

        // Admins are tagged on the server object here; clients tag remote admins in AdminHook.
        if (admin)
        {
            gameObject.tag = "Admin";
        }
        // Hands over the items owed to this player id. FindObjectOfType expects a TenderController
        // in the server's scene.
        UnityEngine.Object.FindObjectOfType<TenderController>().GiveUndeliveredItems(gameObject, id.ToString());
    }

    /// <summary>
    /// Server-side update of full HP alone, accepted only with the key and an elite design's HP; Hp
    /// is left as it was.
    /// </summary>
    [Command] private void SetterHpCMD(int hp, string key)
    {
        if (key != "PrivateKeyForFunction")
        {
            return;
        }
        if (!IsEliteDesignHp(hp))
        {
            return;
        }

        NetworkFullHp = hp;
    }

    // A ship's full HP is always one of the elite designs' (GetDatabaseData, HpController).
    private static bool IsEliteDesignHp(int hp)
    {
        // Searches the scene's DesignController on each call, so one must exist wherever the
        // commands run. Example: with elite designs of 20,000 and 35,000 Hp, 35,000 passes and
        // 30,000 fails.
        return UnityEngine.Object.FindObjectOfType<DesignController>().DesignFeaturesDict.Values.Any(design => design.EliteShip && design.Hp == hp);
    }

    [Command]
    public void SetterFleetCMD(string fleet)
    {
        // Stores the client's fleet tag on the server so it syncs to every client.
        NetworkFleet = fleet;
    }

    /// <summary>
    /// Scheduled from Start; shows the local reticle and re-applies the id, HP and nickname to the
    /// ship's own labels.
    /// </summary>
    private void LocalSetter()
    {
        LocalPlayerReticle.gameObject.SetActive(true);
        IdHookLocal(Id);
        HpHookLocal(Hp);
        NicknameHookLocal();
    }

    /// <summary>
    /// Same work as IdHook, callable directly: it renames the object "P" plus the id and sets the
    /// id label.
    /// </summary>
    public void IdHookLocal(int newValue)
    {
        gameObject.name = "P" + newValue;
        IdTMP.text = "Id: " + newValue.ToString();
    }

    public void HpHookLocal(int newValue)
    {
        // -1 stands for "use the current Hp".
        if (newValue == -1)
        {
            newValue = Hp;
        }

        // Fill is Hp over FullHp, and the colour runs from red at 0 to green at 1. Example: 5,000
        // of 20,000 gives 0.25 and a mostly red bar.
        HpIMG1.fillAmount = (float)newValue / (float)FullHp;
        HpIMG2.fillAmount = (float)newValue / (float)FullHp;
        HpIMG1.color = Color.Lerp(Color.red, Color.green, (float)newValue / (float)FullHp);
        HpIMG2.color = Color.Lerp(Color.red, Color.green, (float)newValue / (float)FullHp);

        HpIMGCanvas.fillAmount = (float)newValue / (float)FullHp;
        HpIMGCanvas2.fillAmount = (float)newValue / (float)FullHp;

        HpTMPCanvas.text = CanvasController.Localize("HealthPoint") + " " + newValue.ToString("#,0").Replace(',', '.') + " / " + FullHp.ToString("#,0").Replace(',', '.');
        HpTMPCanvas2.text = CanvasController.Localize("HealthPoint") + " " + newValue.ToString("#,0").Replace(',', '.') + " / " + FullHp.ToString("#,0").Replace(',', '.');

        HpIMGCanvasAndroid.fillAmount = (float)newValue / (float)FullHp;
        HpTMPCanvasAndroid.text = CanvasController.Localize("HealthPoint") + " " + newValue.ToString("#,0").Replace(',', '.') + " / " + FullHp.ToString("#,0").Replace(',', '.');
    }

    /// <summary>
    /// Draws only the yellow fleet prefix; unlike NicknameHook it does not colour by friend or foe.
    /// </summary>
    public void NicknameHookLocal()
    {
        if (Fleet != null && Fleet != "" && Fleet != "NOFLEET")
        {
            NicknameTMP.text = "<color=#FFFF00>[" + Fleet + "]</color> " + Name;
        }
        else
        {
            NicknameTMP.text = Name;
        }
    }
    public void MapHook(string oldMap, string newMap)
    {
        // Map already holds newMap when the accessor or Mirror calls this hook, so the accessor's
        // equality check returns at once.
        NetworkMap = newMap;
        // toggle pirate visuals based on map
        PirateAvatarController pavc = GetComponent<PirateAvatarController>();
        if (pavc != null)
        {
            // Pirate visuals turn on only for the literal map name "PirateMap".
            pavc.SetPirateVisuals(newMap == "PirateMap");
        }
    }


    //-------Updaters
    private void IdHook(int oldValue, int newValue)
    {
        // Keeps the object name and the id label in step with the synced id, as IdHookLocal does.
        IdTMP.text = "Id: " + newValue.ToString();
        gameObject.name = "P" + newValue;
    }

    private void HpHook(int oldValue, int newValue)
    {
        // The local player updates its HUD as well as its overhead bars; remote ships update only
        // their overhead bars.
        if (isLocalPlayer)
        {
            // The hook can fire before Start has cached the HUD references, so they are fetched
            // from the canvas here.
            if (HpIMGCanvas == null || HpIMGCanvasAndroid == null)
            {
                CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                HpIMGCanvas = CanvasController.HpIMG;
                HpIMGCanvas2 = CanvasController.HpIMG2;
                HpTMPCanvas = CanvasController.HpTMP;
                HpTMPCanvas2 = CanvasController.HpTMP2;
                HpIMGCanvasAndroid = CanvasController.HpIMGAndroid;
                HpTMPCanvasAndroid = CanvasController.HpTMPAndroid;
            }
            HpIMGCanvas.fillAmount = (float)newValue / (float)FullHp;
            HpIMGCanvas2.fillAmount = (float)newValue / (float)FullHp;

            HpTMPCanvas.text = CanvasController.Localize("HealthPoint") + " " + newValue.ToString("#,0").Replace(',', '.') + " / " + FullHp.ToString("#,0").Replace(',', '.');
            HpTMPCanvas2.text = CanvasController.Localize("HealthPoint") + " " + newValue.ToString("#,0").Replace(',', '.') + " / " + FullHp.ToString("#,0").Replace(',', '.');

            HpIMGCanvasAndroid.fillAmount = (float)newValue / (float)FullHp;
            HpTMPCanvasAndroid.text = CanvasController.Localize("HealthPoint") + " " + newValue.ToString("#,0").Replace(',', '.') + " / " + FullHp.ToString("#,0").Replace(',', '.');

            HpIMG1.fillAmount = (float)newValue / (float)FullHp;
            HpIMG2.fillAmount = (float)newValue / (float)FullHp;
            HpIMG1.color = Color.Lerp(Color.red, Color.green, (float)newValue / (float)FullHp);
            HpIMG2.color = Color.Lerp(Color.red, Color.green, (float)newValue / (float)FullHp);

            // At zero or below the HUD shows 0 instead of a negative value, and CheckDie runs 3 s
            // later.
            if (newValue <= 0)
            {
                HpIMGCanvas.fillAmount = 0;
                HpIMGCanvas2.fillAmount = 0;


                HpTMPCanvas.text = CanvasController.Localize("HealthPoint") + " 0 / " + FullHp.ToString("#,0").Replace(',', '.');
                HpTMPCanvas2.text = CanvasController.Localize("HealthPoint") + " 0 / " + FullHp.ToString("#,0").Replace(',', '.');

                HpIMGCanvasAndroid.fillAmount = 0;
                HpTMPCanvasAndroid.text = CanvasController.Localize("HealthPoint") + " 0 / " + FullHp.ToString("#,0").Replace(',', '.');
                Invoke(nameof(CheckDie), 3f);
            }

            // Uses the same one-third limit as Start, again with integer division.
            if (newValue < FullHp / 3)
            {
                LowHpAudioSource.Play();
            }
            else
            {
                LowHpAudioSource.Stop();
            }
        }
        else
        {
            HpIMG1.fillAmount = (float)newValue / (float)FullHp;
            HpIMG2.fillAmount = (float)newValue / (float)FullHp;
            HpIMG1.color = Color.Lerp(Color.red, Color.green, (float)newValue / (float)FullHp);
            HpIMG2.color = Color.Lerp(Color.red, Color.green, (float)newValue / (float)FullHp);
        }

        // For every ship, dropping below a third of FullHp shifts the sprite index up by 4 into
        // the damaged set, and rising back shifts it down. The index checks stop it from shifting
        // twice. Example: index 2 becomes 6 at low HP and returns to 2 after repair.
        if (newValue < FullHp / 3)//medium sactonu
        {
            if (PlayerMovementController != null && PlayerMovementController._lastIndex < 4)
            {
                PlayerMovementController._lastIndex += 4;
                // Applies the sprite only when the shifted index lies inside DesignSprites.
                if (PlayerMovementController.ShipSprite != null && 
                    PlayerMovementController.DesignSprites != null && 
                    PlayerMovementController._lastIndex >= 0 && 
                    PlayerMovementController._lastIndex < PlayerMovementController.DesignSprites.Count)
                {
                    PlayerMovementController.ShipSprite.sprite = PlayerMovementController.DesignSprites[PlayerMovementController._lastIndex];
                }
            }
        }
        else if (PlayerMovementController != null && PlayerMovementController._lastIndex >= 4)
        {
            PlayerMovementController._lastIndex -= 4;
            if (PlayerMovementController.ShipSprite != null && 
                PlayerMovementController.DesignSprites != null && 
                PlayerMovementController._lastIndex >= 0 && 
                PlayerMovementController._lastIndex < PlayerMovementController.DesignSprites.Count)
            {
                PlayerMovementController.ShipSprite.sprite = PlayerMovementController.DesignSprites[PlayerMovementController._lastIndex];
            }
        }
    }

    private void CheckDie()
    {
        // Skips when the death panel is already open, so a late or repeated check does nothing.
        if (CanvasController.DeadParent.activeSelf == true)
            return;

        // Compares Map with the configured pirate map name, or with "PirateMap" when there is no
        // PirateModeConfig instance. On that map the player leaves the map with a message instead
        // of going through the normal death.
        if (Map == (PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap"))
        {
            // Local player died on pirate island
            if (CanvasController != null)
            {
                CanvasController.KillInfoTextWriter("Korsan adasinda yenildiniz! Gemiye donuluyor...");
                CanvasController.ExitPirateMap("PrivateKeyForFunction");
            }
            return;
        }

        // Normal death on main map
        CanvasController.IAmDied("Enemy");
    }

    /// <summary>
    /// Repeats HpHook's bar update with the new FullHp as divisor and the current Hp as numerator;
    /// it schedules no death check and changes no sound or sprite.
    /// </summary>
    private void FullHpHook(int oldValue, int newValue)
    {
        if (isLocalPlayer)
        {
            if (HpIMGCanvas == null || HpIMGCanvasAndroid == null)
            {
                CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
                HpIMGCanvas = CanvasController.HpIMG;
                HpIMGCanvas2 = CanvasController.HpIMG2;
                HpTMPCanvas = CanvasController.HpTMP;
                HpTMPCanvas2 = CanvasController.HpTMP2;
                HpIMGCanvasAndroid = CanvasController.HpIMGAndroid;
                HpTMPCanvasAndroid = CanvasController.HpTMPAndroid;
            }
            HpIMGCanvas.fillAmount = (float)Hp / (float)newValue;
            HpIMGCanvas2.fillAmount = (float)Hp / (float)newValue;

            HpTMPCanvas.text = CanvasController.Localize("HealthPoint") + " " + Hp.ToString("#,0").Replace(',', '.') + " / " + newValue.ToString("#,0").Replace(',', '.');
            HpTMPCanvas2.text = CanvasController.Localize("HealthPoint") + " " + Hp.ToString("#,0").Replace(',', '.') + " / " + newValue.ToString("#,0").Replace(',', '.');

            HpIMGCanvasAndroid.fillAmount = (float)Hp / (float)newValue;
            HpTMPCanvasAndroid.text = CanvasController.Localize("HealthPoint") + " " + Hp.ToString("#,0").Replace(',', '.') + " / " + newValue.ToString("#,0").Replace(',', '.');

            HpIMG1.fillAmount = (float)Hp / (float)newValue;
            HpIMG2.fillAmount = (float)Hp / (float)newValue;
            HpIMG1.color = Color.Lerp(Color.red, Color.green, (float)Hp / (float)newValue);
            HpIMG2.color = Color.Lerp(Color.red, Color.green, (float)Hp / (float)newValue);

            if (Hp <= 0)
            {
                HpIMGCanvas.fillAmount = 0;
                HpIMGCanvas2.fillAmount = 0;

                HpTMPCanvas.text = CanvasController.Localize("HealthPoint") + " 0 / " + newValue.ToString("#,0").Replace(',', '.');
                HpTMPCanvas2.text = CanvasController.Localize("HealthPoint") + " 0 / " + newValue.ToString("#,0").Replace(',', '.');

                HpIMGCanvasAndroid.fillAmount = 0;
                HpTMPCanvasAndroid.text = CanvasController.Localize("HealthPoint") + " 0 / " + newValue.ToString("#,0").Replace(',', '.');
            }
        }
    }

    /// <summary>
    /// Snaps an angle to the middle of its quadrant: 45, 135, 225 or 315. Example: -30 becomes 330
    /// after normalising and returns 315.
    /// </summary>
    float RoundToNearestAngle(float angle)
    {
        angle = (angle + 360) % 360;
        if (angle >= 0 && angle < 90)
            return 45f;
        else if (angle >= 90 && angle < 180)
            return 135f;
        else if (angle >= 180 && angle < 270)
            return 225f;
        else
            return 315f;
    }

    private void DesignHook(string oldValue, string newValue)
    {
        // Reloads the sprite set for the new design and plays the fade. Both effects are then
        // hidden, and the winter effect returns for Frostbite or GhostKilimatu, the gold effect
        // for GhostRider.
        PlayerMovementController.UpdateSpriteList(newValue);
        PlayerFadeEffect.StartFadeEffect();
        WinterEffect.SetActive(false);
        GoldEffect.SetActive(false);
        if (newValue == "Frostbite" || newValue == "GhostKilimatu") WinterEffect.SetActive(true);
        else if (newValue == "GhostRider") GoldEffect.SetActive(true);
        else
        {
            WinterEffect.SetActive(false);
            GoldEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Colours the fleet tag as the viewing client sees it. A ship without a fleet shows its plain
    /// name, and a viewer without a fleet sees yellow. The viewer's own or a listed friendly fleet
    /// shows green, and any other fleet red.
    /// </summary>
    private void NicknameHook(string oldValue, string newValue)
    {
        // Looked up by name into a local variable that hides the field; a failed lookup or a null
        // PPlayerC leaves localFleet null, which counts as no fleet.
        var CanvasController = GameObject.Find("CanvasController")?.GetComponent<CanvasController>();
        string localFleet = CanvasController?.PPlayerC?.Fleet;

        if (string.IsNullOrEmpty(Fleet) || Fleet == "NOFLEET")
        {
            NicknameTMP.text = Name;
        }
        else if (string.IsNullOrEmpty(localFleet) || localFleet == "NOFLEET")
        {
            // I have no fleet — just show fleet as neutral
            NicknameTMP.text = "<color=#FFFF00>[" + Fleet + "]</color> " + Name;
        }
        else
        {
            // Check both fleets
            var friendlyFleets = CanvasController.FleetController.PlayerFleetData.FriendlyFleets;

            bool isFriendly = false;
            // FriendlyFleets is a comma-separated list whose entries are trimmed, so "ABC, XYZ"
            // matches Fleet "XYZ".
            foreach (string f in friendlyFleets.Split(','))
            {
                if (f.Trim() == Fleet) { isFriendly = true; break; }
            }

            if (Fleet == localFleet || isFriendly)
                NicknameTMP.text = "<color=#00FF00>[" + Fleet + "]</color> " + Name;
            else
                NicknameTMP.text = "<color=#FF0000>[" + Fleet + "]</color> " + Name;
        }
    }

    private void RankHook(int oldValue, int newValue)
    {
        // Dedicated servers and admins skip this; AdminHook sets the badge for admins.
        if (base.isServerOnly) return;
        if (Admin) return;

        if (CanvasController == null)
        {
            CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
        }

        // Rank bands map to sprites: 1 to 1, 2–4 to 2, 5–9 to 3, then one sprite per ten up to 59,
        // 60–99 to 9, 100–149 to 10, 150–179 to 11, 180–219 to 12 and 220 or more to 13. A rank of
        // 0 or below keeps the old sprite. Example: rank 75 gives sprite 9.
        if (newValue == 1)
        {
            RankImage.sprite = CanvasController.RankSprites[1];
        }
        else if (newValue > 1 && newValue < 5)
        {
            RankImage.sprite = CanvasController.RankSprites[2];
        }
        else if (newValue >= 5 && newValue < 10)
        {
            RankImage.sprite = CanvasController.RankSprites[3];
        }
        else if (newValue >= 10 && newValue < 20)
        {
            RankImage.sprite = CanvasController.RankSprites[4];
        }
        else if (newValue >= 20 && newValue < 30)
        {
            RankImage.sprite = CanvasController.RankSprites[5];
        }
        else if (newValue >= 30 && newValue < 40)
        {
            RankImage.sprite = CanvasController.RankSprites[6];
        }
        else if (newValue >= 40 && newValue < 50)
        {
            RankImage.sprite = CanvasController.RankSprites[7];
        }
        else if (newValue >= 50 && newValue < 60)
        {
            RankImage.sprite = CanvasController.RankSprites[8];
        }
        else if (newValue >= 60 && newValue < 100)
        {
            RankImage.sprite = CanvasController.RankSprites[9];
        }
        else if (newValue >= 100 && newValue < 150)
        {
            RankImage.sprite = CanvasController.RankSprites[10];
        }
        else if (newValue >= 150 && newValue < 180)
        {
            RankImage.sprite = CanvasController.RankSprites[11];
        }
        else if (newValue >= 180 && newValue < 220)
        {
            RankImage.sprite = CanvasController.RankSprites[12];
        }
        else if (newValue >= 220)
        {
            RankImage.sprite = CanvasController.RankSprites[13];
        }

        RankImage.enabled = true;
    }

    private void BpRankHook(int oldValue, int newValue)
    {
        if (Admin) return;
        // Uses the same threshold search as Start, but on the synced BpRank.
        if (isServerOnly) return;

        if (CanvasController == null)
        {
            CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
        }

        BpRankImage.sprite = CanvasController.BpRankSprites[1];
        for (int i = rankThresholds.Length - 1; i >= 0; i -= 1)
        {
            if (newValue >= rankThresholds[i])
            {
                BpRankImage.sprite = CanvasController.BpRankSprites[i + 1];
                break;
            }
        }

        BpRankImage.enabled = true;
    }

    private void AdminHook(bool oldValue, bool newValue)
    {
        // On remote copies the ship is tagged "Admin" and its collider turned off whenever this
        // hook runs, before newValue is read.
        if (!isLocalPlayer)
        {
            gameObject.tag = "Admin";
            gameObject.GetComponent<CapsuleCollider2D>().enabled = false;
        }

        if (newValue)
        {
            AdminBones.SetActive(true);
            // Admins get the first rank sprite and the last Bp sprite in place of what the rank
            // hooks would show.
            RankImage.sprite = CanvasController.RankSprites[1];
            BpRankImage.sprite = CanvasController.BpRankSprites[CanvasController.BpRankSprites.Count - 1];
        }
        else
        {
            AdminBones.SetActive(false);
        }
    }

    public void IAmDied(string enemyName)
    {
        // Local death: records the fleet, shows the death UI and the sunk message, then asks the
        // server to destroy this networked object.
        CanvasController.FleetDead = Fleet;
        CanvasController.IAmDied(enemyName);
        CanvasController.KillInfoTextWriter(CanvasController.Localize("YouWereSunk", enemyName));
        IAmDiedCMD();
    }
    [Command]
    void IAmDiedCMD()
    {
        // NetworkServer.Destroy removes the object on the server and on every client.
        NetworkServer.Destroy(gameObject);
    }

    public int PriceChecker(int gold, int pearl)
    {
        // Returns 123456789 when gold and pearl both cover the price, otherwise -1.
        if (DatabaseController.Gold >= gold && DatabaseController.Pearl >= pearl)
        {
            return 123456789;
        }
        else
        {
            return -1;
        }
    }

    [TargetRpc] public void RpcGiveItem(NetworkConnectionToClient conn, string itemName, int quantity)
    {
        // Runs only on the client of the given connection. It adds the item through the local
        // player's database controller and writes the tender message.
        var client = NetworkClient.localPlayer.GetComponent<AttackSystem>();
        client.CanvasController.DatabaseController.SwitchCaseUpdate(new List<string>() { itemName }, new List<int>() { quantity }, false);
        client.CanvasController.KillInfoTextWriter(CanvasController.Localize("TenderWon", quantity, itemName));
    }

    [TargetRpc]
    public void RPCKicked(NetworkConnectionToClient conn)
    {
        // Like RPCBanned below, this hands the notice to the local player's chat controller on the
        // targeted client.
        var client = NetworkClient.localPlayer.GetComponent<AttackSystem>();
        client.CanvasController.ChatController.Kicked();
    }

    [TargetRpc]
    public void RPCBanned(NetworkConnectionToClient conn)
    {
        var client = NetworkClient.localPlayer.GetComponent<AttackSystem>();
        client.CanvasController.ChatController.Banned();
    }

    [Command]
    public void CmdSyncTradeInventory(string snapshotJson)
    {
        // The trade commands run on the server and pass this player to TradeManager as the acting
        // side. The TargetRpcs below run on one client and pass the data to TradeManager's client
        // handlers.
        TradeManager.Instance.ServerSyncPlayerInventory(this, snapshotJson);
    }

    [Command]
    public void CmdSendTradeInvite(uint targetNetId)
    {
        TradeManager.Instance.ServerHandleSendTradeInvite(this, targetNetId);
    }

    [Command]
    public void CmdRespondTradeInvite(uint senderNetId, bool accept)
    {
        TradeManager.Instance.ServerHandleRespondTradeInvite(this, senderNetId, accept);
    }

    [Command]
    public void CmdUpdateTradeOffer(string offerJson)
    {
        TradeManager.Instance.ServerHandleUpdateTradeOffer(this, offerJson);
    }

    [Command]
    public void CmdSetTradeReady(bool isReady)
    {
        TradeManager.Instance.ServerHandleSetTradeReady(this, isReady);
    }

    [Command]
    public void CmdCancelTradeSession()
    {
        TradeManager.Instance.ServerHandleCancelTradeSession(this);
    }

    [TargetRpc]
    public void TargetReceiveTradeInvite(NetworkConnectionToClient conn, string inviterName, uint inviterNetId)
    {
        TradeManager.Instance.ClientHandleReceiveTradeInvite(inviterName, inviterNetId);
    }

    [TargetRpc]
    public void TargetOpenTradeWindow(NetworkConnectionToClient conn, uint partnerNetId, string partnerName)
    {
        TradeManager.Instance.ClientHandleOpenTradeWindow(partnerNetId, partnerName);
    }

    [TargetRpc]
    public void TargetUpdatePartnerOffer(NetworkConnectionToClient conn, string offerJson)
    {
        TradeManager.Instance.ClientHandleUpdatePartnerOffer(offerJson);
    }

    [TargetRpc]
    public void TargetPartnerTradeReady(NetworkConnectionToClient conn, bool isReady)
    {
        TradeManager.Instance.ClientHandlePartnerTradeReady(isReady);
    }

    [TargetRpc]
    public void TargetTradeCompleted(NetworkConnectionToClient conn, string receivedJson, string givenJson)
    {
        TradeManager.Instance.ClientHandleTradeCompleted(receivedJson, givenJson);
    }

    [TargetRpc]
    public void TargetTradeCancelled(NetworkConnectionToClient conn, string reason)
    {
        TradeManager.Instance.ClientHandleTradeCancelled(reason);
    }

    public void HpController()
    {
        // Recomputes the elite full HP with the same search as GetDatabaseData, but without the
        // 20,000 fallback, so baseHp stays 0 when no design qualifies.
        int realtimehp = FullHp;
        int baseHp = 0;
        for (int i = DesignFeaturesList.Count - 1; i >= 0; i -= 1)
        {
            if (CanvasController.DatabaseController.Admin || !DesignFeaturesList[i].AdminShip)
            {
                if (DesignFeaturesList[i].EliteShip && CanvasController.DatabaseController.Ep >= DesignFeaturesList[i].Ep)
                {
                    baseHp = DesignFeaturesList[i].Hp;
                    break;
                }
            }
        }



        // Only a change is applied: the local field is set first, then SetterHpCMD sends FullHp,
        // which by then already holds baseHp.
        if (realtimehp != baseHp)
        {
            NetworkFullHp = baseHp;
            SetterHpCMD(FullHp, "PrivateKeyForFunction");
        }
    }

    public void UpdateUIController()
    {
        // --- Level calculation & map locking ---
        int playerLevel = CanvasController.QuestController.CalculateLevel();
        long currentTp = CanvasController.DatabaseController.Tp;
        long nextMapThreshold = 0;

        foreach (GameObject map in CanvasController.MapInfoList)
        {
            MapInfo mapInfo = map.GetComponent<MapInfo>();

            // Example: at level 5, maps of level 1, 3, 6 and 9 unlock the first two, and the
            // level-6 map's Tp becomes the target.
            if (playerLevel >= mapInfo.Level)
            {
                // Unlock: player qualifies
                mapInfo.MapNotJumpable.SetActive(false);
            }
            else
            {
                // Lock: remember the first locked map's TP as nextMapThreshold
                if (nextMapThreshold == 0)
                    nextMapThreshold = mapInfo.Tp;

                mapInfo.MapNotJumpable.SetActive(true);
            }
        }

        // --- TP progress bar ---
        // If player is already at highest map (no locked maps ahead), show 100%
        long displayThreshold = nextMapThreshold != 0 ? nextMapThreshold : currentTp;

        CanvasController.TpTMP.text  = CanvasController.Localize("ExperiencePoint") + DatabaseController.Tp.ToString("#,0").Replace(',', '.') + "/" + displayThreshold.ToString("#,0").Replace(',', '.');
        CanvasController.TpTMP2.text = CanvasController.Localize("ExperiencePoint") + DatabaseController.Tp.ToString("#,0").Replace(',', '.') + "/" + displayThreshold.ToString("#,0").Replace(',', '.');

        // Fill is TP over the target. Example: 3,000 TP against a 12,000 target fills a quarter.
        CanvasController.TpIMG.fillAmount  = (float)DatabaseController.Tp / (float)displayThreshold;
        CanvasController.TpIMG2.fillAmount = (float)DatabaseController.Tp / (float)displayThreshold;

        // --- Android UI ---
        CanvasController.TpTMPAndroid.text  = CanvasController.Localize("ExperiencePoint") + DatabaseController.Tp.ToString("#,0").Replace(',', '.') + "/" + displayThreshold.ToString("#,0").Replace(',', '.');
        CanvasController.TpIMGAndroid.fillAmount = (float)DatabaseController.Tp / (float)displayThreshold;
    }

    public void QuitTag(string k)
    {
        // Client and server each check the string, and only "SafeQuit" changes anything; the
        // server then tags the ship "Quit".
        if (k == "SafeQuit")
        {
            QuitTagCMD(k);
        }
    }

    [Command]
    void QuitTagCMD(string k)
    {
        if (k == "SafeQuit")
        {
            gameObject.tag = "Quit";
        }
    }

    public void QuitFailedTag(string k)
    {
        // Same double check; a failed quit puts the "Enemy" tag back on the server.
        if (k == "SafeQuit")
        {
            QuitFailedTagCMD(k);
        }
    }
    [Command]
    void QuitFailedTagCMD(string k)
    {
        if (k == "SafeQuit")
        {
            gameObject.tag = "Enemy";
        }
    }

    [TargetRpc]
    public void KickGameRPC(NetworkConnectionToClient target)
    {
        // Runs on the kicked client. It tags its own player as quitting through the command, then
        // closes the application 2 s later.
        var client = NetworkClient.localPlayer.GetComponent<Player>();
        client.QuitTagCMD("SafeQuit");
        Invoke(nameof(CloseGame), 2f);
    }

    void CloseGame()
    {
        // Application.Quit has no effect inside the Unity editor.
        Application.Quit();
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public int NetworkId { get => Id; set { if (Id == value) return; int old = Id; Id = value; IdHook(old, value); } }
    /// <summary>
    /// Each accessor returns early when the value is unchanged. Otherwise it stores the new value
    /// and calls the matching hook directly, so the caller's own UI updates at once.
    /// </summary>
    public string NetworkFleet { get => Fleet; set { if (Fleet == value) return; string old = Fleet; Fleet = value; NicknameHook(old, value); } }
    public int NetworkRank { get => Rank; set { if (Rank == value) return; int old = Rank; Rank = value; RankHook(old, value); } }
    public int NetworkBpRank { get => BpRank; set { if (BpRank == value) return; int old = BpRank; BpRank = value; BpRankHook(old, value); } }
    public string NetworkName { get => Name; set { if (Name == value) return; string old = Name; Name = value; NicknameHook(old, value); } }
    public string NetworkDesignName { get => DesignName; set { if (DesignName == value) return; string old = DesignName; DesignName = value; DesignHook(old, value); } }
    public int NetworkFullHp { get => FullHp; set { if (FullHp == value) return; int old = FullHp; FullHp = value; FullHpHook(old, value); } }
    public int NetworkHp { get => Hp; set { if (Hp == value) return; int old = Hp; Hp = value; HpHook(old, value); } }
    public bool NetworkAdmin { get => Admin; set { if (Admin == value) return; bool old = Admin; Admin = value; AdminHook(old, value); } }
    public string NetworkMap { get => Map; set { if (Map == value) return; string old = Map; Map = value; MapHook(old, value); } }
}
