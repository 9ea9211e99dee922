/*
 * Serves as the scene-wide hub for the in-game canvas. It holds a static Instance set in Awake,
 * references to the other controllers, and many inspector-assigned HUD widgets, panels and flags,
 * often duplicated with a 2 or Android suffix. Awake builds the ItemSprites lookup from
 * ItemSpritesList and prepares the damage-info panels, and SettingsSetter seeds PlayerPrefs
 * defaults and loads the auto-fire flag. Each frame, Update first reacts to screen-size changes;
 * then, on desktop only and while no listed input field has focus and the attack system is
 * assigned, it routes the speed, gunpowder, armor and rocket keys to their UI actions. Button
 * handlers toggle auto-fire, the announcements panel and the camera's fullscreen viewport.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Mirror;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using UnityEngine.Video;
using UnityEngine.Events;
using Cinemachine;
using UnityEngine.Networking;
using Unity.Mathematics;
using Pathfinding;



public partial class CanvasController : MonoBehaviour
{
    public List<GameObject> SnowEffects;
    public List<ItemName> SlotButtons;
    public ClientSocketController ClientSocketController;
    /// <summary>
    /// Static handle to the component, assigned in Awake. It is null until some CanvasController
    /// has awoken, and if several exist the last one to run Awake wins.
    /// </summary>
    public static CanvasController Instance { get; private set; }
    public GameObject Disconnected;
    public GameObject LoginFailed;
    public ServerRequestSender ServerRequestSender;
    public CanvasControllerNetwork CanvasControllerNetwork;
    public MapPositions MapPositions;
    public DatabaseController DatabaseController;
    public DesignController DesignController;
    public FleetController FleetController;
    public BallController BallController;
    public QuestController QuestController;
    public LogbookController LogbookController;
    public WebSocketController WebSocketController;
    public ChatController ChatController;
    public LeaderboardController LeaderboardController;
    public IslandController IslandController;
    public ShipVisibilityController ShipVisibilityController;
    public ServerInfo ServerInfo;
    public PearlSpawnSystem PearlSpawnSystem;

    [Header("Player")]
    public GameObject Player;
    public Player PPlayerC;
    public AttackSystem PAttackSystemC;
    public CameraController PlayerCameraControllerC;
    public PlayerMovementController PPlayerMovementControllerC;
    public Inputfields Inputfields;
    public string Cannon;
    public string Harpoon;
    public bool isFirstSpawn;

    [Header("UI")]
    public FadeOutEffect LeagueOfSeaFadeOut;
    public GameObject DistanceEffect;
    public Image HpIMG;
    public Image HpIMG2;
    public Image TpIMG;
    public Image TpIMG2;
    public Image HpIMGAndroid;
    public Image TpIMGAndroid;
    public TextMeshProUGUI HpTMP;
    public TextMeshProUGUI HpTMP2;
    public TextMeshProUGUI TpTMP;
    public TextMeshProUGUI TpTMP2;
    public TextMeshProUGUI EpTMP;
    public TextMeshProUGUI HpTMPAndroid;
    public TextMeshProUGUI TpTMPAndroid;
    public TextMeshProUGUI EpTMPAndroid;
    public Image FireImage;
    public Image FireStopImage;
    public Image FireImage2;
    public Image FireStopImage2;
    public Image FireImageAndroid;
    public Image FireStopImageAndroid;
    public Image SeizeImage;
    public Image RepairImage;
    public Image RepairImage2;
    public Image RepairImageAndroid;
    public Image CurrentCannonImage;
    public Image CurrentCannonImage2;
    public Image CurrentHarpoonImage;
    public Image CurrentHarpoonImage2;
    public Image CurrentCannonImageAndroid;
    public Image CurrentHarpoonImageAndroid;
    public TextMeshProUGUI CurrentCannonTMP;
    public TextMeshProUGUI CurrentCannonTMP2;
    public TextMeshProUGUI CurrentHarpoonTMP;
    public TextMeshProUGUI CurrentHarpoonTMP2;
    public TextMeshProUGUI CurrentCannonTMPAndroid;
    public TextMeshProUGUI CurrentHarpoonTMPAndroid;
    public TextMeshProUGUI GoldValueTMP;
    public TextMeshProUGUI GoldValueTMP2;
    public TextMeshProUGUI PearlValueTMP;
    public TextMeshProUGUI PearlValueTMP2;
    public TextMeshProUGUI CannonValueTMP;
    public TextMeshProUGUI HarpoonValueTMP;
    public TextMeshProUGUI QuitTimerTMP;
    public GameObject WaterDead;
    public GameObject MapJumpGO;
    public TextMeshProUGUI MapJumpTextTMP;
    public GameObject MapJumpGOFullscreen;
    public TextMeshProUGUI MapJumpTextTMPFullscreen;
    public TextMeshProUGUI MapJumpTextInfoTMP;
    public MinimapShipIconSetter MinimapShipIconSetter;
    public GameObject ExitRaidGO;
    public TextMeshProUGUI FleetUpgradeGoldValueTMP;
    public TextMeshProUGUI FleetUpgradePearlValueTMP;
    public Button SeizeButton;
    public Button FireButton;
    public Button FireButton2;
    public Button FireStopButton;
    public Button FireStopButton2;
    public Button RepairButton;
    public Button RepairButton2;
    public GameObject LoadingJump;
    public GameObject FleetUpgradeInfoPage;
    public TextMeshProUGUI GunpowderCountTMP;
    public TextMeshProUGUI PirateTicketCountTMP;
    public TextMeshProUGUI TradeItemCountTMP;
    public TextMeshProUGUI ArmorCountTMP;
    public TextMeshProUGUI GunpowderCountTMPAndroid;
    public TextMeshProUGUI ArmorCountTMPAndroid;

    [Header("UI Panels")]
    public GameObject MarketGO;
    public GameObject SettingsGO;
    public GameObject MinimapGO;
    public GameObject TenderGO;
    public GameObject ShipGO;
    public GameObject QuestGO;
    public GameObject FleetGO;
    public GameObject FleetUpdatePageGO;
    public FleetUpgradePage FleetUpgradePage;
    public GameObject FleetUpgradePageRightSide;
    public GameObject UpgraderUI;
    public GameObject ProfileUI;
    public GameObject LogbookUI;
    public GameObject EnterCodeUI;
    public GameObject LeaderboardGO;
    public GameObject ChatGO;
    public GameObject MapGO;
    public GameObject SpyGO;

    [Header("Colors")]
    public Color _fireCooldownColor1;
    public Color _fireCooldownColor2;
    public Color _fireStopCooldownColor1;
    public Color _fireStopCooldownColor2;
    public Color _repairCooldownColor1;
    public Color _repairCooldownColor2;
    /// <summary>
    /// Fixed RGB colors in Unity's 0 to 1 channel range; for example, a red channel of 0.8
    /// corresponds to about 204 out of 255.
    /// </summary>
    private Color darkRedL = new Color(0.8f, 0.01568628f, 0.1176471f);
    private Color darkGreenL = new Color(0.007843138f, 0.6117647f, 0.1450981f);

    [Header("PlayerBooleans")]
    public bool isGunpowder;
    public bool isArmor;
    public bool isQuitting;
    public bool isEnteringRaid;
    public bool isExittingRaid;
    public bool isKicked;
    public bool isBanned;

    [Header("KillInfo")]
    public GameObject KillInfoPrefab;
    public GameObject KillInfoParent;
    public TextMeshProUGUI KillInfoText;
    public TextMeshProUGUI KillInfoText2;
    public List<string> _killInfoTexts;
    private string[] _killInfoLines;

    [Header("Camera")]
    public PolygonCollider2D CameraCollider;
    public CinemachineVirtualCamera Camera;
    public Camera CameraMain;
    public GameObject MinimapCamera;

    [Header("DamageInfo")]
    public GameObject DamageInfo1Parent;
    public Image DamageInfo1ShipImage;
    public TextMeshProUGUI DamageInfo1Nickname;
    public Image DamageInfo1HpImage;
    public TextMeshProUGUI DamageInfo1HpText;
    public DateTime _lastDamageInfoTime;
    public GameObject DamageInfo2Parent;
    public GameObject DamageInfo2Draft;
    public List<GameObject> DamageInfoChilds;
    /// <summary>
    /// Both dictionaries are keyed by GameObject and created at declaration, so they start empty
    /// rather than null.
    /// </summary>
    private Dictionary<GameObject, GameObject> _damageInfoObjectsDamageInfoGO = new Dictionary<GameObject, GameObject>();
    private Dictionary<GameObject, float> _damageInfoObjectsTimer = new Dictionary<GameObject, float>();

    [Header("Dead")]
    public GameObject DeadParent;
    public TextMeshProUGUI DeadText;

    [Header("CoordinateSystem")]
    public RectTransform TopCoordinate;
    public RectTransform LeftCoordinate;
    public TextMeshProUGUI CoordinateText;
    public TextMeshProUGUI CoordinateText2;
    public TextMeshProUGUI CoordinateText3;
    public TMP_InputField MoveCoordinateNumber;
    public TMP_InputField MoveCoordinateLetter;

    [Header("KeyCodes")]
    public KeyCodes KeyCodes;

    [Header("Configuration")]
    public GameObject CannonMenuGO;
    public GameObject HarpoonMenuGO;
    public GameObject CannonMenuGOAndroid;
    public GameObject HarpoonMenuGOAndroid;
    public GameObject ItemMenuGO;
    public GameObject ItemMenuGOAndroid;

    [Header("UISettings")]
    public GameObject UISettingsFullscreenButtonGO;
    public GameObject UISettingsCorners1GO;
    public GameObject UISettingsCorners2GO;
    public GameObject UISettingsCorners3GO;
    public GameObject UISettingsCorners4GO;
    public GameObject UISettingsAutoFireButtonGO;
    public GameObject UISettingsFpsLockVSyncButtonGO;
    public GameObject UISettingsFpsCounterButtonGO;
    public GameObject UISettingsFpsCounterGO;
    public GameObject UISettingsMiniQuestGO;
    public GameObject UISettingsMiniQuestButtonGO;
    public GameObject UISettingsVideoModeButtonGO;
    public GameObject UISettingsExtraMapButtonGO;
    public GameObject UISettingsExtraMapGO;
    public GameObject UISettingsSoundsButtonGO;

    [Header("Visual Effects Setting")]
    public GameObject UISettingsVisualEffectsButtonGO;
    public bool SettingsVisualEffects_bool;
    /// <summary>
    /// Static, so the event belongs to the type rather than to Instance; handlers stay attached
    /// even after this component is destroyed, unless they unsubscribe.
    /// </summary>
    public static Action<bool> OnVisualEffectsToggled;

    [Header("Trade & Language Settings")]
    public GameObject UISettingsAutoDeclineTradeButtonGO;
    public bool SettingsAutoDeclineTrade_bool;
    private TMP_Dropdown _settingsLanguageDropdown;
    private bool _languageDropdownInitializing = false;
    private bool _languageEventsSubscribed;

    [Header("HUD Scale & Responsive Layout")]
    // HUD Scale
    private Slider _hudScaleSlider;
    private TextMeshProUGUI _hudScaleValueText;
    // HUD element cached transforms
    private RectTransform _bottomSlotsRt;
    private RectTransform _hpBarRt;
    private RectTransform _tpBarRt;
    private RectTransform _centerButtonRt;
    private RectTransform _centerAltRt;
    private RectTransform _barsPcHpTpRt;
    // Base values
    private Vector3 _baseBottomSlotsScale;
    private Vector3 _baseHpBarScale;
    private Vector3 _baseTpBarScale;
    private Vector3 _baseCenterBtnScale;
    private Vector3 _baseCenterAltScale;
    private Vector3 _baseBarsPcHpTpScale;
    private Vector2 _baseBottomSlotsPos;
    private Vector2 _baseHpBarPos;
    private Vector2 _baseTpBarPos;
    private Vector2 _baseCenterBtnPos;
    private float _baseBottomSlotsHeight;
    private float _baseBottomSlotsPivotY;
    private bool _hudBaseCaptured = false;
    // Resolution tracking
    private int _lastScreenWidth;
    private int _lastScreenHeight;
    // Minimap layout
    private bool _minimapLayoutFixed = false;
    // GameCanvas cache
    private Transform _cachedGameCanvas;
    private RectTransform _canvasCenterRt;
    private Vector3 _baseCanvasCenterScale;

    [Header("UIBooleans")]
    public bool IsCannonMenuOpen;
    public bool IsItemMenuOpen;
    public bool IsHarpoonMenuOpen;
    public bool IsCannonMenuOpenAndroid;
    public bool IsHarpoonMenuOpenAndroid;
    public bool IsItemMenuOpenAndroid;
    public bool IsMarketOpen;
    public bool IsSpyOpen;
    public bool IsChatOpen;
    public bool IsMapOpen;
    public bool SettingsFullscreen_bool;
    public bool SettingsFpsLockVSync_bool;
    public bool SettingsFpsCounter_bool;
    public bool SettingsMiniQuest_bool;
    public bool SettingsAutoFire_bool;
    public bool SettingsVideoMode_bool;
    public bool SettingsExtraMap_bool;
    public bool SettingsSounds_bool;
    public bool SettingsConfiguration_bool;
    public bool IsSettingsOpen;
    public bool IsMinimapOpen;
    public bool IsTenderOpen;
    public bool IsShipOpen;
    public bool IsQuestOpen;
    public bool IsFleetOpen;
    public bool IsLogbookOpen;
    public bool IsProfileOpen;
    public bool IsEnterCodeOpen;
    public bool IsLeaderboardOpen;
    public bool IsLogbookFirst;
    public bool IsLeaderboardFirst;

    [Header("UIItems")]
    public GameObject ItemsParent;
    public GameObject ItemPrefab;
    /// <summary>
    /// Items has no initializer, so it is null until something assigns it; ItemSprites, by
    /// contrast, starts as an empty dictionary that Awake fills.
    /// </summary>
    public Dictionary<string, ActiveItemInfo> Items;
    public List<ItemSprites> ItemSpritesList;
    public Dictionary<string, Sprite> ItemSprites = new Dictionary<string, Sprite>();
    public GameObject GunpowderUI;
    public GameObject GunpowderUI2;
    public GameObject ArmorUI;
    public GameObject ArmorUI2;
    public GameObject GunpowderAndroidUI;
    public GameObject ArmorAndroidUI;

    [Header("CannonballsUI")]
    public TextMeshProUGUI HollowballCountTMP;
    public TextMeshProUGUI EliteballCountTMP;
    public TextMeshProUGUI HealballCountTMP;
    public TextMeshProUGUI SnowballCountTMP;
    public TextMeshProUGUI FireworkballCountTMP;
    public TextMeshProUGUI HollowballCountTMPAndroid;
    public TextMeshProUGUI EliteballCountTMPAndroid;
    public TextMeshProUGUI HealballCountTMPAndroid;
    public TextMeshProUGUI SnowballCountTMPAndroid;
    public TextMeshProUGUI FireworkballCountTMPAndroid;

    [Header("HarpoonsUI")]
    public TextMeshProUGUI WoodharpoonCountTMP;
    public TextMeshProUGUI EliteharpoonCountTMP;
    public TextMeshProUGUI WoodharpoonCountTMPAndroid;
    public TextMeshProUGUI EliteharpoonCountTMPAndroid;

    [Header("UIShip")]
    public GameObject UIShipDesignsPage;
    public GameObject UIShipBallsPage;
    public GameObject UIShipShipPage;
    public GameObject UIShipEquippedParent;
    public GameObject UIShipEquippedDraft;
    public GameObject UIShipInventoryParent;
    public GameObject UIShipInventoryDraft;
    public GameObject TutorialGO;
    public GameObject UIChangeNicknamePage;
    public TMP_InputField UIChangeNicknameIF;
    public TextMeshProUGUI UIChangeNicknameResult;
    public Button UIChangeNicknameButton;
    public TextMeshProUGUI UIShipIdValueTMP;
    public TextMeshProUGUI UIShipVipDateValueTMP;
    public TextMeshProUGUI UIShipNicknameChangeDateValueTMP;
    public TextMeshProUGUI UIShipFleetLeftDateValueTMP;
    public Image UIShipShipImage;

    [Header("UILogbook")]
    public GameObject UILogbookParent;
    public GameObject UILogbookDraft;
    public List<string> LogbookRecords1;
    public List<string> LogbookRecords2;

    [Header("Keybindings")]
    public KeyCode KeyFire;
    public KeyCode KeyStopFire;
    public KeyCode KeySeize;
    public KeyCode KeyRepair;
    public KeyCode KeyCenter;
    public KeyCode KeyGunpowder;
    public KeyCode KeyArmor;
    public KeyCode KeySpeed;
    public KeyCode KeyRocket;
    public KeyCode KeyJump;

    [Header("DesignFeatures")]
    List<DesignFeatures> DesignFeaturesList;

    [Header("Market & Tender Ships")]
    public GameObject MarketEliteShip;
    public GameObject TenderEliteShip;

    [Header("MapInfo")]
    public List<GameObject> MapInfoList;

    [Header("Android Controls")]
    public FixedJoystick AndroidControlsJoystick;
    public JoystickHandler JoystickHandler;
    
    public string FleetDead;
    public GameObject LoadingGOLogin;
    public List<Sprite> RankSprites;
    public List<Sprite> BpRankSprites;
    private float _lastRepairRequestTime;
    /// <summary>
    /// Both seize colors are white and differ only in alpha: 1 for active and 0.3 for dim, so the
    /// dim state shows at 30 percent opacity.
    /// </summary>
    private readonly Color _seizeActiveColor = new Color(1f, 1f, 1f, 1f);
    private readonly Color _seizeDimColor = new Color(1f, 1f, 1f, 0.3f);

    public GameObject BarsPC;
    public GameObject BarsAndroid;
    public Slider CameraSpeedSlider;
    public TextMeshProUGUI CameraSpeedCount;
    public Slider CameraSizeSlider;
    public Slider CameraSizeSlider2;
    public AntiCheat AntiCheat;
    public GameObject PingCounterGO;
    public TextMeshProUGUI FireCooldownTMP;
    public TextMeshProUGUI FireCooldownTMP2;
    public TextMeshProUGUI FireCooldownAndroidTMP;
    public GameObject SpeedStoneCooldownImageGO;
    public GameObject SpeedStoneCooldownImageAndroidGO;
    public TextMeshProUGUI SpeedStoneCooldownTMP;
    public TextMeshProUGUI SpeedStoneCooldownAndroidTMP;
    public TextMeshProUGUI SpeedStoneCountTMP;
    public TextMeshProUGUI SpeedStoneCountAndroidTMP;
    public GameObject RocketCooldownImageGO;
    public GameObject RocketCooldownImageAndroidGO;
    public TextMeshProUGUI RocketCountTMP;
    public TextMeshProUGUI RocketCountTMPAndroid;
    public TextMeshProUGUI RocketCooldownTMP;
    public TextMeshProUGUI RocketCooldownAndroidTMP;
    public MarketDiscountController MarketDiscountController;
    public TextMeshProUGUI MarketDiscountTMP;

    public List<GameObject> FullScreenUIElements;
    public Image CTOPImage;
    public Image CLeftImage;
    public bool IsFullScreenBool;
    public RectTransform BarsPCRect;
    public bool WelcomeToSeaFirst;

    public GameObject AutoFireOnUI;
    public GameObject AutoFireOffUI;
    public GameObject AutoFireOnUI2;
    public GameObject AutoFireOffUI2;

    public GameObject MinimapSquareGO;
    public bool CannonMenuLocked;
    public bool HarpoonMenuLocked;
    public bool ItemMenuLocked;
    public List<GameObject> ConfigurationUIElements;
    public GameObject DamageInfo1Config;
    public GameObject DamageInfo2Config;
    public List<GameObject> CannonballList;
    public List<GameObject> HarpoonList;

    public TMP_Dropdown CameraWidthDropdown;
    public TMP_Dropdown CameraHeightDropdown;
    public List<GameObject> CameraWidthObjects;
    public List<GameObject> CameraHeightObjects;

    /// <summary>
    /// Created at declaration, so lookups work on an empty map instead of a null reference.
    /// </summary>
    private Dictionary<int, Vector2> leftCoordinatePosition = new Dictionary<int, Vector2>();

    public DynamicCoordinateUI DynamicCoordinateUI;

    public GridLayoutGroup GridLayoutGroup;
    public GridLayoutGroup GridLayoutGroupVertical;

    public List<TextMeshProUGUI> SlotTMPs;
    public AnnouncementsGame AnnouncementsGame;
    public GameObject AnnouncementGameGO;
    public GameObject AnnouncementGameDraftGO;
    public GameObject AnnouncementGameParentGO;

    public bool isEnteringPirateMap;
    public bool isExittingPirateMap;
    private bool _marketAmountsInitialized = false;

    /// <summary>
    /// Shows the announcements panel and clears the new-announcement marker by emptying its count
    /// text and hiding its badge image, so the marker stays gone after the panel opens.
    /// </summary>
    public void OpenAnnouncementGameGO()
    {
        AnnouncementGameGO.SetActive(true);
        AnnouncementsGame.NewAnnouncementCountText.text = "";
        AnnouncementsGame.NewAnnouncementImage.SetActive(false);
    }

    public void CloseAnnouncementGameGO()
    {
        AnnouncementGameGO.SetActive(false);
    }

    /// <summary>
    /// Switches both sets of on/off indicators together so the two layouts agree, then sets the
    /// attack system's _shooting flag to true. PAttackSystemC is used without a null check, so the
    /// player must already be assigned before this button works.
    /// </summary>
    public void AutoFireOnButton()
    {
        AutoFireOffUI.SetActive(false);
        AutoFireOnUI.SetActive(true);
        AutoFireOffUI2.SetActive(false);
        AutoFireOnUI2.SetActive(true);
        PAttackSystemC._shooting = true;
    }

    /// <summary>
    /// Mirror of AutoFireOnButton: both off indicators are shown, both on indicators hidden, and
    /// _shooting is cleared. It carries the same requirement that PAttackSystemC is assigned.
    /// </summary>
    public void AutoFireOffButton()
    {
        AutoFireOffUI.SetActive(true);
        AutoFireOnUI.SetActive(false);
        AutoFireOffUI2.SetActive(true);
        AutoFireOnUI2.SetActive(false);
        PAttackSystemC._shooting = false;
    }

    /// <summary>
    /// IsFullScreenBool records which camera mode is active, and each call flips it. Fullscreen
    /// uses the whole window; the framed mode uses the normalized Rect(0.15, 0.12, 0.7, 0.8). On a
    /// 1920x1080 screen that framed rect spans x 288 to 1632 (1344 px wide) and y 129.6 to 993.6
    /// (864 px tall).
    /// </summary>
    public void SwitchScreen()
    {
        if(!IsFullScreenBool)
        {
            CameraMain.rect = new Rect(0, 0, 1, 1);
            IsFullScreenBool = true;
            // The border images are only visible in framed mode, so they are disabled here and
            // re-enabled in the else branch.
            CTOPImage.enabled = false;
            CLeftImage.enabled = false;
            // Fixed offsets move the coordinate rulers and the PC bars to fit each mode; the two
            // branches use paired values, such as a bars y of -21.7 in fullscreen and 37.5 in
            // framed mode.
            TopCoordinate.anchoredPosition = new Vector2(TopCoordinate.position.x, 17);
            LeftCoordinate.anchoredPosition = new Vector2(-116, LeftCoordinate.position.y);
            BarsPCRect.anchoredPosition = new Vector2(BarsPCRect.anchoredPosition.x, -21.7f);
        }
        else
        {
            CameraMain.rect = new Rect(0.15f, 0.12f, 0.7f, 0.8f);
            IsFullScreenBool = false;
            CTOPImage.enabled = true;
            CLeftImage.enabled = true;
            TopCoordinate.anchoredPosition = new Vector2(TopCoordinate.position.x, -6.8f);
            LeftCoordinate.anchoredPosition = new Vector2(7.899994f, LeftCoordinate.position.y);
            BarsPCRect.anchoredPosition = new Vector2(BarsPCRect.anchoredPosition.x, 37.5f);
        }
        // Each element is flipped from its own current state rather than set from
        // IsFullScreenBool. These objects must therefore start in the state matching the initial
        // mode, or they stay inverted on every later toggle.
        foreach (GameObject item in FullScreenUIElements)
        {
            item.SetActive(!item.activeSelf);
        }
    }

    /// <summary>
    /// Order matters: batch mode exits before anything, the resize check runs next on every
    /// platform, and only then does the desktop-only hotkey handling begin.
    /// </summary>
    private void Update()
    {
        // Skip UI updates on dedicated server (headless mode has no display)
        if (Application.isBatchMode) return;

        // The resize check comes before the mobile return, so mobile layouts are also rebuilt when
        // the screen size or orientation changes.
        if (Screen.width != _lastScreenWidth || Screen.height != _lastScreenHeight)
        {
            HandleResponsiveScreenResize();
        }

        // Keyboard shortcuts are desktop-only; on mobile platforms nothing after this line runs.
        if(Application.isMobilePlatform) return;
        bool isAnyInputFieldFocused = false;
        if (Inputfields != null && Inputfields.inputFields != null)
        {
            // Scans every listed field without stopping early. A single focused field is enough to
            // suppress hotkeys, so typing a letter that matches a binding does not trigger an
            // action. Null entries in the list are skipped.
            foreach (TMP_InputField inputField in Inputfields.inputFields)
            {
                if (inputField != null && inputField.isFocused)
                {
                    isAnyInputFieldFocused = true;
                }
            }
        }

        if (isAnyInputFieldFocused) return;

        // Hotkeys need the player's attack system, so nothing below runs until PAttackSystemC is
        // assigned.
        if(PAttackSystemC == null) return;

        // On the map named PirateMap all four hotkeys are disabled. When DatabaseController is
        // null the check is skipped and the hotkeys stay active.
        if(DatabaseController != null && DatabaseController.Map == "PirateMap") return;

        // GetKeyDown is true only on the frame the key goes down, so holding a key triggers its
        // action once rather than every frame.
        if(Input.GetKeyDown(KeySpeed))
        {
            // Speed and UIRocket both receive the same string literal as their argument, while
            // UIGunpowder and UIArmor take none.
            Speed("PrivateKeyForFunction");
        }

        if(Input.GetKeyDown(KeyGunpowder))
        {
            UIGunpowder();
        }

        if(Input.GetKeyDown(KeyArmor))
        {
            UIArmor();
        }

        if(Input.GetKeyDown(KeyRocket))
        {
            UIRocket("PrivateKeyForFunction");
        }
    }

    /// <summary>
    /// Runs before any Start, so Instance and the ItemSprites lookup are ready for other components
    /// that read them from their own Start methods.
    /// </summary>
    void Awake()
    {
        Instance = this;

        // Each damage-info object is null-checked, so scenes without them still initialize. The
        // two parents are made active and the draft kept hidden.
        if(DamageInfo1Parent != null)
        {
            DamageInfo1Parent.SetActive(true);
        }
        if(DamageInfo2Parent != null)
        {
            DamageInfo2Parent.SetActive(true);
        }
        if(DamageInfo2Draft != null)
        {
            DamageInfo2Draft.SetActive(false);
        }

        // Replaces whatever the inspector set for the fire cooldown colors with plain white.
        _fireCooldownColor1 = Color.white;
        _fireCooldownColor2 = Color.white;

        // Dictionary.Add throws ArgumentException on a duplicate key. Every key in ItemSpritesList
        // must be unique, or Awake stops at the duplicate and the entries after it are never
        // added.
        foreach (ItemSprites itemSprite in ItemSpritesList)
        {
            ItemSprites.Add(itemSprite.key, itemSprite.value);
        }
    }

    /// <summary>
    /// Writes a default only for keys not yet present, so stored user choices persist. For example,
    /// a missing FpsLockVSync becomes 1, while a stored 0 stays 0. ExtraMap and AutoFire default to
    /// 0; SettingsMapCorners, FpsCounter and FullScreen default to 1.
    /// </summary>
    public void SettingsSetter()
    {
        if(!PlayerPrefs.HasKey("SettingsMapCorners")) 
        {
            PlayerPrefs.SetInt("SettingsMapCorners", 1);
        }
        if(!PlayerPrefs.HasKey("FpsLockVSync")) 
        {
            PlayerPrefs.SetInt("FpsLockVSync", 1);
        }
        if(!PlayerPrefs.HasKey("FpsCounter")) 
        {
            PlayerPrefs.SetInt("FpsCounter", 1);
        }
        if(!PlayerPrefs.HasKey("ExtraMap")) 
        {
            PlayerPrefs.SetInt("ExtraMap", 0);
        }
        if(!PlayerPrefs.HasKey("AutoFire")) 
        {
            PlayerPrefs.SetInt("AutoFire", 0);
        }
        if(!PlayerPrefs.HasKey("FullScreen")) 
        {
            PlayerPrefs.SetInt("FullScreen", 1);
        }

        // Outside batch mode, AutoFire is written as 0 on every call, so a client always starts
        // with auto-fire off whatever was stored before. Only in batch mode does the stored or
        // default value carry through.
        if(!Application.isBatchMode)
        {
            PlayerPrefs.SetInt("AutoFire", 0);
        }
        // Only a stored value of exactly 1 maps to true; 0 or any other number leaves auto-fire
        // off.
        SettingsAutoFire_bool = PlayerPrefs.GetInt("AutoFire") == 1 ? true : false;

    }

    /// <summary>
    /// Lowercases the whole string and then uppercases only its first character, so "hELLO wORLD"
    /// becomes "hello world" and then "Hello world". The input must be non-null and at least one
    /// character long, because input[0] is read. Both case conversions use the current culture.
    /// </summary>
    string FirstLetterUpper(string input)
    {
        input = input.ToLower();

        // Convert the first character to uppercase and concatenate with the rest of the string
        return char.ToUpper(input[0]) + input.Substring(1);
    }
}
