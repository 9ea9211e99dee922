/*
 * Builds and runs the client-side trade interface: an invitation prompt that declines on its own
 * after 20 seconds, a two-column trade window with eight item slots and gold and pearl amounts per
 * side, an item picker list and a quantity dialog. Each panel is created the first time it is
 * needed, from an inspector prefab, a Resources prefab or, failing both, a hierarchy built in
 * code. A Bind step then finds children by name and wires listeners, so built and prefab panels
 * must use the same child names. Local edits are written into TradeManager.Instance.LocalOffer and
 * pushed with UpdateLocalOffer. Public methods such as UpdatePartnerOfferUI and
 * UpdatePartnerReadyUI redraw the partner's side. Every panel is parented to a screen-space
 * overlay canvas chosen by GetTargetCanvas, and one instance persists across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;

namespace LeagueOfSea.Trade
{
    /// <summary>
    /// Singleton that owns every trade panel and the cached references into them. Panels stay alive
    /// once built and are only shown and hidden, so the cached references stay valid between
    /// trades.
    /// </summary>
    public class TradeUIController : MonoBehaviour
    {
        /// <summary>
        /// Backing field for Instance. Awake also sets it, and it is used to destroy any second
        /// copy.
        /// </summary>
        private static TradeUIController _instance;

        /// <summary>
        /// When assigned in the inspector, each prefab is used instead of the Resources prefab with
        /// the matching name (see LoadTradePrefab). When it is left empty and no Resources prefab
        /// exists, the panel is built in code instead.
        /// </summary>
        [Header("Prefabs (Optional Overrides)")]
        public GameObject invitationPromptPrefab;
        public GameObject tradeWindowPrefab;
        public GameObject itemPickerPrefab;
        public GameObject quantityModalPrefab;

        /// <summary>
        /// Visual assets loaded once by EnsureVisualResourcesLoaded. Any of them may stay null, and
        /// every builder then falls back to the white sprite with a flat colour.
        /// </summary>
        private TMP_FontAsset _uiFont;
        private Material _countFontMat;
        private Sprite _windowBgSprite;
        private Sprite _slotBgSprite;
        private Sprite _greenBtnSprite;
        private Sprite _redBtnSprite;
        private Sprite _closeBtnSprite;
        private Sprite _whiteSprite;
        /// <summary>
        /// Last canvas returned by GetTargetCanvas. It is reused only while it is active, enabled
        /// and still screen-space overlay.
        /// </summary>
        private Canvas _cachedHudCanvas;

        /// <summary>
        /// The invitation prompt's root and the parts that change on each invitation: the message
        /// text and the draining timeout bar.
        /// </summary>
        private GameObject _invitationModalGO;
        private TextMeshProUGUI _invitationMessageTMP;
        private Image _invitationTimeoutBar;
        /// <summary>
        /// Net id of the player whose invitation is showing. The accept, decline and close buttons
        /// and the timeout all send their answer for this id.
        /// </summary>
        private uint _currentInviterNetId;
        /// <summary>
        /// Running timeout coroutine. It is stopped and replaced when a new invitation arrives, so
        /// only one countdown runs at a time.
        /// </summary>
        private Coroutine _invitationTimeoutCoroutine;

        /// <summary>
        /// References into the trade window, filled by BindTradeWindow from children found by name.
        /// Any of them may be null if a prefab lacks that child, and each use is guarded.
        /// </summary>
        private GameObject _tradeWindowGO;
        private TextMeshProUGUI _titleTMP;
        private TextMeshProUGUI _localNameTMP;
        private TextMeshProUGUI _partnerNameTMP;
        private TextMeshProUGUI _localStatusTMP;
        private TextMeshProUGUI _partnerStatusTMP;
        private TextMeshProUGUI _infoBottomTMP;
        private Button _confirmBtn;
        private Image _confirmBtnImg;
        private TextMeshProUGUI _confirmBtnTMP;
        private TMP_InputField _localGoldInput;
        private TMP_InputField _localPearlInput;
        private Button _localGoldMaxBtn;
        private Button _localPearlMaxBtn;
        private TextMeshProUGUI _remoteGoldTMP;
        private TextMeshProUGUI _remotePearlTMP;
        /// <summary>
        /// Parallel lists for the eight slots on each side. The position in a list is the slot
        /// number only when every Slot_0 to Slot_7 child exists, because BindSlotsGrid skips
        /// missing slots without adding a placeholder.
        /// </summary>
        private readonly List<GameObject> _localSlots = new List<GameObject>();
        private readonly List<Image> _localSlotIcons = new List<Image>();
        private readonly List<TextMeshProUGUI> _localSlotCounts = new List<TextMeshProUGUI>();
        private readonly List<GameObject> _remoteSlots = new List<GameObject>();
        private readonly List<Image> _remoteSlotIcons = new List<Image>();
        private readonly List<TextMeshProUGUI> _remoteSlotCounts = new List<TextMeshProUGUI>();

        /// <summary>
        /// Picker panel and the layout content that receives one row per tradable item.
        /// </summary>
        private GameObject _itemPickerGO;
        private Transform _itemPickerContent;
        /// <summary>
        /// Slot the picker is choosing an item for. The value -1 means none, and CloseItemPicker
        /// resets it to -1.
        /// </summary>
        private int _selectedSlotForPicker = -1;

        /// <summary>
        /// Quantity dialog references, filled by BindQuantityModal.
        /// </summary>
        private GameObject _quantityModalGO;
        private Image _quantityIconImg;
        private TextMeshProUGUI _quantityItemNameTMP;
        private TextMeshProUGUI _quantityAvailableTMP;
        private TMP_InputField _quantityInput;
        private Button _quantityMaxBtn;
        private Button _quantityApplyBtn;
        private TextMeshProUGUI _quantityApplyBtnTMP;
        private Button _quantityRemoveBtn;
        private TextMeshProUGUI _quantityRemoveBtnTMP;
        /// <summary>
        /// The slot, item key and upper bound being edited in the quantity dialog. They are set by
        /// OpenQuantityModal, reset to -1, null and 0 by CloseQuantityModal, and read by
        /// ConfirmQuantityInput and RemoveOrCancelPendingSlot.
        /// </summary>
        private int _pendingSlotIndex = -1;
        private string _pendingItemKey;
        private long _pendingMaxAvailable;

        /// <summary>
        /// Lazy accessor. It returns the existing instance, or the first one found in the scene, or
        /// else creates a new GameObject with this component.
        /// </summary>
        public static TradeUIController Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Covers a controller placed in a scene whose Awake has not run yet when the
                    // first caller asks.
                    _instance = FindFirstObjectByType<TradeUIController>();
                    if (_instance == null)
                    {
                        // Adding the component runs Awake at once, which records it as _instance
                        // and loads the fonts and sprites.
                        GameObject singletonObj = new GameObject("TradeUIController");
                        _instance = singletonObj.AddComponent<TradeUIController>();
                        // DontDestroyOnLoad is only called in play mode, so a call from the editor
                        // does not keep an object around.
                        if (Application.isPlaying)
                        {
                            DontDestroyOnLoad(singletonObj);
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Enforces the single instance and loads the shared visuals early.
        /// </summary>
        private void Awake()
        {
            // A second controller, for example one that arrives with a newly loaded scene,
            // destroys its own GameObject and keeps the first.
            if (_instance != null && _instance != this)
            {
                // Outside play mode Destroy cannot be used, so DestroyImmediate is called there.
                if (Application.isPlaying) Destroy(gameObject);
                else DestroyImmediate(gameObject);
                return;
            }
            _instance = this;
            if (Application.isPlaying) DontDestroyOnLoad(gameObject);
            // Loading here means the first panel build does not stall on Resources loads. Each
            // builder still calls this again, in case the assets were not found here.
            EnsureVisualResourcesLoaded();
        }

        /// <summary>
        /// Fills every visual cache that is still null, so it is cheap to call repeatedly and
        /// retries anything that failed before. The font falls back through two Resources fonts and
        /// then the TextMesh Pro default.
        /// </summary>
        public void EnsureVisualResourcesLoaded()
        {
            if (_uiFont == null)
            {
                if (_uiFont == null) _uiFont = Resources.Load<TMP_FontAsset>("Fonts/NotoSans-Regular SDF");
                if (_uiFont == null) _uiFont = Resources.Load<TMP_FontAsset>("Fonts/Rooters SDF");
                if (_uiFont == null) _uiFont = TMP_Settings.defaultFontAsset;
            }

            // Each sprite is tried at a trade-specific path first and then at a shared UI path
            // (see LoadUiSprite).
            if (_windowBgSprite == null)
                _windowBgSprite = LoadUiSprite("UI/Trade/TradeWindowFrame", "Pictures/UI/BackgroundBarNo", "BackgroundBarNo");
            if (_slotBgSprite == null)
                _slotBgSprite = LoadUiSprite("UI/Trade/TradeSlotFrame", "Pictures/UI/slots", "slots");
            if (_greenBtnSprite == null)
                _greenBtnSprite = LoadUiSprite("UI/Trade/TradeButtonGreen", "Pictures/UI/SeafightDyna/componentassets_110_btn_green_small_seamless", "GreenBtn");
            if (_redBtnSprite == null)
                _redBtnSprite = LoadUiSprite("UI/Trade/TradeButtonRed", "Pictures/UI/SeafightDyna/componentassets_123_btn_red_small_seamless", "RedBtn");
            if (_closeBtnSprite == null)
                _closeBtnSprite = LoadUiSprite("UI/Trade/TradeCloseBtn", "Pictures/UI/SeafightDyna/componentassets_107_btn_close", "CloseBtn");
            // Material for the count labels on slots. When it stays null, the labels keep their
            // font's default material.
            if (_countFontMat == null && _countFontMat == null)
                _countFontMat = Resources.Load<Material>("UI/Trade/TradeCountFontMat");
        }

        /// <summary>
        /// Tries four sources in order and returns the first sprite found: Resources at the primary
        /// path, PirateMapArena.LoadSpriteSafe with the primary path and sub-name, Resources at the
        /// fallback path, and LoadSpriteSafe with the fallback path. It returns null when all four
        /// fail.
        /// </summary>
        private static Sprite LoadUiSprite(string primaryPath, string fallbackPath, string fallbackSubName = "")
        {
            Sprite s = Resources.Load<Sprite>(primaryPath);
            if (s != null) return s;
            s = PirateMapArena.LoadSpriteSafe(primaryPath, fallbackSubName);
            if (s != null) return s;
            s = Resources.Load<Sprite>(fallbackPath);
            if (s != null) return s;
            return PirateMapArena.LoadSpriteSafe(fallbackPath, fallbackSubName);
        }

        /// <summary>
        /// Makes a 2×2 white sprite once and caches it. Images that have no real art use it and
        /// take their look from Image.color, so white times the colour gives a flat fill.
        /// </summary>
        private Sprite GetWhiteSprite()
        {
            if (_whiteSprite == null)
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.SetPixels(new Color[] { Color.white, Color.white, Color.white, Color.white });
                tex.Apply();
                _whiteSprite = Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            }
            return _whiteSprite;
        }

        /// <summary>
        /// Picks the overlay canvas that trade panels are parented to, stopping at the first match.
        /// The order is: the cached canvas, then the root canvas of known HUD objects, then a
        /// parentless root named Canvas, then any other root overlay canvas with the listed name
        /// exclusions, then any overlay canvas at all. It returns null when there is no overlay
        /// canvas, and callers then skip building.
        /// </summary>
        private Canvas GetTargetCanvas()
        {
            // Any cached canvas that is no longer active or overlay falls through to a fresh
            // search.
            if (_cachedHudCanvas != null && _cachedHudCanvas.isActiveAndEnabled && _cachedHudCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return _cachedHudCanvas;

            // The HUD objects held by CanvasController are used as hints. The first slot button is
            // included only when the list has one, so a missing list adds a null that the loop
            // skips.
            if (CanvasController.Instance != null)
            {
                GameObject[] hints = new GameObject[]
                {
                    CanvasController.Instance.MarketGO,
                    CanvasController.Instance.LogbookUI,
                    CanvasController.Instance.ShipGO,
                    CanvasController.Instance.QuestGO,
                    CanvasController.Instance.SettingsGO,
                    CanvasController.Instance.ProfileUI,
                    CanvasController.Instance.LeaderboardGO,
                    CanvasController.Instance.UILogbookParent,
                    (CanvasController.Instance.SlotButtons != null && CanvasController.Instance.SlotButtons.Count > 0 && CanvasController.Instance.SlotButtons[0] != null)
                        ? CanvasController.Instance.SlotButtons[0].gameObject
                        : null
                };
                for (int i = 0; i < hints.Length; i++)
                {
                    if (hints[i] == null) continue;
                    // GetComponentInParent with true also finds canvases on inactive parents, and
                    // rootCanvas climbs past nested canvases to the one that sets render mode.
                    Canvas c = hints[i].GetComponentInParent<Canvas>(true);
                    if (c != null) c = c.rootCanvas;
                    if (c != null && c.renderMode == RenderMode.ScreenSpaceOverlay)
                    {
                        _cachedHudCanvas = c;
                        return c;
                    }
                }
            }

            // Search over every canvas, inactive ones included, used by the three fallback passes
            // below.
            Canvas[] allCanvases = FindObjectsByType<Canvas>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < allCanvases.Length; i++)
            {
                Canvas c = allCanvases[i];
                // First fallback: a scene-root overlay canvas named exactly "Canvas".
                if (c != null && c.isRootCanvas && c.renderMode == RenderMode.ScreenSpaceOverlay && c.gameObject.name == "Canvas" && c.transform.parent == null)
                {
                    _cachedHudCanvas = c;
                    return c;
                }
            }

            // Second fallback: any root overlay canvas whose name does not contain "Notification".
            // It is accepted when it has no parent transform, or when its parent is not named
            // "Login".
            for (int i = 0; i < allCanvases.Length; i++)
            {
                Canvas c = allCanvases[i];
                if (c != null && c.isRootCanvas && c.renderMode == RenderMode.ScreenSpaceOverlay && !c.gameObject.name.Contains("Notification"))
                {
                    if (c.transform.parent == null)
                    {
                        _cachedHudCanvas = c;
                        return c;
                    }
                    if (c.transform.parent.name != "Login")
                    {
                        _cachedHudCanvas = c;
                        return c;
                    }
                }
            }

            // Last fallback: any overlay canvas, nested or inactive included.
            for (int i = 0; i < allCanvases.Length; i++)
            {
                Canvas c = allCanvases[i];
                if (c != null && c.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    _cachedHudCanvas = c;
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes sure a panel sits under the target canvas, with unit scale, no rotation and z at
        /// 0, and draws above its siblings. When resetPosition is true, the panel also returns to
        /// defaultAnchoredPos, for example (0, 20) for the invitation prompt. Otherwise it keeps
        /// any position the user dragged it to.
        /// </summary>
        private void EnsurePanelOnHudCanvas(GameObject panelGO, Vector2 defaultAnchoredPos, bool resetPosition)
        {
            if (panelGO == null) return;
            Canvas targetCanvas = GetTargetCanvas();
            if (targetCanvas != null && panelGO.transform.parent != targetCanvas.transform)
            {
                // Passing false for worldPositionStays keeps the local layout values, so anchors
                // and sizes stay as built rather than being recalculated for the new parent.
                panelGO.transform.SetParent(targetCanvas.transform, false);
            }
            // Scale and rotation are reset because a panel moved between canvases, or taken from a
            // prefab, could carry other values.
            panelGO.transform.localScale = Vector3.one;
            panelGO.transform.localRotation = Quaternion.identity;

            RectTransform rt = panelGO.GetComponent<RectTransform>();
            if (rt != null)
            {
                if (resetPosition) rt.anchoredPosition = defaultAnchoredPos;
                // The z component is zeroed separately so the anchored x and y stay unchanged.
                rt.anchoredPosition3D = new Vector3(rt.anchoredPosition.x, rt.anchoredPosition.y, 0f);
            }

            // The mover has to point at the current canvas for its screen clamping. It is updated
            // here because the panel may have moved to a different canvas since it was bound.
            MovableUIObject movable;
            if (panelGO.TryGetComponent(out movable))
            {
                movable.rectTransform = rt;
                movable.Canvas = targetCanvas;
            }
            // Last sibling renders on top, so a reopened panel is not hidden behind other HUD
            // panels.
            panelGO.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Adds or reuses a MovableUIObject on the root and sets it to drag freely within the
        /// screen and come to the front. Position saving, a configuration mode and automatic
        /// child-drag setup are all turned off. It is called once while building, with a null
        /// canvas, and again in the Bind step with the real canvas.
        /// </summary>
        private static MovableUIObject ConfigureMovableWindow(GameObject root, Canvas canvas = null)
        {
            if (root == null) return null;
            MovableUIObject movable = root.GetComponent<MovableUIObject>();
            if (movable == null) movable = root.AddComponent<MovableUIObject>();
            movable.rectTransform = root.GetComponent<RectTransform>();
            movable.Canvas = canvas;
            movable.clampToScreen = true;
            movable.bringToFront = true;
            movable.requireConfigMode = false;
            movable.autoSavePosition = false;
            movable.autoSetupChildDragging = false;
            return movable;
        }

        /// <summary>
        /// Adds or reuses a UIDragForwarder on a child and points it at the window's mover. Does
        /// nothing when either argument is null.
        /// </summary>
        private static void AttachDragForwarder(GameObject targetGO, MovableUIObject movable)
        {
            if (targetGO == null || movable == null) return;
            UIDragForwarder forwarder = targetGO.GetComponent<UIDragForwarder>();
            if (forwarder == null) forwarder = targetGO.AddComponent<UIDragForwarder>();
            forwarder.targetMovable = movable;
        }

        /// <summary>
        /// The inspector override wins. Otherwise the prefab is loaded from Resources under
        /// Prefabs/Trade, and the result is null when that asset does not exist.
        /// </summary>
        private GameObject LoadTradePrefab(string prefabName, GameObject overridePrefab)
        {
            if (overridePrefab != null) return overridePrefab;
            return Resources.Load<GameObject>("Prefabs/Trade/" + prefabName);
        }

        /// <summary>
        /// Applies the shared UI font when one was loaded. Otherwise the text keeps whatever font
        /// it already has.
        /// </summary>
        private void ApplyFont(TextMeshProUGUI tmp)
        {
            if (tmp != null && _uiFont != null)
                tmp.font = _uiFont;
        }

        /// <summary>
        /// Adds the field to CanvasController's input-field list once, skipping any field already
        /// listed, and does nothing while CanvasController or its list is missing.
        /// </summary>
        private void RegisterInputField(TMP_InputField inputField)
        {
            if (inputField == null) return;
            if (CanvasController.Instance != null && CanvasController.Instance.Inputfields != null && !CanvasController.Instance.Inputfields.inputFields.Contains(inputField))
                CanvasController.Instance.Inputfields.inputFields.Add(inputField);
        }

        /// <summary>
        /// Removes the field from the same list. OnDestroy calls this for every field that was
        /// registered.
        /// </summary>
        private void UnregisterInputField(TMP_InputField inputField)
        {
            if (inputField == null) return;
            if (CanvasController.Instance != null && CanvasController.Instance.Inputfields != null)
                CanvasController.Instance.Inputfields.inputFields.Remove(inputField);
        }

        /// <summary>
        /// Builds a TMP input field in code: a dark background with an outline, a text area that
        /// clips to a 4×1 inset, and a white text child. It is limited to integers of at most 10
        /// characters and starts at "0".
        /// </summary>
        private static TMP_InputField CreateStyledInputField(Transform parent, string objectName, TMP_FontAsset font, float fontSize, TextAlignmentOptions alignment)
        {
            GameObject inputObj = new GameObject(objectName, typeof(RectTransform), typeof(Image), typeof(TMP_InputField));
            inputObj.transform.SetParent(parent, false);
            Image inputImg = inputObj.GetComponent<Image>();
            inputImg.color = new Color(0.06f, 0.05f, 0.04f, 0.94f);

            Outline outline = inputObj.AddComponent<Outline>();
            outline.effectColor = new Color(0.55f, 0.45f, 0.24f, 0.85f);
            outline.effectDistance = new Vector2(1f, -1f);

            // RectMask2D on the text area hides characters that scroll past the field's edges.
            GameObject textAreaObj = new GameObject("TextArea", typeof(RectTransform), typeof(RectMask2D));
            textAreaObj.transform.SetParent(inputObj.transform, false);
            RectTransform textAreaRt = textAreaObj.GetComponent<RectTransform>();
            textAreaRt.anchorMin = Vector2.zero;
            textAreaRt.anchorMax = Vector2.one;
            textAreaRt.offsetMin = new Vector2(4f, 1f);
            textAreaRt.offsetMax = new Vector2(-4f, -1f);

            GameObject txtObj = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            txtObj.transform.SetParent(textAreaObj.transform, false);
            RectTransform txtRt = txtObj.GetComponent<RectTransform>();
            txtRt.anchorMin = Vector2.zero;
            txtRt.anchorMax = Vector2.one;
            txtRt.offsetMin = Vector2.zero;
            txtRt.offsetMax = Vector2.zero;
            TextMeshProUGUI txt = txtObj.GetComponent<TextMeshProUGUI>();
            txt.fontSize = fontSize;
            txt.color = Color.white;
            txt.alignment = alignment;
            if (font != null) txt.font = font;

            TMP_InputField inputField = inputObj.GetComponent<TMP_InputField>();
            inputField.textViewport = textAreaRt;
            inputField.textComponent = txt;
            // TMP's IntegerNumber type accepts digits with a leading minus sign, which is why the
            // callers clamp parsed values to 0 or 1.
            inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            // Ten characters can hold "9999999999", which is more than int.MaxValue, so callers
            // parse into long and clamp before narrowing to int.
            inputField.characterLimit = 10;
            inputField.text = "0";
            return inputField;
        }

        /// <summary>
        /// Square close button pinned to the parent's top-right corner and inset by margin on both
        /// axes. Bind methods find it by the name Btn_Close and add its click handler.
        /// </summary>
        private GameObject CreateCloseButton(Transform parent, float size, float margin)
        {
            GameObject btnObj = new GameObject("Btn_Close", typeof(RectTransform), typeof(Image), typeof(Button));
            btnObj.transform.SetParent(parent, false);
            RectTransform rt = btnObj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(1f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 1f);
            // With pivot and anchor both at (1, 1), a negative offset moves the button in from the
            // corner. For margin 8.5 and size 13, its top-right corner sits 8.5 units left of and
            // below the parent's corner.
            rt.anchoredPosition = new Vector2(-margin, -margin);
            rt.sizeDelta = new Vector2(size, size);
            Image img = btnObj.GetComponent<Image>();
            img.sprite = _closeBtnSprite != null ? _closeBtnSprite : GetWhiteSprite();
            img.preserveAspect = true;
            img.color = Color.white;
            return btnObj;
        }

        /// <summary>
        /// Builds a labelled button anchored at one point, with a bold centred label inset by 2×1.
        /// Bind code later finds its label through the child name Text.
        /// </summary>
        private GameObject CreateActionButton(Transform parent, string name, string label, Sprite bgSprite, Color fallbackColor, Vector2 anchor, Vector2 pivot, Vector2 anchoredPos, Vector2 size, float fontSize)
        {
            GameObject btnObj = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            btnObj.transform.SetParent(parent, false);
            RectTransform rt = btnObj.GetComponent<RectTransform>();
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.anchoredPosition = anchoredPos;
            rt.sizeDelta = size;
            Image img = btnObj.GetComponent<Image>();
            img.sprite = bgSprite != null ? bgSprite : GetWhiteSprite();
            // A real sprite is drawn 9-sliced and untinted. With no sprite, the white sprite is
            // drawn plainly and tinted with fallbackColor.
            img.type = bgSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            // A multiplier of 2.5 makes the sliced borders thinner, scaled to these small buttons.
            if (bgSprite != null) img.pixelsPerUnitMultiplier = 2.5f;
            img.color = bgSprite != null ? Color.white : fallbackColor;

            GameObject txtObj = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            txtObj.transform.SetParent(btnObj.transform, false);
            RectTransform txtRt = txtObj.GetComponent<RectTransform>();
            txtRt.anchorMin = Vector2.zero;
            txtRt.anchorMax = Vector2.one;
            txtRt.offsetMin = new Vector2(2f, 1f);
            txtRt.offsetMax = new Vector2(-2f, -1f);
            TextMeshProUGUI txt = txtObj.GetComponent<TextMeshProUGUI>();
            txt.text = label;
            txt.fontSize = fontSize;
            txt.fontStyle = FontStyles.Bold;
            txt.alignment = TextAlignmentOptions.Center;
            txt.color = Color.white;
            // The label ignores raycasts so clicks land on the button's Image.
            txt.raycastTarget = false;
            ApplyFont(txt);
            return btnObj;
        }

        // --- 1. INVITATION PROMPT ---
        public void ShowInvitationPrompt(string senderName, uint senderNetId)
        {
            // Shows an invitation from senderName and starts a new 20-second countdown. The sender
            // id is stored before the buttons or the timer can answer, and building the prompt
            // here means the first invitation creates it.
            _currentInviterNetId = senderNetId;
            BuildInvitationPromptIfNeeded();
            if (_invitationMessageTMP != null)
                _invitationMessageTMP.text = TradeLocalizer.Get("trade.invite_msg", senderName);
            if (_invitationModalGO != null)
            {
                EnsurePanelOnHudCanvas(_invitationModalGO, new Vector2(0f, 20f), true);
                _invitationModalGO.SetActive(true);
            }
            // Stopping any running countdown first means a new invitation resets the timer instead
            // of letting an older one decline it early.
            if (_invitationTimeoutCoroutine != null) StopCoroutine(_invitationTimeoutCoroutine);
            _invitationTimeoutCoroutine = StartCoroutine(InvitationTimeoutRoutine());
        }

        /// <summary>
        /// Stops the countdown and hides the prompt. It sends no answer itself; the button handlers
        /// and the timeout send one before calling this.
        /// </summary>
        public void CloseInvitationPrompt()
        {
            if (_invitationTimeoutCoroutine != null)
            {
                StopCoroutine(_invitationTimeoutCoroutine);
                _invitationTimeoutCoroutine = null;
            }
            if (_invitationModalGO != null) _invitationModalGO.SetActive(false);
        }

        /// <summary>
        /// Drains the timeout bar over 20 seconds of frame time and then declines the stored
        /// invitation. For example, after 5 seconds the fill is 1 − 5/20 = 0.75, and at 20 seconds
        /// the loop ends and the decline is sent.
        /// </summary>
        private IEnumerator InvitationTimeoutRoutine()
        {
            float elapsed = 0f;
            float total = 20f;
            while (elapsed < total)
            {
                elapsed += Time.deltaTime;
                if (_invitationTimeoutBar != null) _invitationTimeoutBar.fillAmount = 1f - (elapsed / total);
                yield return null;
            }
            // Automatic decline. It goes through TradeManager like a click on Decline, and is
            // skipped when no manager exists.
            if (TradeManager.Instance != null) TradeManager.Instance.RespondInvitation(_currentInviterNetId, false);
            CloseInvitationPrompt();
        }

        /// <summary>
        /// Creates the prompt once, from a prefab or code, and binds its references. When no canvas
        /// is found it creates nothing, and ShowInvitationPrompt then skips its null parts.
        /// </summary>
        private void BuildInvitationPromptIfNeeded()
        {
            if (_invitationModalGO != null) return;
            EnsureVisualResourcesLoaded();
            Canvas targetCanvas = GetTargetCanvas();
            if (targetCanvas == null) return;
            // The override field is tried before the Resources prefab TradeInvitationPrompt (see
            // LoadTradePrefab).
            GameObject prefab = LoadTradePrefab("TradeInvitationPrompt", invitationPromptPrefab);
            if (prefab != null)
            {
                _invitationModalGO = Instantiate(prefab, targetCanvas.transform, false);
                _invitationModalGO.name = "TradeInvitationPrompt";
            }
            else
            {
                _invitationModalGO = BuildInvitationPromptHierarchy(targetCanvas.transform);
            }
            // Binding runs on both the prefab path and the built path, so either one gets the same
            // listeners.
            BindInvitationPrompt(_invitationModalGO);
        }

        /// <summary>
        /// Builds the prompt in code under parent: a 228×102 frame with a title, a close button,
        /// the message, a timeout bar and Accept and Decline buttons. Bind uses the child names
        /// Message, TimeoutBg/Fill, Btn_Close, Btn_Accept and Btn_Decline, so they must stay as
        /// written here.
        /// </summary>
        public GameObject BuildInvitationPromptHierarchy(Transform parent)
        {
            EnsureVisualResourcesLoaded();
            GameObject root = new GameObject("TradeInvitationPrompt", typeof(RectTransform), typeof(Image));
            if (parent != null) root.transform.SetParent(parent, false);
            RectTransform rt = root.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(0, 20f);
            // The panel sits 20 units above centre, the same default that ShowInvitationPrompt
            // restores.
            rt.sizeDelta = new Vector2(228f, 102f);
            Image bg = root.GetComponent<Image>();
            bg.sprite = _windowBgSprite != null ? _windowBgSprite : GetWhiteSprite();
            bg.type = _windowBgSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            if (_windowBgSprite != null) bg.pixelsPerUnitMultiplier = 2.5f;
            bg.color = _windowBgSprite != null ? Color.white : new Color(0.11f, 0.1f, 0.08f, 0.98f);

            // The canvas is null for now; BindInvitationPrompt sets the real one.
            ConfigureMovableWindow(root, null);

            GameObject titleObj = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleObj.transform.SetParent(root.transform, false);
            RectTransform titleRt = titleObj.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 1f); titleRt.anchorMax = new Vector2(1f, 1f);
            titleRt.pivot = new Vector2(0.5f, 1f); titleRt.anchoredPosition = new Vector2(0f, -7f); titleRt.sizeDelta = new Vector2(-38f, 15f);
            TextMeshProUGUI tt = titleObj.GetComponent<TextMeshProUGUI>();
            tt.text = TradeLocalizer.Get("trade.invite_title");
            tt.fontSize = 10.5f; tt.fontStyle = FontStyles.Bold; tt.color = new Color(1f, 0.84f, 0.25f, 1f); tt.alignment = TextAlignmentOptions.Center; tt.raycastTarget = false;
            ApplyFont(tt);

            CreateCloseButton(root.transform, 13f, 8.5f);

            GameObject msgObj = new GameObject("Message", typeof(RectTransform), typeof(TextMeshProUGUI));
            msgObj.transform.SetParent(root.transform, false);
            RectTransform msgRt = msgObj.GetComponent<RectTransform>();
            msgRt.anchorMin = new Vector2(0f, 0.5f); msgRt.anchorMax = new Vector2(1f, 0.5f); msgRt.pivot = new Vector2(0.5f, 0.5f); msgRt.anchoredPosition = new Vector2(0f, 7f); msgRt.sizeDelta = new Vector2(-28f, 28f);
            TextMeshProUGUI msgTxt = msgObj.GetComponent<TextMeshProUGUI>();
            // ShowInvitationPrompt overwrites this text with the sender's name.
            msgTxt.text = TradeLocalizer.Get("trade.invite_msg", "Captain");
            msgTxt.fontSize = 9f; msgTxt.color = new Color(0.96f, 0.91f, 0.82f, 1f); msgTxt.alignment = TextAlignmentOptions.Center; msgTxt.textWrappingMode = TextWrappingModes.Normal; msgTxt.raycastTarget = false;
            ApplyFont(msgTxt);

            // The bar track spans from 9% to 91% of the width at 36% of the height, and is 3 units
            // tall.
            GameObject barContainer = new GameObject("TimeoutBg", typeof(RectTransform), typeof(Image));
            barContainer.transform.SetParent(root.transform, false);
            RectTransform barContRt = barContainer.GetComponent<RectTransform>();
            barContRt.anchorMin = new Vector2(0.09f, 0.36f); barContRt.anchorMax = new Vector2(0.91f, 0.36f); barContRt.pivot = new Vector2(0.5f, 0.5f); barContRt.sizeDelta = new Vector2(0f, 3f);
            Image barBg = barContainer.GetComponent<Image>(); barBg.color = new Color(0.18f, 0.16f, 0.13f, 0.9f); barBg.raycastTarget = false;

            GameObject fillBar = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fillBar.transform.SetParent(barContainer.transform, false);
            RectTransform fillRt = fillBar.GetComponent<RectTransform>();
            fillRt.anchorMin = Vector2.zero; fillRt.anchorMax = Vector2.one; fillRt.offsetMin = Vector2.zero; fillRt.offsetMax = Vector2.zero;
            Image fillImg = fillBar.GetComponent<Image>();
            // A filled image with a horizontal fill from the left, so lowering fillAmount shrinks
            // it toward the left edge.
            fillImg.sprite = GetWhiteSprite(); fillImg.type = Image.Type.Filled; fillImg.fillMethod = Image.FillMethod.Horizontal; fillImg.fillOrigin = 0; fillImg.fillAmount = 1f;
            fillImg.color = new Color(0.95f, 0.76f, 0.25f, 1f); fillImg.raycastTarget = false;

            // The two 84-wide buttons sit 46 units either side of the bottom centre, 9 units up,
            // leaving an 8-unit gap between them.
            CreateActionButton(root.transform, "Btn_Accept", TradeLocalizer.Get("trade.accept"), _greenBtnSprite, new Color(0.15f, 0.62f, 0.35f, 1f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-46f, 9f), new Vector2(84f, 20f), 9f);
            CreateActionButton(root.transform, "Btn_Decline", TradeLocalizer.Get("trade.decline"), _redBtnSprite, new Color(0.70f, 0.20f, 0.16f, 1f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(46f, 9f), new Vector2(84f, 20f), 9f);

            return root;
        }

        /// <summary>
        /// Finds the prompt's parts by name and sets the button handlers. RemoveAllListeners first
        /// means a second bind does not make a click fire twice.
        /// </summary>
        private void BindInvitationPrompt(GameObject root)
        {
            if (root == null) return;
            // Gives the mover the real canvas, replacing the null set while building.
            ConfigureMovableWindow(root, GetTargetCanvas());
            Transform msgTr = root.transform.Find("Message");
            _invitationMessageTMP = msgTr != null ? msgTr.GetComponent<TextMeshProUGUI>() : null;
            Transform fillTr = root.transform.Find("TimeoutBg/Fill");
            _invitationTimeoutBar = fillTr != null ? fillTr.GetComponent<Image>() : null;
            // A prefab's fill image without a sprite gets the white one, so the filled image has a
            // sprite to draw and fill.
            if (_invitationTimeoutBar != null && _invitationTimeoutBar.sprite == null) _invitationTimeoutBar.sprite = GetWhiteSprite();

            Transform closeTr = root.transform.Find("Btn_Close");
            Button closeBtn = closeTr != null ? closeTr.GetComponent<Button>() : null;
            // Closing the window counts as a decline. Every handler answers for
            // _currentInviterNetId as it is at click time, not at bind time.
            if (closeBtn != null) { closeBtn.onClick.RemoveAllListeners(); closeBtn.onClick.AddListener(() => { if (TradeManager.Instance != null) TradeManager.Instance.RespondInvitation(_currentInviterNetId, false); CloseInvitationPrompt(); }); }
            Transform acceptTr = root.transform.Find("Btn_Accept");
            Button acceptBtn = acceptTr != null ? acceptTr.GetComponent<Button>() : null;
            if (acceptBtn != null) { acceptBtn.onClick.RemoveAllListeners(); acceptBtn.onClick.AddListener(() => { if (TradeManager.Instance != null) TradeManager.Instance.RespondInvitation(_currentInviterNetId, true); CloseInvitationPrompt(); }); }
            Transform declineTr = root.transform.Find("Btn_Decline");
            Button declineBtn = declineTr != null ? declineTr.GetComponent<Button>() : null;
            if (declineBtn != null) { declineBtn.onClick.RemoveAllListeners(); declineBtn.onClick.AddListener(() => { if (TradeManager.Instance != null) TradeManager.Instance.RespondInvitation(_currentInviterNetId, false); CloseInvitationPrompt(); }); }
        }

        // --- 2. TRADE WINDOW ---
        public void OpenTradeWindow(uint partnerNetId, string partnerName)
        {
            // Resets and shows the trade window for a new session with the named partner. Both
            // names, all slots, the currency fields and both ready states are cleared before the
            // window appears.
            BuildTradeWindowIfNeeded();
            // Fallback shown when CanvasController has no Player or the Player's name is empty.
            string localPlayerName = "Sen";
            if (CanvasController.Instance != null && CanvasController.Instance.Player != null)
            {
                Player lp = CanvasController.Instance.Player.GetComponent<Player>();
                if (lp != null && !string.IsNullOrEmpty(lp.Name)) localPlayerName = lp.Name;
            }

            if (_localNameTMP != null) _localNameTMP.text = TradeLocalizer.Get("trade.you") + ": " + localPlayerName;
            if (_partnerNameTMP != null) _partnerNameTMP.text = partnerName;
            // Visual reset only; the offer data itself lives in TradeManager.
            ClearAllSlots();
            // SetTextWithoutNotify does not fire onValueChanged, so the reset does not run
            // OnLocalCurrencyChanged and push an offer.
            if (_localGoldInput != null) _localGoldInput.SetTextWithoutNotify("0");
            if (_localPearlInput != null) _localPearlInput.SetTextWithoutNotify("0");
            if (_remoteGoldTMP != null) _remoteGoldTMP.text = "0";
            if (_remotePearlTMP != null) _remotePearlTMP.text = "0";
            // Both sides start as not confirmed, which also unlocks the local inputs.
            UpdateLocalReadyUI(false);
            UpdatePartnerReadyUI(false);
            if (_infoBottomTMP != null)
            {
                _infoBottomTMP.text = TradeLocalizer.Get("trade.bottom_hint");
                _infoBottomTMP.color = new Color(0.8f, 0.75f, 0.68f, 1f);
            }
            if (_tradeWindowGO != null)
            {
                // The window goes back to the centre of the canvas each time a trade opens.
                EnsurePanelOnHudCanvas(_tradeWindowGO, Vector2.zero, true);
                _tradeWindowGO.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the dialogs before the window, so none of them stays on screen without it. Their
        /// pending state is reset as well.
        /// </summary>
        public void CloseTradeWindow()
        {
            CloseQuantityModal();
            CloseItemPicker();
            if (_tradeWindowGO != null) _tradeWindowGO.SetActive(false);
        }

        /// <summary>
        /// Redraws the partner column from an offer. Amounts are shown with group separators and
        /// commas turned into dots, so 1234567 shown as "1,234,567" becomes "1.234.567" when the
        /// current culture groups with commas. A null offer is ignored.
        /// </summary>
        public void UpdatePartnerOfferUI(TradeOffer offer)
        {
            if (offer == null) return;
            if (_remoteGoldTMP != null) _remoteGoldTMP.text = offer.Gold.ToString("N0").Replace(',', '.');
            if (_remotePearlTMP != null) _remotePearlTMP.text = offer.Pearl.ToString("N0").Replace(',', '.');

            // All eight slots are cleared first, so a slot missing from the new offer shows empty
            // instead of keeping an old item.
            for (int i = 0; i < 8; i++)
            {
                if (i < _remoteSlotIcons.Count && i < _remoteSlotCounts.Count)
                {
                    _remoteSlotIcons[i].color = Color.clear; _remoteSlotIcons[i].sprite = null; _remoteSlotCounts[i].text = "";
                }
            }
            if (offer.Items != null)
            {
                foreach (TradeItemEntry entry in offer.Items)
                {
                    if (entry == null) continue;
                    int sIdx = entry.SlotIndex;
                    // Entries with a slot index outside 0–7, or beyond the bound slots, are
                    // skipped.
                    if (sIdx >= 0 && sIdx < 8 && sIdx < _remoteSlotIcons.Count)
                    {
                        Sprite itemSprite = TradeItemHelper.GetItemSprite(entry.ItemKey);
                        // When no sprite is known for the key, the slot gets a dim brown fill so
                        // it still looks occupied.
                        if (itemSprite != null) { _remoteSlotIcons[sIdx].sprite = itemSprite; _remoteSlotIcons[sIdx].color = Color.white; }
                        else { _remoteSlotIcons[sIdx].sprite = null; _remoteSlotIcons[sIdx].color = new Color(0.35f, 0.30f, 0.22f, 0.60f); }
                        // Quantities of 0 or below leave the count blank.
                        _remoteSlotCounts[sIdx].text = entry.Quantity > 0 ? entry.Quantity.ToString() : "";
                    }
                }
            }
        }

        /// <summary>
        /// Shows the local confirm state. When confirmed, the status turns green, the button turns
        /// red with the confirmed label, the currency inputs and Max buttons are locked, and the
        /// dialogs close. When not confirmed, all of this is reversed.
        /// </summary>
        public void UpdateLocalReadyUI(bool isReady)
        {
            if (_localStatusTMP != null)
            {
                _localStatusTMP.text = isReady ? TradeLocalizer.Get("trade.status_confirmed") : TradeLocalizer.Get("trade.status_waiting");
                _localStatusTMP.color = isReady ? new Color(0.28f, 0.9f, 0.45f, 1f) : new Color(0.95f, 0.78f, 0.3f, 1f);
            }
            if (_confirmBtnTMP != null) _confirmBtnTMP.text = isReady ? TradeLocalizer.Get("trade.btn_confirmed") : TradeLocalizer.Get("trade.btn_confirm");
            if (_confirmBtnImg != null)
            {
                // The button art swaps colour. With no sprite, only the tint changes, to the same
                // red or green used as button fallbacks.
                Sprite bg = isReady ? _redBtnSprite : _greenBtnSprite;
                if (bg != null) { _confirmBtnImg.sprite = bg; _confirmBtnImg.color = Color.white; }
                else _confirmBtnImg.color = isReady ? new Color(0.70f, 0.22f, 0.17f, 1f) : new Color(0.15f, 0.62f, 0.35f, 1f);
            }
            // Only the currency controls are locked here. Slot clicks and drops are refused
            // through the IsLocalReady checks in OnLocalSlotClicked, HandleItemDrop and
            // OpenQuantityModal.
            if (_localGoldInput != null) _localGoldInput.interactable = !isReady;
            if (_localPearlInput != null) _localPearlInput.interactable = !isReady;
            if (_localGoldMaxBtn != null) _localGoldMaxBtn.interactable = !isReady;
            if (_localPearlMaxBtn != null) _localPearlMaxBtn.interactable = !isReady;
            // Closing the dialogs on confirm keeps a confirmed offer from being edited through a
            // dialog that was already open.
            if (isReady) { CloseQuantityModal(); CloseItemPicker(); }
        }

        /// <summary>
        /// Shows the partner's confirm state in the partner column.
        /// </summary>
        public void UpdatePartnerReadyUI(bool isReady)
        {
            if (_partnerStatusTMP != null)
            {
                _partnerStatusTMP.text = isReady ? TradeLocalizer.Get("trade.status_confirmed") : TradeLocalizer.Get("trade.status_waiting");
                _partnerStatusTMP.color = isReady ? new Color(0.28f, 0.9f, 0.45f, 1f) : new Color(0.95f, 0.78f, 0.3f, 1f);
            }
            // The bottom text changes to the both-confirmed message only when the partner is ready
            // and TradeManager reports the local side ready too. Otherwise the bottom text is left
            // as it is.
            if (isReady && TradeManager.Instance != null && TradeManager.Instance.IsLocalReady && _infoBottomTMP != null)
            {
                _infoBottomTMP.text = TradeLocalizer.Get("trade.bottom_both_confirmed");
                _infoBottomTMP.color = new Color(0.35f, 1f, 0.55f, 1f);
            }
        }

        /// <summary>
        /// Blanks every slot on both sides. The count lists are indexed with the icon lists'
        /// counts, so both of a side's lists must be the same length, as BindSlotsGrid keeps them.
        /// </summary>
        private void ClearAllSlots()
        {
            for (int i = 0; i < _localSlotIcons.Count; i++) { _localSlotIcons[i].color = Color.clear; _localSlotIcons[i].sprite = null; _localSlotCounts[i].text = ""; }
            for (int i = 0; i < _remoteSlotIcons.Count; i++) { _remoteSlotIcons[i].color = Color.clear; _remoteSlotIcons[i].sprite = null; _remoteSlotCounts[i].text = ""; }
        }

        /// <summary>
        /// Creates the trade window once, from a prefab or from code, and binds it to the chosen
        /// canvas. It does nothing when no overlay canvas exists.
        /// </summary>
        private void BuildTradeWindowIfNeeded()
        {
            if (_tradeWindowGO != null) return;
            EnsureVisualResourcesLoaded();
            Canvas targetCanvas = GetTargetCanvas();
            if (targetCanvas == null) return;
            GameObject prefab = LoadTradePrefab("TradeWindowUI", tradeWindowPrefab);
            if (prefab != null)
            {
                _tradeWindowGO = Instantiate(prefab, targetCanvas.transform, false);
                _tradeWindowGO.name = "TradeWindowUI";
            }
            else
            {
                _tradeWindowGO = BuildTradeWindowHierarchy(targetCanvas.transform);
            }
            // The canvas is passed so the window's mover clamps against the same canvas the window
            // is parented to.
            BindTradeWindow(_tradeWindowGO, targetCanvas);
        }

        /// <summary>
        /// Builds the 304×214 trade window in code: the title, a close button, a header line, a
        /// centre divider, two offer columns 69 units either side of centre, and a bottom bar with
        /// a hint and a Cancel button.
        /// </summary>
        public GameObject BuildTradeWindowHierarchy(Transform parent)
        {
            EnsureVisualResourcesLoaded();
            GameObject root = new GameObject("TradeWindowUI", typeof(RectTransform), typeof(Image));
            if (parent != null) root.transform.SetParent(parent, false);
            RectTransform rt = root.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(304f, 214f);
            Image bg = root.GetComponent<Image>();
            bg.sprite = _windowBgSprite != null ? _windowBgSprite : GetWhiteSprite();
            bg.type = _windowBgSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            if (_windowBgSprite != null) bg.pixelsPerUnitMultiplier = 2.5f;
            bg.color = _windowBgSprite != null ? Color.white : new Color(0.11f, 0.10f, 0.08f, 0.98f);

            // The mover must exist before the columns are built, because BuildOfferColumnHierarchy
            // reads it from this root to point each slot's drag forwarder at it.
            ConfigureMovableWindow(root, null);

            GameObject titleBarObj = new GameObject("TitleBar", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleBarObj.transform.SetParent(root.transform, false);
            RectTransform titleRt = titleBarObj.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 1f); titleRt.anchorMax = new Vector2(1f, 1f);
            titleRt.pivot = new Vector2(0.5f, 1f); titleRt.anchoredPosition = new Vector2(0f, -7.5f); titleRt.sizeDelta = new Vector2(-38f, 16f);
            TextMeshProUGUI titleTxt = titleBarObj.GetComponent<TextMeshProUGUI>();
            titleTxt.text = TradeLocalizer.Get("trade.window_title");
            titleTxt.fontSize = 10.5f; titleTxt.fontStyle = FontStyles.Bold; titleTxt.color = new Color(1f, 0.84f, 0.25f, 1f); titleTxt.alignment = TextAlignmentOptions.Center; titleTxt.raycastTarget = false;
            ApplyFont(titleTxt);

            CreateCloseButton(root.transform, 13f, 8.5f);

            GameObject headerDivider = new GameObject("HeaderDivider", typeof(RectTransform), typeof(Image));
            headerDivider.transform.SetParent(root.transform, false);
            RectTransform hdRt = headerDivider.GetComponent<RectTransform>();
            hdRt.anchorMin = new Vector2(0.05f, 1f); hdRt.anchorMax = new Vector2(0.95f, 1f); hdRt.pivot = new Vector2(0.5f, 1f); hdRt.anchoredPosition = new Vector2(0f, -24f); hdRt.sizeDelta = new Vector2(0f, 1f);
            Image hdImg = headerDivider.GetComponent<Image>(); hdImg.color = new Color(0.68f, 0.54f, 0.26f, 0.55f); hdImg.raycastTarget = false;

            GameObject verticalDivider = new GameObject("Divider", typeof(RectTransform), typeof(Image));
            verticalDivider.transform.SetParent(root.transform, false);
            RectTransform vdRt = verticalDivider.GetComponent<RectTransform>();
            vdRt.anchorMin = new Vector2(0.5f, 0.15f); vdRt.anchorMax = new Vector2(0.5f, 0.87f); vdRt.pivot = new Vector2(0.5f, 0.5f); vdRt.sizeDelta = new Vector2(1f, 0f);
            Image vdImg = verticalDivider.GetComponent<Image>(); vdImg.color = new Color(0.68f, 0.54f, 0.26f, 0.50f); vdImg.raycastTarget = false;

            // The local column is built at x = −69 and the partner's at x = +69. Each is 130 wide,
            // so a 8-unit gap is left around the divider.
            BuildOfferColumnHierarchy(true, root.transform, -69f);
            BuildOfferColumnHierarchy(false, root.transform, 69f);

            GameObject bottomBar = new GameObject("BottomBar", typeof(RectTransform));
            bottomBar.transform.SetParent(root.transform, false);
            RectTransform brt = bottomBar.GetComponent<RectTransform>();
            brt.anchorMin = new Vector2(0f, 0f); brt.anchorMax = new Vector2(1f, 0f); brt.pivot = new Vector2(0.5f, 0f); brt.anchoredPosition = new Vector2(0f, 10f); brt.sizeDelta = new Vector2(-24f, 19f);

            GameObject infoTextObj = new GameObject("InfoText", typeof(RectTransform), typeof(TextMeshProUGUI));
            infoTextObj.transform.SetParent(bottomBar.transform, false);
            RectTransform itrt = infoTextObj.GetComponent<RectTransform>();
            itrt.anchorMin = new Vector2(0f, 0f); itrt.anchorMax = new Vector2(0.74f, 1f); itrt.offsetMin = Vector2.zero; itrt.offsetMax = Vector2.zero;
            TextMeshProUGUI infoTxt = infoTextObj.GetComponent<TextMeshProUGUI>();
            infoTxt.text = TradeLocalizer.Get("trade.bottom_hint");
            infoTxt.fontSize = 7.5f; infoTxt.color = new Color(0.78f, 0.73f, 0.66f, 1f); infoTxt.alignment = TextAlignmentOptions.Left; infoTxt.raycastTarget = false;
            ApplyFont(infoTxt);

            // CreateActionButton places the button at a point. Its anchors are then widened so it
            // stretches over the right 24% of the bottom bar, with 4% vertical insets.
            RectTransform cancelRt = CreateActionButton(bottomBar.transform, "Btn_CancelTrade", TradeLocalizer.Get("trade.btn_cancel"), _redBtnSprite, new Color(0.70f, 0.20f, 0.16f, 1f), new Vector2(1f, 0.5f), new Vector2(1f, 0.5f), Vector2.zero, new Vector2(68f, 18f), 8.5f).GetComponent<RectTransform>();
            cancelRt.anchorMin = new Vector2(0.76f, 0.04f); cancelRt.anchorMax = new Vector2(1f, 0.96f); cancelRt.offsetMin = Vector2.zero; cancelRt.offsetMax = Vector2.zero;

            return root;
        }

        /// <summary>
        /// Builds one offer column: a name badge, a 4×2 slot grid, gold and pearl rows and a status
        /// line. The local column also gets drop targets, clickable slots, input fields and a
        /// Confirm button, while the partner's slots are display only.
        /// </summary>
        private void BuildOfferColumnHierarchy(bool isLocal, Transform parent, float posX)
        {
            // The mover comes from the window root. It is null when the parent has none, and
            // AttachDragForwarder then does nothing.
            MovableUIObject rootMovable = parent != null ? parent.GetComponent<MovableUIObject>() : null;
            GameObject colObj = new GameObject(isLocal ? "LocalOfferColumn" : "PartnerOfferColumn", typeof(RectTransform));
            colObj.transform.SetParent(parent, false);
            RectTransform colRt = colObj.GetComponent<RectTransform>();
            colRt.anchorMin = new Vector2(0.5f, 0.5f); colRt.anchorMax = new Vector2(0.5f, 0.5f); colRt.pivot = new Vector2(0.5f, 0.5f);
            colRt.anchoredPosition = new Vector2(posX, 2f); colRt.sizeDelta = new Vector2(130f, 152f);

            if (isLocal)
            {
                // A clear image that catches raycasts lets the whole column receive drops.
                // SlotIndex −1 is outside 0–7, which HandleItemDrop treats as a request for the
                // first free slot.
                Image colDropImg = colObj.AddComponent<Image>(); colDropImg.color = Color.clear; colDropImg.raycastTarget = true;
                TradeSlotDropTarget colDrop = colObj.AddComponent<TradeSlotDropTarget>(); colDrop.SlotIndex = -1;
                AttachDragForwarder(colObj, rootMovable);
            }

            GameObject badgeObj = new GameObject("PlayerBadge", typeof(RectTransform), typeof(TextMeshProUGUI));
            badgeObj.transform.SetParent(colObj.transform, false);
            RectTransform brt = badgeObj.GetComponent<RectTransform>();
            brt.anchorMin = new Vector2(0f, 1f); brt.anchorMax = new Vector2(1f, 1f); brt.pivot = new Vector2(0.5f, 1f); brt.anchoredPosition = Vector2.zero; brt.sizeDelta = new Vector2(0f, 14f);
            TextMeshProUGUI bTxt = badgeObj.GetComponent<TextMeshProUGUI>();
            bTxt.text = isLocal ? TradeLocalizer.Get("trade.you") : ""; bTxt.fontSize = 9f; bTxt.fontStyle = FontStyles.Bold; bTxt.color = new Color(0.86f, 0.72f, 0.45f, 1f); bTxt.alignment = TextAlignmentOptions.Center; bTxt.raycastTarget = false;
            ApplyFont(bTxt);

            GameObject slotsGridObj = new GameObject("SlotsGrid", typeof(RectTransform));
            slotsGridObj.transform.SetParent(colObj.transform, false);
            RectTransform srt = slotsGridObj.GetComponent<RectTransform>();
            srt.anchorMin = new Vector2(0.5f, 1f); srt.anchorMax = new Vector2(0.5f, 1f); srt.pivot = new Vector2(0.5f, 1f); srt.anchoredPosition = new Vector2(0f, -15f); srt.sizeDelta = new Vector2(121f, 59f);

            // Eight slots in two rows of four, numbered left to right and then top to bottom.
            for (int i = 0; i < 8; i++)
            {
                // Slots are 28 wide with a 31 step. For example, slot 5 has row 1 and column 1, so
                // it sits at (31, −31). The grid's 121×59 size is 3×31+28 by 31+28.
                int row = i / 4; int col = i % 4;
                GameObject slotObj = isLocal ? new GameObject($"Slot_{i}", typeof(RectTransform), typeof(Image), typeof(Button)) : new GameObject($"Slot_{i}", typeof(RectTransform), typeof(Image));
                slotObj.transform.SetParent(slotsGridObj.transform, false);
                RectTransform slrt = slotObj.GetComponent<RectTransform>();
                slrt.anchorMin = new Vector2(0f, 1f); slrt.anchorMax = new Vector2(0f, 1f); slrt.pivot = new Vector2(0f, 1f);
                slrt.anchoredPosition = new Vector2(col * 31f, -row * 31f); slrt.sizeDelta = new Vector2(28f, 28f);
                Image slImg = slotObj.GetComponent<Image>();
                slImg.sprite = _slotBgSprite != null ? _slotBgSprite : GetWhiteSprite();
                slImg.type = _slotBgSprite != null ? Image.Type.Sliced : Image.Type.Simple;
                if (_slotBgSprite != null) slImg.pixelsPerUnitMultiplier = 4.5f;
                slImg.color = _slotBgSprite != null ? Color.white : new Color(0.08f, 0.07f, 0.06f, 0.90f);
                // Only local slots catch raycasts, so only they receive clicks and drops.
                slImg.raycastTarget = isLocal;

                GameObject iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                iconObj.transform.SetParent(slotObj.transform, false);
                RectTransform irt = iconObj.GetComponent<RectTransform>();
                irt.anchorMin = Vector2.zero; irt.anchorMax = Vector2.one; irt.offsetMin = new Vector2(3f, 3f); irt.offsetMax = new Vector2(-3f, -3f);
                Image iImg = iconObj.GetComponent<Image>(); iImg.color = Color.clear; iImg.preserveAspect = true; iImg.raycastTarget = false;

                GameObject countObj = new GameObject("Count", typeof(RectTransform), typeof(TextMeshProUGUI));
                countObj.transform.SetParent(slotObj.transform, false);
                RectTransform cntrt = countObj.GetComponent<RectTransform>();
                cntrt.anchorMin = Vector2.zero; cntrt.anchorMax = Vector2.one; cntrt.offsetMin = new Vector2(1f, 1f); cntrt.offsetMax = new Vector2(-2f, -1.5f);
                TextMeshProUGUI cntTxt = countObj.GetComponent<TextMeshProUGUI>();
                cntTxt.fontSize = 8f;
                cntTxt.enableAutoSizing = true;
                cntTxt.fontSizeMin = 4.5f;
                cntTxt.fontSizeMax = 8.5f;
                cntTxt.textWrappingMode = TextWrappingModes.NoWrap;
                cntTxt.fontStyle = FontStyles.Bold;
                cntTxt.alignment = TextAlignmentOptions.BottomRight;
                cntTxt.color = new Color(1f, 0.97f, 0.88f, 1f);
                cntTxt.raycastTarget = false;
                ApplyFont(cntTxt);
                // Assigning fontSharedMaterial after ApplyFont keeps the font change from
                // replacing the custom material.
                if (_countFontMat != null)
                    cntTxt.fontSharedMaterial = _countFontMat;

                // Each local slot's drop target carries its own index, so a drop lands in that
                // exact slot.
                if (isLocal)
                {
                    TradeSlotDropTarget slDrop = slotObj.AddComponent<TradeSlotDropTarget>(); slDrop.SlotIndex = i;
                    AttachDragForwarder(slotObj, rootMovable);
                }
            }

            // Rows are placed 19 units apart below the grid. The names come out as GoldRow and
            // PearlRow, the paths that BindTradeWindow looks up.
            BuildCurrencyRowHierarchy(isLocal, colObj.transform, "Gold", -78f, false);
            BuildCurrencyRowHierarchy(isLocal, colObj.transform, "Pearl", -97f, true);

            GameObject statusTxtObj = new GameObject("StatusText", typeof(RectTransform), typeof(TextMeshProUGUI));
            statusTxtObj.transform.SetParent(colObj.transform, false);
            RectTransform stxtRt = statusTxtObj.GetComponent<RectTransform>();
            // The local status sits higher, at −116, to leave room for the Confirm button at −132.
            // The partner column has no button, so its status sits at −125.
            stxtRt.anchorMin = new Vector2(0f, 1f); stxtRt.anchorMax = new Vector2(1f, 1f); stxtRt.pivot = new Vector2(0.5f, 1f); stxtRt.anchoredPosition = new Vector2(0f, isLocal ? -116f : -125f); stxtRt.sizeDelta = new Vector2(0f, 14f);
            TextMeshProUGUI stTxt = statusTxtObj.GetComponent<TextMeshProUGUI>();
            stTxt.text = TradeLocalizer.Get("trade.status_waiting"); stTxt.fontSize = 8.5f; stTxt.fontStyle = FontStyles.Normal; stTxt.alignment = TextAlignmentOptions.Center; stTxt.color = new Color(0.95f, 0.78f, 0.3f, 1f); stTxt.raycastTarget = false;
            ApplyFont(stTxt);

            if (isLocal) CreateActionButton(colObj.transform, "Btn_Confirm", TradeLocalizer.Get("trade.btn_confirm"), _greenBtnSprite, new Color(0.15f, 0.62f, 0.35f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -132f), new Vector2(98f, 19f), 9f);
        }

        /// <summary>
        /// Builds one currency row named currencyKey plus "Row", with an icon on the left. The
        /// local side gets an integer input and a Max button; the partner side gets a read-only
        /// value text.
        /// </summary>
        private void BuildCurrencyRowHierarchy(bool isLocal, Transform parent, string currencyKey, float posY, bool isPearl)
        {
            GameObject rowObj = new GameObject(currencyKey + "Row", typeof(RectTransform));
            rowObj.transform.SetParent(parent, false);
            RectTransform rrt = rowObj.GetComponent<RectTransform>();
            rrt.anchorMin = new Vector2(0f, 1f); rrt.anchorMax = new Vector2(1f, 1f); rrt.pivot = new Vector2(0.5f, 1f); rrt.anchoredPosition = new Vector2(0f, posY); rrt.sizeDelta = new Vector2(-8f, 17f);

            GameObject iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            iconObj.transform.SetParent(rowObj.transform, false);
            RectTransform ircRt = iconObj.GetComponent<RectTransform>();
            ircRt.anchorMin = new Vector2(0f, 0.5f); ircRt.anchorMax = new Vector2(0f, 0.5f); ircRt.pivot = new Vector2(0f, 0.5f); ircRt.anchoredPosition = new Vector2(2f, 0f); ircRt.sizeDelta = new Vector2(13f, 13f);
            Image icImg = iconObj.GetComponent<Image>();
            icImg.sprite = TradeItemHelper.GetItemSprite(currencyKey);
            icImg.preserveAspect = true;
            icImg.raycastTarget = false;
            // When no sprite exists for the key, the white square is tinted cyan for pearl or
            // yellow for gold.
            icImg.color = icImg.sprite != null ? Color.white : (isPearl ? Color.cyan : Color.yellow);

            if (isLocal)
            {
                // The input starts 18 units in, after the icon. Its width −48 leaves room for the
                // 27-wide Max button on the right.
                TMP_InputField input = CreateStyledInputField(rowObj.transform, "InputField", _uiFont, 9f, TextAlignmentOptions.Left);
                RectTransform inputRt = input.GetComponent<RectTransform>();
                inputRt.anchorMin = new Vector2(0f, 0.5f); inputRt.anchorMax = new Vector2(1f, 0.5f); inputRt.pivot = new Vector2(0f, 0.5f); inputRt.anchoredPosition = new Vector2(18f, 0f); inputRt.sizeDelta = new Vector2(-48f, 17f);

                GameObject maxBtnObj = new GameObject("Btn_Max", typeof(RectTransform), typeof(Image), typeof(Button));
                maxBtnObj.transform.SetParent(rowObj.transform, false);
                RectTransform maxBtnRt = maxBtnObj.GetComponent<RectTransform>();
                maxBtnRt.anchorMin = new Vector2(1f, 0.5f); maxBtnRt.anchorMax = new Vector2(1f, 0.5f); maxBtnRt.pivot = new Vector2(1f, 0.5f); maxBtnRt.anchoredPosition = new Vector2(-1f, 0f); maxBtnRt.sizeDelta = new Vector2(27f, 16f);
                Image maxBtnImg = maxBtnObj.GetComponent<Image>(); maxBtnImg.color = new Color(0.32f, 0.25f, 0.14f, 0.95f);

                GameObject maxTxtObj = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
                maxTxtObj.transform.SetParent(maxBtnObj.transform, false);
                RectTransform maxTxtRt = maxTxtObj.GetComponent<RectTransform>();
                maxTxtRt.anchorMin = Vector2.zero; maxTxtRt.anchorMax = Vector2.one; maxTxtRt.offsetMin = Vector2.zero; maxTxtRt.offsetMax = Vector2.zero;
                TextMeshProUGUI maxTxt = maxTxtObj.GetComponent<TextMeshProUGUI>();
                maxTxt.text = TradeLocalizer.Get("trade.btn_max"); maxTxt.fontSize = 8f; maxTxt.fontStyle = FontStyles.Bold; maxTxt.alignment = TextAlignmentOptions.Center; maxTxt.color = new Color(1f, 0.85f, 0.40f, 1f); maxTxt.raycastTarget = false;
                ApplyFont(maxTxt);
            }
            else
            {
                // The partner value starts 21 units in, so it lines up just after the icon.
                // UpdatePartnerOfferUI fills it.
                GameObject valObj = new GameObject("ValueText", typeof(RectTransform), typeof(TextMeshProUGUI));
                valObj.transform.SetParent(rowObj.transform, false);
                RectTransform vrt = valObj.GetComponent<RectTransform>();
                vrt.anchorMin = new Vector2(0f, 0f); vrt.anchorMax = new Vector2(1f, 1f); vrt.offsetMin = new Vector2(21f, 0f); vrt.offsetMax = new Vector2(-2f, 0f);
                TextMeshProUGUI vTxt = valObj.GetComponent<TextMeshProUGUI>();
                vTxt.text = "0"; vTxt.fontSize = 9.5f; vTxt.color = new Color(0.96f, 0.90f, 0.80f, 1f); vTxt.alignment = TextAlignmentOptions.Left; vTxt.raycastTarget = false;
                ApplyFont(vTxt);
            }
        }

        /// <summary>
        /// Finds every part of the trade window by path and sets all handlers, for built and prefab
        /// windows alike. A child that is not found leaves its field null and its feature inactive.
        /// </summary>
        private void BindTradeWindow(GameObject root, Canvas rootCanvas)
        {
            if (root == null) return;
            // The returned mover is passed on so that drag forwarders on the column and the slots
            // point at the window.
            MovableUIObject rootMovable = ConfigureMovableWindow(root, rootCanvas);

            Transform titleTr = root.transform.Find("TitleBar");
            _titleTMP = titleTr != null ? titleTr.GetComponent<TextMeshProUGUI>() : null;

            Transform closeTr = root.transform.Find("Btn_Close");
            Button closeBtn = closeTr != null ? closeTr.GetComponent<Button>() : null;
            // Close and Cancel both ask TradeManager to cancel the session. Only when no manager
            // exists does the window just close itself.
            if (closeBtn != null) { closeBtn.onClick.RemoveAllListeners(); closeBtn.onClick.AddListener(() => { if (TradeManager.Instance != null) TradeManager.Instance.CancelTradeSession(); else CloseTradeWindow(); }); }

            Transform footText = root.transform.Find("BottomBar/InfoText");
            _infoBottomTMP = footText != null ? footText.GetComponent<TextMeshProUGUI>() : null;
            Transform cancelTr = root.transform.Find("BottomBar/Btn_CancelTrade");
            Button cancelBtn = cancelTr != null ? cancelTr.GetComponent<Button>() : null;
            if (cancelBtn != null) { cancelBtn.onClick.RemoveAllListeners(); cancelBtn.onClick.AddListener(() => { if (TradeManager.Instance != null) TradeManager.Instance.CancelTradeSession(); else CloseTradeWindow(); }); }

            // The slot lists are emptied before BindSlotsGrid refills them, so binding again does
            // not append a second set.
            _localSlots.Clear(); _localSlotIcons.Clear(); _localSlotCounts.Clear(); _remoteSlots.Clear(); _remoteSlotIcons.Clear(); _remoteSlotCounts.Clear();

            Transform localColTr = root.transform.Find("LocalOfferColumn");
            if (localColTr != null)
            {
                // Prefab columns may lack the clear drop image and the column-level drop target,
                // so both are added here with the same values the builder uses.
                Image localColBg = localColTr.GetComponent<Image>(); if (localColBg == null) localColBg = localColTr.gameObject.AddComponent<Image>();
                localColBg.color = Color.clear; localColBg.raycastTarget = true;
                TradeSlotDropTarget colDrop = localColTr.GetComponent<TradeSlotDropTarget>(); if (colDrop == null) colDrop = localColTr.gameObject.AddComponent<TradeSlotDropTarget>(); colDrop.SlotIndex = -1;
                AttachDragForwarder(localColTr.gameObject, rootMovable);

                Transform nameTr = localColTr.Find("PlayerBadge");
                _localNameTMP = nameTr != null ? nameTr.GetComponent<TextMeshProUGUI>() : null;
                Transform statusTr = localColTr.Find("StatusText");
                _localStatusTMP = statusTr != null ? statusTr.GetComponent<TextMeshProUGUI>() : null;

                Transform confirmTr = localColTr.Find("Btn_Confirm");
                if (confirmTr != null)
                {
                    _confirmBtn = confirmTr.GetComponent<Button>(); _confirmBtnImg = confirmTr.GetComponent<Image>();
                    Transform txtTr = confirmTr.Find("Text");
                    _confirmBtnTMP = txtTr != null ? txtTr.GetComponent<TextMeshProUGUI>() : null;
                    if (_confirmBtn != null) { _confirmBtn.onClick.RemoveAllListeners(); _confirmBtn.onClick.AddListener(OnConfirmButtonClicked); }
                }

                // Binding the local grid fills _localSlots, _localSlotIcons and _localSlotCounts
                // in slot order.
                BindSlotsGrid(localColTr.Find("SlotsGrid"), true, rootMovable);

                Transform goldIconTr = localColTr.Find("GoldRow/Icon");
                if (goldIconTr != null) EnsureCurrencyIcon(goldIconTr.GetComponent<Image>(), "Gold", Color.yellow);
                Transform pearlIconTr = localColTr.Find("PearlRow/Icon");
                if (pearlIconTr != null) EnsureCurrencyIcon(pearlIconTr.GetComponent<Image>(), "Pearl", Color.cyan);

                Transform goldInpTr = localColTr.Find("GoldRow/InputField");
                _localGoldInput = goldInpTr != null ? goldInpTr.GetComponent<TMP_InputField>() : null;
                // Every edit to the amount, typed or pasted, runs OnLocalCurrencyChanged, which
                // clamps the value and pushes the offer.
                if (_localGoldInput != null) { RegisterInputField(_localGoldInput); _localGoldInput.onValueChanged.RemoveAllListeners(); _localGoldInput.onValueChanged.AddListener((string _) => OnLocalCurrencyChanged()); }
                Transform goldMaxTr = localColTr.Find("GoldRow/Btn_Max");
                _localGoldMaxBtn = goldMaxTr != null ? goldMaxTr.GetComponent<Button>() : null;
                // Max fills in the full gold balance, clamped to 0 to int.MaxValue. The text is
                // set without notify, so OnLocalCurrencyChanged is called by hand to push the new
                // amount once.
                if (_localGoldMaxBtn != null) { _localGoldMaxBtn.onClick.RemoveAllListeners(); _localGoldMaxBtn.onClick.AddListener(() => { DatabaseController db = TradeItemHelper.GetClientDatabase(); if (db != null && _localGoldInput != null) { long val = Math.Min(Math.Max(0L, (long)db.Gold), 2147483647L); _localGoldInput.SetTextWithoutNotify(val.ToString()); OnLocalCurrencyChanged(); } }); }

                Transform pearlInpTr = localColTr.Find("PearlRow/InputField");
                _localPearlInput = pearlInpTr != null ? pearlInpTr.GetComponent<TMP_InputField>() : null;
                if (_localPearlInput != null) { RegisterInputField(_localPearlInput); _localPearlInput.onValueChanged.RemoveAllListeners(); _localPearlInput.onValueChanged.AddListener((string _) => OnLocalCurrencyChanged()); }
                Transform pearlMaxTr = localColTr.Find("PearlRow/Btn_Max");
                _localPearlMaxBtn = pearlMaxTr != null ? pearlMaxTr.GetComponent<Button>() : null;
                if (_localPearlMaxBtn != null) { _localPearlMaxBtn.onClick.RemoveAllListeners(); _localPearlMaxBtn.onClick.AddListener(() => { DatabaseController db = TradeItemHelper.GetClientDatabase(); if (db != null && _localPearlInput != null) { long val = Math.Min(Math.Max(0L, (long)db.Pearl), 2147483647L); _localPearlInput.SetTextWithoutNotify(val.ToString()); OnLocalCurrencyChanged(); } }); }
            }

            // The partner column only needs its labels, value texts and slot visuals; none of its
            // parts get input handlers.
            Transform partnerColTr = root.transform.Find("PartnerOfferColumn");
            if (partnerColTr != null)
            {
                Transform pnameTr = partnerColTr.Find("PlayerBadge");
                _partnerNameTMP = pnameTr != null ? pnameTr.GetComponent<TextMeshProUGUI>() : null;
                Transform pstatusTr = partnerColTr.Find("StatusText");
                _partnerStatusTMP = pstatusTr != null ? pstatusTr.GetComponent<TextMeshProUGUI>() : null;

                // The same mover is passed here, but BindSlotsGrid attaches forwarders only to
                // local slots.
                BindSlotsGrid(partnerColTr.Find("SlotsGrid"), false, rootMovable);

                Transform pgIconTr = partnerColTr.Find("GoldRow/Icon");
                if (pgIconTr != null) EnsureCurrencyIcon(pgIconTr.GetComponent<Image>(), "Gold", Color.yellow);
                Transform ppIconTr = partnerColTr.Find("PearlRow/Icon");
                if (ppIconTr != null) EnsureCurrencyIcon(ppIconTr.GetComponent<Image>(), "Pearl", Color.cyan);

                Transform pgValTr = partnerColTr.Find("GoldRow/ValueText");
                _remoteGoldTMP = pgValTr != null ? pgValTr.GetComponent<TextMeshProUGUI>() : null;
                Transform ppValTr = partnerColTr.Find("PearlRow/ValueText");
                _remotePearlTMP = ppValTr != null ? ppValTr.GetComponent<TextMeshProUGUI>() : null;
            }
        }

        /// <summary>
        /// Fills a currency icon from TradeItemHelper only when the image has no sprite, so a
        /// prefab's own art is kept. With no sprite it falls back to the tint colour, and the icon
        /// never catches raycasts.
        /// </summary>
        private static void EnsureCurrencyIcon(Image img, string key, Color fallbackColor)
        {
            if (img == null) return;
            if (img.sprite == null) img.sprite = TradeItemHelper.GetItemSprite(key);
            img.color = img.sprite != null ? Color.white : fallbackColor;
            img.raycastTarget = false;
        }

        /// <summary>
        /// Walks Slot_0 to Slot_7 under the grid and adds each found slot's object, icon and count
        /// to the local or remote lists. It also sets up the count labels, and either makes local
        /// slots clickable drop targets or turns remote slots inert.
        /// </summary>
        private void BindSlotsGrid(Transform gridTr, bool isLocal, MovableUIObject rootMovable)
        {
            if (gridTr == null) return;
            for (int i = 0; i < 8; i++)
            {
                // A per-iteration copy, so each click handler sees its own slot number and not the
                // loop variable's final value.
                int slotIndex = i;
                Transform slotTr = gridTr.Find($"Slot_{i}");
                // A missing slot is skipped without adding a placeholder, which shifts the
                // positions of later slots in the lists.
                if (slotTr == null) continue;
                Image iconImg = slotTr.Find("Icon")?.GetComponent<Image>();
                TextMeshProUGUI countTxt = slotTr.Find("Count")?.GetComponent<TextMeshProUGUI>();

                if (iconImg != null) { iconImg.raycastTarget = false; iconImg.preserveAspect = true; }
                if (countTxt != null)
                {
                    countTxt.raycastTarget = false;
                    countTxt.enableAutoSizing = true;
                    countTxt.fontSizeMin = 4.5f;
                    countTxt.fontSizeMax = 8.5f;
                    countTxt.textWrappingMode = TextWrappingModes.NoWrap;
                    if (_countFontMat != null)
                        countTxt.fontSharedMaterial = _countFontMat;
                }

                Button sBtn = slotTr.GetComponent<Button>();

                // Icon and count may be null when a prefab slot lacks those children, and they are
                // added to the lists as null all the same.
                if (isLocal)
                {
                    _localSlots.Add(slotTr.gameObject); _localSlotIcons.Add(iconImg); _localSlotCounts.Add(countTxt);
                    TradeSlotDropTarget drop = slotTr.GetComponent<TradeSlotDropTarget>(); if (drop == null) drop = slotTr.gameObject.AddComponent<TradeSlotDropTarget>(); drop.SlotIndex = slotIndex;
                    AttachDragForwarder(slotTr.gameObject, rootMovable);
                    // Clicking a local slot edits its item or opens the picker (see
                    // OnLocalSlotClicked).
                    if (sBtn != null) { sBtn.interactable = true; sBtn.onClick.RemoveAllListeners(); sBtn.onClick.AddListener(() => OnLocalSlotClicked(slotIndex)); }
                }
                else
                {
                    _remoteSlots.Add(slotTr.gameObject); _remoteSlotIcons.Add(iconImg); _remoteSlotCounts.Add(countTxt);
                    // Remote slots stop catching raycasts and any Button on them is disabled, so
                    // the partner's offer cannot be clicked.
                    Image rootImg = slotTr.GetComponent<Image>(); if (rootImg != null) rootImg.raycastTarget = false;
                    if (sBtn != null) { sBtn.interactable = false; sBtn.enabled = false; }
                }
            }
        }

        /// <summary>
        /// Reads both local amount fields, clamps each to between 0 and the player's balance
        /// (capped at int.MaxValue), and writes any clamped value back to the field. It then stores
        /// the amounts in LocalOffer, pushes the offer and shows the local side as not confirmed.
        /// </summary>
        private void OnLocalCurrencyChanged()
        {
            if (_localGoldInput == null || _localPearlInput == null || TradeManager.Instance == null) return;
            // A failed parse, for example an empty field, leaves the value at 0.
            long.TryParse(_localGoldInput.text, out long rg); long.TryParse(_localPearlInput.text, out long rp);
            // A leading minus is possible in an IntegerNumber field, so negative values are raised
            // to 0.
            if (rg < 0L) rg = 0L; if (rp < 0L) rp = 0L;
            DatabaseController db = TradeItemHelper.GetClientDatabase();
            if (db != null)
            {
                // Example: typing "500" with 300 gold gives rg 500 and maxG 300, so rg becomes 300
                // and the field is rewritten to "300" without firing this handler again.
                long maxG = Math.Min(Math.Max(0L, (long)db.Gold), 2147483647L); long maxP = Math.Min(Math.Max(0L, (long)db.Pearl), 2147483647L);
                if (rg > maxG) { rg = maxG; _localGoldInput.SetTextWithoutNotify(rg.ToString()); }
                if (rp > maxP) { rp = maxP; _localPearlInput.SetTextWithoutNotify(rp.ToString()); }
            }
            // Without a database the balance clamp is skipped. This cap still keeps a 10-digit
            // entry such as 9999999999 within int range before the cast.
            int cg = (int)Math.Min(rg, 2147483647L); int cp = (int)Math.Min(rp, 2147483647L);
            TradeManager.Instance.LocalOffer.Gold = cg; TradeManager.Instance.LocalOffer.Pearl = cp;
            // The offer is edited in place on TradeManager and then handed back to it to be
            // pushed.
            TradeManager.Instance.UpdateLocalOffer(TradeManager.Instance.LocalOffer);
            // After any change to the offer, the local side is shown as not confirmed.
            UpdateLocalReadyUI(false);
        }

        /// <summary>
        /// Toggles the local confirm state in TradeManager and mirrors the new value in the UI.
        /// </summary>
        private void OnConfirmButtonClicked()
        {
            if (TradeManager.Instance == null) return;
            bool nv = !TradeManager.Instance.IsLocalReady;
            TradeManager.Instance.SetLocalReadyState(nv);
            UpdateLocalReadyUI(nv);
        }

        /// <summary>
        /// Sends a message to CanvasController.KillInfoTextWriter, and does nothing while
        /// CanvasController is missing.
        /// </summary>
        private static void ShowNotice(string message)
        {
            if (CanvasController.Instance != null)
                CanvasController.Instance.KillInfoTextWriter(message);
        }

        /// <summary>
        /// Handles an item dropped on a local slot or column. Empty keys, keys outside
        /// TradableItemKeys and RaidMapTicket (compared case-insensitively) are ignored, as are
        /// drops made while the local side is confirmed. A valid drop opens the quantity dialog for
        /// the chosen slot.
        /// </summary>
        public void HandleItemDrop(int slotIndex, string itemKey, Sprite droppedSprite)
        {
            if (string.IsNullOrEmpty(itemKey)) return;

            // The same filter is applied again in OpenQuantityModal, so every way of opening the
            // dialog refuses these keys.
            if (string.Equals(itemKey, "RaidMapTicket", StringComparison.OrdinalIgnoreCase) || Array.IndexOf(TradeItemHelper.TradableItemKeys, itemKey) < 0)
            {
                return;
            }

            if (TradeManager.Instance == null || TradeManager.Instance.IsLocalReady) return;

            // Passes the dragged sprite to TradeItemHelper for this key before the dialog opens.
            if (droppedSprite != null) TradeItemHelper.RegisterItemSprite(itemKey, droppedSprite);

            int finalSlotIndex = slotIndex;
            // An index outside 0–7, such as the column's −1, picks the lowest slot with no entry.
            // For example, with slots 0, 1 and 3 filled it picks 2.
            if (finalSlotIndex < 0 || finalSlotIndex >= 8)
            {
                finalSlotIndex = -1;
                for (int i = 0; i < 8; i++)
                {
                    if (TradeManager.Instance.LocalOffer.Items.Find(x => x.SlotIndex == i) == null) { finalSlotIndex = i; break; }
                }
                // All eight slots are taken, so a notice is shown and no dialog opens.
                if (finalSlotIndex < 0) { ShowNotice(TradeLocalizer.Get("trade.err_slots_full")); return; }
            }
            OpenQuantityModal(finalSlotIndex, itemKey);
        }

        /// <summary>
        /// A click on a filled slot edits that entry's quantity. A click on an empty slot opens the
        /// picker and remembers which slot to fill. Both are ignored while confirmed.
        /// </summary>
        private void OnLocalSlotClicked(int slotIndex)
        {
            if (TradeManager.Instance == null || TradeManager.Instance.IsLocalReady) return;
            TradeItemEntry entry = TradeManager.Instance.LocalOffer.Items.Find(x => x.SlotIndex == slotIndex);
            // OpenQuantityModal may still refuse, for example when no more of the item is
            // available.
            if (entry != null) OpenQuantityModal(slotIndex, entry.ItemKey);
            else { _selectedSlotForPicker = slotIndex; OpenItemPicker(); }
        }

        // --- 3. ITEM PICKER ---
        private void OpenItemPicker()
        {
            // Builds the picker if needed, refills its rows from current balances and shows it
            // centred on the HUD canvas.
            BuildItemPickerIfNeeded();
            // The rows are rebuilt on every open, so the counts reflect items already placed in
            // the offer.
            PopulateItemPickerList();
            if (_itemPickerGO != null)
            {
                EnsurePanelOnHudCanvas(_itemPickerGO, Vector2.zero, true);
                _itemPickerGO.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the picker and clears the remembered slot, so a later picker selection has no slot
        /// to fill.
        /// </summary>
        public void CloseItemPicker()
        {
            if (_itemPickerGO != null) _itemPickerGO.SetActive(false);
            _selectedSlotForPicker = -1;
        }

        /// <summary>
        /// Creates the picker once, from an override prefab, the TradeItemPickerModal Resources
        /// prefab or code, and binds it. It does nothing without an overlay canvas.
        /// </summary>
        private void BuildItemPickerIfNeeded()
        {
            if (_itemPickerGO != null) return;
            EnsureVisualResourcesLoaded();
            Canvas targetCanvas = GetTargetCanvas();
            if (targetCanvas == null) return;
            GameObject prefab = LoadTradePrefab("TradeItemPickerModal", itemPickerPrefab);
            if (prefab != null) { _itemPickerGO = Instantiate(prefab, targetCanvas.transform, false); _itemPickerGO.name = "TradeItemPickerModal"; }
            else _itemPickerGO = BuildItemPickerHierarchy(targetCanvas.transform);
            BindItemPicker(_itemPickerGO);
        }

        /// <summary>
        /// Builds a 188×168 picker in code: a title, a close button and a vertical scroll view
        /// whose Content child holds the rows. BindItemPicker finds Content at
        /// ScrollView/Viewport/Content.
        /// </summary>
        public GameObject BuildItemPickerHierarchy(Transform parent)
        {
            EnsureVisualResourcesLoaded();
            GameObject root = new GameObject("TradeItemPickerModal", typeof(RectTransform), typeof(Image));
            if (parent != null) root.transform.SetParent(parent, false);
            RectTransform rt = root.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(188f, 168f);
            Image bg = root.GetComponent<Image>();
            bg.sprite = _windowBgSprite != null ? _windowBgSprite : GetWhiteSprite();
            bg.type = _windowBgSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            if (_windowBgSprite != null) bg.pixelsPerUnitMultiplier = 2.5f;
            bg.color = _windowBgSprite != null ? Color.white : new Color(0.11f, 0.10f, 0.08f, 0.98f);

            ConfigureMovableWindow(root, null);

            GameObject titleObj = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleObj.transform.SetParent(root.transform, false);
            RectTransform titleRt = titleObj.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 1f); titleRt.anchorMax = new Vector2(1f, 1f); titleRt.pivot = new Vector2(0.5f, 1f); titleRt.anchoredPosition = new Vector2(0f, -7f); titleRt.sizeDelta = new Vector2(-36f, 15f);
            TextMeshProUGUI tt = titleObj.GetComponent<TextMeshProUGUI>(); tt.text = TradeLocalizer.Get("trade.picker_title"); tt.fontSize = 10f; tt.fontStyle = FontStyles.Bold; tt.alignment = TextAlignmentOptions.Center; tt.color = new Color(1f, 0.84f, 0.25f, 1f); tt.raycastTarget = false;
            ApplyFont(tt);

            CreateCloseButton(root.transform, 13f, 8.5f);

            // The scroll area fills the panel, inset 11 units on three sides and 25 units at the
            // top to clear the title.
            GameObject scrollObj = new GameObject("ScrollView", typeof(RectTransform), typeof(ScrollRect));
            scrollObj.transform.SetParent(root.transform, false);
            RectTransform srt = scrollObj.GetComponent<RectTransform>();
            srt.anchorMin = Vector2.zero;
            srt.anchorMax = Vector2.one;
            srt.offsetMin = new Vector2(11f, 11f);
            srt.offsetMax = new Vector2(-11f, -25f);
            ScrollRect scroll = scrollObj.GetComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.scrollSensitivity = 20f;

            // RectMask2D clips rows outside the viewport. The nearly transparent image gives the
            // viewport a graphic that can receive pointer input.
            GameObject viewportObj = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(RectMask2D));
            viewportObj.transform.SetParent(scrollObj.transform, false);
            RectTransform vprt = viewportObj.GetComponent<RectTransform>();
            vprt.anchorMin = Vector2.zero;
            vprt.anchorMax = Vector2.one;
            vprt.offsetMin = Vector2.zero;
            vprt.offsetMax = Vector2.zero;
            Image vpImg = viewportObj.GetComponent<Image>();
            vpImg.color = new Color(0f, 0f, 0f, 0.01f);
            scroll.viewport = vprt;

            // The content is anchored to the top and grows downward as rows are added.
            GameObject contentObj = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            contentObj.transform.SetParent(viewportObj.transform, false);
            RectTransform crt = contentObj.GetComponent<RectTransform>();
            crt.anchorMin = new Vector2(0f, 1f);
            crt.anchorMax = new Vector2(1f, 1f);
            crt.pivot = new Vector2(0.5f, 1f);
            crt.anchoredPosition = Vector2.zero;
            crt.sizeDelta = Vector2.zero;
            ContentSizeFitter csf = contentObj.GetComponent<ContentSizeFitter>();
            // The size fitter sets the content height to the stacked rows, so the scroll range
            // follows the number of rows.
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            VerticalLayoutGroup vlg = contentObj.GetComponent<VerticalLayoutGroup>();
            vlg.childControlWidth = true;
            // The layout stretches each row to the full width but leaves heights alone, so each
            // row keeps the 22-unit height CreatePickerRow gives it.
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.spacing = 3f;
            scroll.content = crt;

            return root;
        }

        /// <summary>
        /// Points the mover at the real canvas, wires Close and caches the content transform that
        /// PopulateItemPickerList fills.
        /// </summary>
        private void BindItemPicker(GameObject root)
        {
            if (root == null) return;
            ConfigureMovableWindow(root, GetTargetCanvas());
            Transform closeTr = root.transform.Find("Btn_Close");
            Button closeBtn = closeTr != null ? closeTr.GetComponent<Button>() : null;
            if (closeBtn != null) { closeBtn.onClick.RemoveAllListeners(); closeBtn.onClick.AddListener(CloseItemPicker); }
            // Null when a prefab lacks this path; PopulateItemPickerList then does nothing.
            _itemPickerContent = root.transform.Find("ScrollView/Viewport/Content");
        }

        /// <summary>
        /// Replaces the picker rows with one row per tradable key that still has units free. Free
        /// units are the balance minus the quantities already in any local slot for that key. When
        /// no key qualifies, one notice row is shown instead.
        /// </summary>
        private void PopulateItemPickerList()
        {
            if (_itemPickerContent == null) return;
            foreach (Transform child in _itemPickerContent) Destroy(child.gameObject);
            DatabaseController clientDb = TradeItemHelper.GetClientDatabase();
            // With no client database, the old rows are cleared and nothing is added.
            if (clientDb == null) return;
            int displayedCount = 0;
            foreach (string key in TradeItemHelper.TradableItemKeys)
            {
                long bal = TradeItemHelper.GetItemBalance(clientDb, key);
                if (bal <= 0L) continue;
                long pending = 0L;
                // Example: a balance of 10 with 3 and 4 of the key in two slots gives pending 7
                // and 3 free, so the row shows (3).
                foreach (TradeItemEntry item in TradeManager.Instance.LocalOffer.Items) { if (item != null && item.ItemKey == key) pending += item.Quantity; }
                long avail = bal - pending;
                if (avail <= 0L) continue;
                displayedCount++;
                CreatePickerRow(key, avail);
            }
            // The notice row has a fixed height of 36 so it shows inside the size-fitted content.
            if (displayedCount == 0)
            {
                GameObject emptyObj = new GameObject("EmptyNotice", typeof(RectTransform), typeof(TextMeshProUGUI));
                emptyObj.transform.SetParent(_itemPickerContent, false);
                emptyObj.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 36f);
                TextMeshProUGUI eTxt = emptyObj.GetComponent<TextMeshProUGUI>(); eTxt.text = TradeLocalizer.Get("trade.picker_empty"); eTxt.fontSize = 9.5f; eTxt.color = Color.gray; eTxt.alignment = TextAlignmentOptions.Center;
                ApplyFont(eTxt);
            }
        }

        /// <summary>
        /// Adds one clickable row with the item's icon, display name and free count. Choosing it
        /// passes the key to SelectPickerItem.
        /// </summary>
        private void CreatePickerRow(string itemKey, long available)
        {
            GameObject rowObj = new GameObject("Item_" + itemKey, typeof(RectTransform), typeof(Image), typeof(Button));
            rowObj.transform.SetParent(_itemPickerContent, false);
            rowObj.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 22f);
            rowObj.GetComponent<Image>().color = new Color(0.18f, 0.15f, 0.12f, 0.92f);

            GameObject iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            iconObj.transform.SetParent(rowObj.transform, false);
            RectTransform ircRt = iconObj.GetComponent<RectTransform>();
            ircRt.anchorMin = new Vector2(0f, 0.5f); ircRt.anchorMax = new Vector2(0f, 0.5f); ircRt.pivot = new Vector2(0f, 0.5f); ircRt.anchoredPosition = new Vector2(4f, 0f); ircRt.sizeDelta = new Vector2(16f, 16f);
            Image icImg = iconObj.GetComponent<Image>();
            icImg.sprite = TradeItemHelper.GetItemSprite(itemKey);
            icImg.preserveAspect = true;
            icImg.raycastTarget = false;
            icImg.color = icImg.sprite != null ? Color.white : Color.gray;

            GameObject labelObj = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            labelObj.transform.SetParent(rowObj.transform, false);
            RectTransform lblRt = labelObj.GetComponent<RectTransform>();
            lblRt.anchorMin = Vector2.zero; lblRt.anchorMax = Vector2.one; lblRt.offsetMin = new Vector2(24f, 0f); lblRt.offsetMax = new Vector2(-4f, 0f);
            TextMeshProUGUI lTxt = labelObj.GetComponent<TextMeshProUGUI>();
            string dispName = TradeItemHelper.GetItemDisplayName(itemKey);
            // The count is formatted with group separators and coloured through TextMesh Pro rich
            // text, for example "Name (1,200)" under a comma-grouping culture.
            lTxt.text = $"{dispName} <color=#FFD740>({available:N0})</color>"; lTxt.fontSize = 9.5f; lTxt.alignment = TextAlignmentOptions.Left; lTxt.color = new Color(0.96f, 0.91f, 0.84f, 1f); lTxt.raycastTarget = false;
            ApplyFont(lTxt);

            // The lambda captures this row's key. The rows are destroyed on every refill, so their
            // listeners go with them.
            Button rb = rowObj.GetComponent<Button>(); rb.onClick.AddListener(() => SelectPickerItem(itemKey));
        }

        /// <summary>
        /// Takes the picked key to the quantity dialog for the slot the picker was opened for.
        /// </summary>
        private void SelectPickerItem(string itemKey)
        {
            // The slot is copied first because CloseItemPicker resets _selectedSlotForPicker to
            // −1.
            int pendingIdx = _selectedSlotForPicker;
            CloseItemPicker();
            if (pendingIdx < 0 || pendingIdx >= 8) return;
            OpenQuantityModal(pendingIdx, itemKey);
        }

        // --- 4. QUANTITY MODAL ---
        public void OpenQuantityModal(int slotIndex, string itemKey)
        {
            // Opens the quantity dialog for one slot and item after checking the slot range, the
            // key and that the local side is not confirmed. It works out how much can still be
            // offered and fills the dialog with it. It refuses with a notice when nothing is free.
            if (slotIndex < 0 || slotIndex >= 8 || string.IsNullOrEmpty(itemKey)) return;

            // The same key filter as HandleItemDrop, because the picker path reaches here without
            // passing through it.
            if (string.Equals(itemKey, "RaidMapTicket", StringComparison.OrdinalIgnoreCase) || Array.IndexOf(TradeItemHelper.TradableItemKeys, itemKey) < 0)
            {
                return;
            }

            // A missing database counts as owning 0, which leads to the not-enough notice below.
            if (TradeManager.Instance == null || TradeManager.Instance.IsLocalReady) return;
            DatabaseController clientDb = TradeItemHelper.GetClientDatabase();
            long owned = (clientDb != null) ? TradeItemHelper.GetItemBalance(clientDb, itemKey) : 0L;
            long pend = 0L;
            // Units of this key in other slots are subtracted, and the slot being edited is left
            // out. Example: owning 10 with 4 in slot 2 gives 6 free for slot 5, but 10 when slot 2
            // itself is reopened.
            foreach (TradeItemEntry item in TradeManager.Instance.LocalOffer.Items) { if (item != null && item.ItemKey == itemKey && item.SlotIndex != slotIndex) pend += item.Quantity; }
            long avail = owned - pend;
            // The dialog only opens when at least one unit is free, so _pendingMaxAvailable is
            // always at least 1 while it is open.
            if (avail <= 0L) { ShowNotice(TradeLocalizer.Get("trade.err_not_enough")); return; }

            BuildQuantityModalIfNeeded();
            TradeItemEntry ex = TradeManager.Instance.LocalOffer.Items.Find(x => x.SlotIndex == slotIndex);
            // It is an edit only when the slot already holds this same key. Choosing a different
            // key for a filled slot starts at 1 and replaces that slot's entry on apply.
            bool isEdit = ex != null && ex.ItemKey == itemKey;

            // The maximum is capped at int.MaxValue because the confirmed quantity is stored as
            // int.
            _pendingSlotIndex = slotIndex; _pendingItemKey = itemKey; _pendingMaxAvailable = Math.Min(avail, 2147483647L);

            if (_quantityIconImg != null) { Sprite s = TradeItemHelper.GetItemSprite(itemKey); _quantityIconImg.sprite = s; _quantityIconImg.color = s != null ? Color.white : Color.gray; }
            if (_quantityItemNameTMP != null) _quantityItemNameTMP.text = TradeItemHelper.GetItemDisplayName(itemKey);
            if (_quantityAvailableTMP != null) _quantityAvailableTMP.text = TradeLocalizer.Get("trade.qty_available", string.Format("{0:N0}", avail).Replace(',', '.'));
            if (_quantityApplyBtnTMP != null) _quantityApplyBtnTMP.text = TradeLocalizer.Get("trade.qty_put");
            // A filled slot shows a remove label and an empty one a cancel label. Both call
            // RemoveOrCancelPendingSlot.
            if (_quantityRemoveBtnTMP != null) _quantityRemoveBtnTMP.text = ex != null ? TradeLocalizer.Get("trade.qty_remove") : TradeLocalizer.Get("trade.btn_cancel");
            // The input starts at the slot's current quantity, capped at the maximum, or at 1 for
            // a new entry.
            if (_quantityInput != null) { int ds = isEdit ? (int)Math.Min(ex.Quantity, _pendingMaxAvailable) : 1; _quantityInput.SetTextWithoutNotify(ds.ToString()); }

            if (_quantityModalGO != null)
            {
                EnsurePanelOnHudCanvas(_quantityModalGO, Vector2.zero, true);
                _quantityModalGO.SetActive(true);
            }
            // Focus goes to the input so the user can type at once, and pressing Enter applies
            // through onSubmit. This is skipped outside play mode.
            if (_quantityInput != null && Application.isPlaying) { _quantityInput.ActivateInputField(); _quantityInput.Select(); }
        }

        /// <summary>
        /// Hides the dialog and clears the pending slot, key and maximum, so a stale submit or
        /// click falls into ConfirmQuantityInput's early close.
        /// </summary>
        public void CloseQuantityModal()
        {
            if (_quantityModalGO != null) _quantityModalGO.SetActive(false);
            _pendingSlotIndex = -1; _pendingItemKey = null; _pendingMaxAvailable = 0L;
        }

        /// <summary>
        /// Creates the dialog once, from an override prefab, the TradeQuantityModal Resources
        /// prefab or code, and binds it. It does nothing without an overlay canvas.
        /// </summary>
        private void BuildQuantityModalIfNeeded()
        {
            if (_quantityModalGO != null) return;
            EnsureVisualResourcesLoaded();
            Canvas targetCanvas = GetTargetCanvas();
            if (targetCanvas == null) return;
            GameObject prefab = LoadTradePrefab("TradeQuantityModal", quantityModalPrefab);
            if (prefab != null) { _quantityModalGO = Instantiate(prefab, targetCanvas.transform, false); _quantityModalGO.name = "TradeQuantityModal"; }
            else _quantityModalGO = BuildQuantityModalHierarchy(targetCanvas.transform);
            BindQuantityModal(_quantityModalGO);
        }

        /// <summary>
        /// Builds a 188×110 quantity dialog in code: a title, a close button, an item header with
        /// icon, name and free count, an input with a Max button, and Apply and Remove buttons.
        /// BindQuantityModal finds these parts by the names used here.
        /// </summary>
        public GameObject BuildQuantityModalHierarchy(Transform parent)
        {
            EnsureVisualResourcesLoaded();
            GameObject root = new GameObject("TradeQuantityModal", typeof(RectTransform), typeof(Image));
            if (parent != null) root.transform.SetParent(parent, false);
            RectTransform rt = root.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(188f, 110f);
            Image bg = root.GetComponent<Image>();
            bg.sprite = _windowBgSprite != null ? _windowBgSprite : GetWhiteSprite();
            bg.type = _windowBgSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            if (_windowBgSprite != null) bg.pixelsPerUnitMultiplier = 2.5f;
            bg.color = _windowBgSprite != null ? Color.white : new Color(0.11f, 0.10f, 0.08f, 0.98f);

            // The canvas is null for now; BindQuantityModal sets the real one.
            ConfigureMovableWindow(root, null);

            GameObject titleObj = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleObj.transform.SetParent(root.transform, false);
            RectTransform titleRt = titleObj.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 1f); titleRt.anchorMax = new Vector2(1f, 1f); titleRt.pivot = new Vector2(0.5f, 1f); titleRt.anchoredPosition = new Vector2(0f, -7f); titleRt.sizeDelta = new Vector2(-36f, 15f);
            TextMeshProUGUI tt = titleObj.GetComponent<TextMeshProUGUI>(); tt.text = TradeLocalizer.Get("trade.qty_title"); tt.fontSize = 10f; tt.fontStyle = FontStyles.Bold; tt.alignment = TextAlignmentOptions.Center; tt.color = new Color(1f, 0.84f, 0.25f, 1f); tt.raycastTarget = false;
            ApplyFont(tt);

            CreateCloseButton(root.transform, 13f, 8.5f);

            // The header is 24 units tall. The name fills its top half and the free count its
            // bottom half, both starting 29 units in, to the right of the 24-wide icon frame.
            GameObject itemRow = new GameObject("ItemHeader", typeof(RectTransform));
            itemRow.transform.SetParent(root.transform, false);
            RectTransform irRt = itemRow.GetComponent<RectTransform>();
            irRt.anchorMin = new Vector2(0f, 1f); irRt.anchorMax = new Vector2(1f, 1f); irRt.pivot = new Vector2(0.5f, 1f); irRt.anchoredPosition = new Vector2(0f, -24f); irRt.sizeDelta = new Vector2(-24f, 24f);

            GameObject frameObj = new GameObject("IconFrame", typeof(RectTransform), typeof(Image));
            frameObj.transform.SetParent(itemRow.transform, false);
            RectTransform frRt = frameObj.GetComponent<RectTransform>();
            frRt.anchorMin = new Vector2(0f, 0.5f); frRt.anchorMax = new Vector2(0f, 0.5f); frRt.pivot = new Vector2(0f, 0.5f); frRt.anchoredPosition = Vector2.zero; frRt.sizeDelta = new Vector2(24f, 24f);
            Image frImg = frameObj.GetComponent<Image>();
            frImg.sprite = _slotBgSprite != null ? _slotBgSprite : GetWhiteSprite();
            frImg.type = _slotBgSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            if (_slotBgSprite != null) frImg.pixelsPerUnitMultiplier = 4.5f;
            frImg.color = Color.white; frImg.raycastTarget = false;

            GameObject iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            iconObj.transform.SetParent(frameObj.transform, false);
            RectTransform icrt = iconObj.GetComponent<RectTransform>();
            icrt.anchorMin = Vector2.zero; icrt.anchorMax = Vector2.one; icrt.offsetMin = new Vector2(3f, 3f); icrt.offsetMax = new Vector2(-3f, -3f);
            Image icImg = iconObj.GetComponent<Image>();
            icImg.preserveAspect = true; icImg.raycastTarget = false;

            GameObject nameObj = new GameObject("ItemNameText", typeof(RectTransform), typeof(TextMeshProUGUI));
            nameObj.transform.SetParent(itemRow.transform, false);
            RectTransform nrt = nameObj.GetComponent<RectTransform>();
            nrt.anchorMin = new Vector2(0f, 0.5f); nrt.anchorMax = new Vector2(1f, 1f); nrt.offsetMin = new Vector2(29f, 0f); nrt.offsetMax = Vector2.zero;
            TextMeshProUGUI ntxt = nameObj.GetComponent<TextMeshProUGUI>(); ntxt.text = ""; ntxt.fontSize = 9.5f; ntxt.fontStyle = FontStyles.Bold; ntxt.alignment = TextAlignmentOptions.Left; ntxt.color = new Color(0.97f, 0.92f, 0.84f, 1f); ntxt.raycastTarget = false;
            ApplyFont(ntxt);

            GameObject availObj = new GameObject("AvailableText", typeof(RectTransform), typeof(TextMeshProUGUI));
            availObj.transform.SetParent(itemRow.transform, false);
            RectTransform avrt = availObj.GetComponent<RectTransform>();
            avrt.anchorMin = new Vector2(0f, 0f); avrt.anchorMax = new Vector2(1f, 0.5f); avrt.offsetMin = new Vector2(29f, 0f); avrt.offsetMax = Vector2.zero;
            // OpenQuantityModal replaces this zero count with the real free amount.
            TextMeshProUGUI aotxt = availObj.GetComponent<TextMeshProUGUI>(); aotxt.text = TradeLocalizer.Get("trade.qty_available", 0); aotxt.fontSize = 8.5f; aotxt.color = new Color(1f, 0.84f, 0.25f, 1f); aotxt.alignment = TextAlignmentOptions.Left; aotxt.raycastTarget = false;
            ApplyFont(aotxt);

            GameObject inputRow = new GameObject("InputRow", typeof(RectTransform));
            inputRow.transform.SetParent(root.transform, false);
            RectTransform irwrt = inputRow.GetComponent<RectTransform>();
            irwrt.anchorMin = new Vector2(0f, 1f); irwrt.anchorMax = new Vector2(1f, 1f); irwrt.pivot = new Vector2(0.5f, 1f); irwrt.anchoredPosition = new Vector2(0f, -53f); irwrt.sizeDelta = new Vector2(-24f, 19f);

            // Reuses the integer field builder, so the input is limited to 10 characters of digits
            // and a leading minus. ConfirmQuantityInput clamps the parsed value.
            TMP_InputField input = CreateStyledInputField(inputRow.transform, "InputField", _uiFont, 9.5f, TextAlignmentOptions.Left);
            RectTransform inputRt = input.GetComponent<RectTransform>();
            inputRt.anchorMin = new Vector2(0f, 0.5f); inputRt.anchorMax = new Vector2(1f, 0.5f); inputRt.pivot = new Vector2(0f, 0.5f); inputRt.anchoredPosition = Vector2.zero; inputRt.sizeDelta = new Vector2(-45f, 19f);

            GameObject maxBtnObj = new GameObject("Btn_Max", typeof(RectTransform), typeof(Image), typeof(Button));
            maxBtnObj.transform.SetParent(inputRow.transform, false);
            RectTransform mrt = maxBtnObj.GetComponent<RectTransform>();
            mrt.anchorMin = new Vector2(1f, 0.5f); mrt.anchorMax = new Vector2(1f, 0.5f); mrt.pivot = new Vector2(1f, 0.5f); mrt.anchoredPosition = Vector2.zero; mrt.sizeDelta = new Vector2(41f, 19f);
            maxBtnObj.GetComponent<Image>().color = new Color(0.32f, 0.25f, 0.14f, 0.95f);
            GameObject mctxObj = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            mctxObj.transform.SetParent(maxBtnObj.transform, false);
            RectTransform mtxtRt = mctxObj.GetComponent<RectTransform>();
            mtxtRt.anchorMin = Vector2.zero; mtxtRt.anchorMax = Vector2.one; mtxtRt.offsetMin = Vector2.zero; mtxtRt.offsetMax = Vector2.zero;
            TextMeshProUGUI mtxt = mctxObj.GetComponent<TextMeshProUGUI>(); mtxt.text = TradeLocalizer.Get("trade.btn_max"); mtxt.fontSize = 8.5f; mtxt.fontStyle = FontStyles.Bold; mtxt.alignment = TextAlignmentOptions.Center; mtxt.color = new Color(1f, 0.85f, 0.40f, 1f); mtxt.raycastTarget = false;
            ApplyFont(mtxt);

            GameObject btnRow = new GameObject("ButtonRow", typeof(RectTransform));
            btnRow.transform.SetParent(root.transform, false);
            RectTransform brrt = btnRow.GetComponent<RectTransform>();
            brrt.anchorMin = new Vector2(0f, 0f); brrt.anchorMax = new Vector2(1f, 0f); brrt.pivot = new Vector2(0.5f, 0f); brrt.anchoredPosition = new Vector2(0f, 9.5f); brrt.sizeDelta = new Vector2(-24f, 20f);

            // The 78-wide buttons sit 41 units either side of centre, which leaves a 4-unit gap
            // between them.
            CreateActionButton(btnRow.transform, "Btn_Apply", TradeLocalizer.Get("trade.qty_put"), _greenBtnSprite, new Color(0.15f, 0.62f, 0.35f, 1f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-41f, 0f), new Vector2(78f, 20f), 9f);
            CreateActionButton(btnRow.transform, "Btn_Remove", TradeLocalizer.Get("trade.btn_cancel"), _redBtnSprite, new Color(0.70f, 0.20f, 0.16f, 1f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(41f, 0f), new Vector2(78f, 20f), 9f);

            return root;
        }

        /// <summary>
        /// Caches the dialog's parts and wires Close, Enter, Max, Apply and Remove. Each listener
        /// is cleared before it is added, so binding twice does not double the calls.
        /// </summary>
        private void BindQuantityModal(GameObject root)
        {
            if (root == null) return;
            ConfigureMovableWindow(root, GetTargetCanvas());
            Transform closeTr = root.transform.Find("Btn_Close");
            Button closeBtn = closeTr != null ? closeTr.GetComponent<Button>() : null;
            if (closeBtn != null) { closeBtn.onClick.RemoveAllListeners(); closeBtn.onClick.AddListener(CloseQuantityModal); }

            _quantityIconImg = root.transform.Find("ItemHeader/IconFrame/Icon")?.GetComponent<Image>();
            _quantityItemNameTMP = root.transform.Find("ItemHeader/ItemNameText")?.GetComponent<TextMeshProUGUI>();
            _quantityAvailableTMP = root.transform.Find("ItemHeader/AvailableText")?.GetComponent<TextMeshProUGUI>();

            Transform inpTr = root.transform.Find("InputRow/InputField");
            _quantityInput = inpTr != null ? inpTr.GetComponent<TMP_InputField>() : null;
            if (_quantityInput != null)
            {
                RegisterInputField(_quantityInput);
                _quantityInput.onSubmit.RemoveAllListeners();
                // Pressing Enter in the field applies the quantity, the same as clicking Apply.
                _quantityInput.onSubmit.AddListener((string _) => ConfirmQuantityInput());
            }
            Transform maxTr = root.transform.Find("InputRow/Btn_Max");
            _quantityMaxBtn = maxTr != null ? maxTr.GetComponent<Button>() : null;
            // Max fills in the stored maximum. It does nothing when no dialog state is pending,
            // because the maximum is then 0.
            if (_quantityMaxBtn != null) { _quantityMaxBtn.onClick.RemoveAllListeners(); _quantityMaxBtn.onClick.AddListener(() => { if (_quantityInput != null && _pendingMaxAvailable > 0L) _quantityInput.SetTextWithoutNotify(_pendingMaxAvailable.ToString()); }); }

            Transform applyTr = root.transform.Find("ButtonRow/Btn_Apply");
            if (applyTr != null)
            {
                _quantityApplyBtn = applyTr.GetComponent<Button>();
                _quantityApplyBtnTMP = applyTr.Find("Text")?.GetComponent<TextMeshProUGUI>();
                if (_quantityApplyBtn != null) { _quantityApplyBtn.onClick.RemoveAllListeners(); _quantityApplyBtn.onClick.AddListener(ConfirmQuantityInput); }
            }
            Transform removeTr = root.transform.Find("ButtonRow/Btn_Remove");
            if (removeTr != null)
            {
                _quantityRemoveBtn = removeTr.GetComponent<Button>();
                _quantityRemoveBtnTMP = removeTr.Find("Text")?.GetComponent<TextMeshProUGUI>();
                if (_quantityRemoveBtn != null) { _quantityRemoveBtn.onClick.RemoveAllListeners(); _quantityRemoveBtn.onClick.AddListener(RemoveOrCancelPendingSlot); }
            }
        }

        /// <summary>
        /// Applies the typed quantity to the pending slot. The value is clamped to 1 through the
        /// maximum, stored as the only entry in that slot and drawn in the slot. The offer is then
        /// pushed and the local side shown as not confirmed. Missing state only closes the dialog.
        /// </summary>
        private void ConfirmQuantityInput()
        {
            if (TradeManager.Instance == null || string.IsNullOrEmpty(_pendingItemKey)) { CloseQuantityModal(); return; }
            // A slot out of range or a zero maximum means no valid dialog is open, so nothing is
            // written.
            if (_pendingSlotIndex < 0 || _pendingSlotIndex >= 8 || _pendingMaxAvailable <= 0L) { CloseQuantityModal(); return; }
            long sel = 1L;
            // Parsing defaults to 1, and the result is clamped. Example: with a maximum of 6, "0"
            // becomes 1, "999" becomes 6, and text that does not parse stays 1.
            if (_quantityInput != null && long.TryParse(_quantityInput.text, out long p)) sel = p;
            if (sel < 1L) sel = 1L;
            if (sel > _pendingMaxAvailable) sel = _pendingMaxAvailable;
            if (sel > 2147483647L) sel = 2147483647L;
            int qty = (int)sel;

            TradeItemEntry entry = new TradeItemEntry { SlotIndex = _pendingSlotIndex, ItemKey = _pendingItemKey, DisplayName = TradeItemHelper.GetItemDisplayName(_pendingItemKey), Quantity = qty };
            // Any entry already in this slot is removed first, so each slot holds at most one
            // entry, even when the key changes.
            TradeManager.Instance.LocalOffer.Items.RemoveAll(x => x != null && x.SlotIndex == _pendingSlotIndex);
            TradeManager.Instance.LocalOffer.Items.Add(entry);
            // The slot visuals are updated only when the slot number is within both local lists.
            if (_pendingSlotIndex < _localSlotIcons.Count && _pendingSlotIndex < _localSlotCounts.Count)
            {
                Sprite it = TradeItemHelper.GetItemSprite(_pendingItemKey);
                _localSlotIcons[_pendingSlotIndex].sprite = it; _localSlotIcons[_pendingSlotIndex].color = it != null ? Color.white : new Color(0.35f, 0.30f, 0.22f, 0.60f); _localSlotCounts[_pendingSlotIndex].text = qty.ToString();
            }
            // The offer is pushed only after the list and the visuals are updated.
            TradeManager.Instance.UpdateLocalOffer(TradeManager.Instance.LocalOffer);
            UpdateLocalReadyUI(false);
            CloseQuantityModal();
        }

        /// <summary>
        /// The dialog's red button removes the slot's entry when there is one and pushes the
        /// changed offer. For an empty slot it just closes the dialog.
        /// </summary>
        private void RemoveOrCancelPendingSlot()
        {
            if (TradeManager.Instance != null && _pendingSlotIndex >= 0 && _pendingSlotIndex < 8)
            {
                TradeItemEntry ex = TradeManager.Instance.LocalOffer.Items.Find(x => x != null && x.SlotIndex == _pendingSlotIndex);
                if (ex != null)
                {
                    TradeManager.Instance.LocalOffer.Items.Remove(ex);
                    if (_pendingSlotIndex < _localSlotIcons.Count && _pendingSlotIndex < _localSlotCounts.Count)
                    {
                        _localSlotIcons[_pendingSlotIndex].sprite = null; _localSlotIcons[_pendingSlotIndex].color = Color.clear; _localSlotCounts[_pendingSlotIndex].text = "";
                    }
                    TradeManager.Instance.UpdateLocalOffer(TradeManager.Instance.LocalOffer);
                    UpdateLocalReadyUI(false);
                }
            }
            CloseQuantityModal();
        }

        /// <summary>
        /// Public alias that closes the invitation prompt and stops its countdown without sending
        /// any answer.
        /// </summary>
        public void HideInvitationPrompt() { CloseInvitationPrompt(); }
        /// <summary>
        /// Subscribes to language changes while enabled. The matching removal is in OnDisable, and
        /// OnDestroy removes the handler once more.
        /// </summary>
        private void OnEnable() { LanguageController.OnGlobalLanguageChanged += HandleGlobalLanguageChanged; }
        private void OnDisable() { LanguageController.OnGlobalLanguageChanged -= HandleGlobalLanguageChanged; }
        /// <summary>
        /// The new language code is not used; every label is re-read from TradeLocalizer.
        /// </summary>
        private void HandleGlobalLanguageChanged(string newCode) { RefreshLocalization(); }
        /// <summary>
        /// Rewrites the localized labels of every panel that has been built, re-runs the
        /// ready-state updates so their texts follow the new language, refreshes an open picker's
        /// rows, and updates an open quantity dialog's labels.
        /// </summary>
        public void RefreshLocalization()
        {
            if (_invitationModalGO != null)
            {
                TextMeshProUGUI titleTxt = _invitationModalGO.transform.Find("TitleBar")?.GetComponent<TextMeshProUGUI>();
                if (titleTxt != null) titleTxt.text = TradeLocalizer.Get("trade.invite_title");
                TextMeshProUGUI acceptTxt = _invitationModalGO.transform.Find("Btn_Accept/Text")?.GetComponent<TextMeshProUGUI>();
                if (acceptTxt != null) acceptTxt.text = TradeLocalizer.Get("trade.accept");
                TextMeshProUGUI declineTxt = _invitationModalGO.transform.Find("Btn_Decline/Text")?.GetComponent<TextMeshProUGUI>();
                if (declineTxt != null) declineTxt.text = TradeLocalizer.Get("trade.decline");
            }
            if (_tradeWindowGO != null)
            {
                if (_titleTMP != null) _titleTMP.text = TradeLocalizer.Get("trade.window_title");
                TextMeshProUGUI cancelPairTxt = _tradeWindowGO.transform.Find("BottomBar/Btn_CancelTrade/Text")?.GetComponent<TextMeshProUGUI>();
                if (cancelPairTxt != null) cancelPairTxt.text = TradeLocalizer.Get("trade.btn_cancel");
                TextMeshProUGUI goldMaxTxtInTrade = _tradeWindowGO.transform.Find("LocalOfferColumn/GoldRow/Btn_Max/Text")?.GetComponent<TextMeshProUGUI>();
                if (goldMaxTxtInTrade != null) goldMaxTxtInTrade.text = TradeLocalizer.Get("trade.btn_max");
                TextMeshProUGUI pearlMaxTxt = _tradeWindowGO.transform.Find("LocalOfferColumn/PearlRow/Btn_Max/Text")?.GetComponent<TextMeshProUGUI>();
                if (pearlMaxTxt != null) pearlMaxTxt.text = TradeLocalizer.Get("trade.btn_max");
                if (_localNameTMP != null)
                {
                    string lpTitleName = "Captain";
                    // CanvasController.PPlayerC replaces the first Player found in the scene when
                    // it is set. The default name is used when neither gives a name, and the
                    // lookup is skipped entirely without a TradeManager.
                    if (TradeManager.Instance != null) { Player lp = UnityEngine.Object.FindFirstObjectByType<Player>(); if (CanvasController.Instance != null && CanvasController.Instance.PPlayerC != null) lp = CanvasController.Instance.PPlayerC; if (lp != null && !string.IsNullOrEmpty(lp.Name)) lpTitleName = lp.Name; }
                    _localNameTMP.text = TradeLocalizer.Get("trade.you") + ": " + lpTitleName;
                }
                bool lReady = TradeManager.Instance != null && TradeManager.Instance.IsLocalReady;
                bool pReady = TradeManager.Instance != null && TradeManager.Instance.IsPartnerReady;
                // Re-applying both states redraws the status texts and the confirm button in the
                // new language.
                UpdateLocalReadyUI(lReady); UpdatePartnerReadyUI(pReady);
                if (_infoBottomTMP != null) _infoBottomTMP.text = (lReady && pReady) ? TradeLocalizer.Get("trade.bottom_both_confirmed") : TradeLocalizer.Get("trade.bottom_hint");
            }
            if (_itemPickerGO != null)
            {
                TextMeshProUGUI titleTxt = _itemPickerGO.transform.Find("TitleBar")?.GetComponent<TextMeshProUGUI>();
                if (titleTxt != null) titleTxt.text = TradeLocalizer.Get("trade.picker_title");
                // An open picker is rebuilt so its display names are redrawn in the new language.
                if (_itemPickerGO.activeSelf) PopulateItemPickerList();
            }
            if (_quantityModalGO != null)
            {
                TextMeshProUGUI titleTxt = _quantityModalGO.transform.Find("TitleBar")?.GetComponent<TextMeshProUGUI>();
                if (titleTxt != null) titleTxt.text = TradeLocalizer.Get("trade.qty_title");
                TextMeshProUGUI maxTxtInModal = _quantityModalGO.transform.Find("InputRow/Btn_Max/Text")?.GetComponent<TextMeshProUGUI>();
                if (maxTxtInModal != null) maxTxtInModal.text = TradeLocalizer.Get("trade.btn_max");
                if (_quantityItemNameTMP != null && !string.IsNullOrEmpty(_pendingItemKey)) _quantityItemNameTMP.text = TradeItemHelper.GetItemDisplayName(_pendingItemKey);
                // The free count shown is the stored maximum, already capped at int.MaxValue,
                // formatted with dots as in OpenQuantityModal.
                if (_quantityAvailableTMP != null) _quantityAvailableTMP.text = TradeLocalizer.Get("trade.qty_available", string.Format("{0:N0}", _pendingMaxAvailable).Replace(',', '.'));
                if (_quantityApplyBtnTMP != null) _quantityApplyBtnTMP.text = TradeLocalizer.Get("trade.qty_put");
                // The remove or cancel label is picked again from whether the pending slot
                // currently holds an entry.
                if (_quantityRemoveBtnTMP != null && TradeManager.Instance != null && _pendingSlotIndex >= 0)
                {
                    TradeItemEntry ex = TradeManager.Instance.LocalOffer.Items.Find(x => x.SlotIndex == _pendingSlotIndex);
                    _quantityRemoveBtnTMP.text = ex != null ? TradeLocalizer.Get("trade.qty_remove") : TradeLocalizer.Get("trade.btn_cancel");
                }
            }
        }

        /// <summary>
        /// Removes the language handler and takes this controller's input fields out of
        /// CanvasController's list. A null field is skipped by UnregisterInputField.
        /// </summary>
        private void OnDestroy()
        {
            LanguageController.OnGlobalLanguageChanged -= HandleGlobalLanguageChanged;
            UnregisterInputField(_localGoldInput);
            UnregisterInputField(_localPearlInput);
            UnregisterInputField(_quantityInput);
        }
    }
}
