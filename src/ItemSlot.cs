/*
 * Drives one UI shortcut slot that mirrors an ability or toggle button from
 * CanvasController.SlotButtons: clicking the slot or pressing its Key invokes that source button's
 * onClick. The bound name is saved in PlayerPrefs under Key.ToString() and restored in Awake.
 * Update later resolves the name to a button through RebindInvokeButton once SlotButtons exists.
 * SetItem and ClearSlot are the two paths that change the payload, and the drag handlers and
 * OnDrop use them to move, swap, bind or remove it. Each frame Update copies the source button's
 * count text, shows a radial cooldown pie for timed items and toggles a green glow for Gunpowder
 * and Armor. While the UI configuration mode is on, drags go to a parent MovableUIObject instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class ItemSlot : MonoBehaviour, IDropHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Supplies SlotButtons for the name lookup, the isGunpowder and isArmor toggle flags, the
    /// Inputfields that pause the slot, and EnsureAttackSystem for cooldowns.
    /// </summary>
    public CanvasController CanvasController;
    private Image targetImage;
    private Button targetButton;
    private TextMeshProUGUI itemCount;
    /// <summary>
    /// An empty string means the slot holds nothing; every visibility check treats null and empty
    /// alike.
    /// </summary>
    public string itemName;
    /// <summary>
    /// Serves as the hotkey read in Update and, through ToString(), as the PlayerPrefs key for
    /// itemName; KeyCode.None turns off saving in SetItem and ClearSlot.
    /// </summary>
    public KeyCode Key;
    /// <summary>
    /// The source button this slot forwards clicks to; while it is null, Update keeps retrying the
    /// lookup by itemName.
    /// </summary>
    private Button invokeButton;
    private TextMeshProUGUI invokeButtonItemCount;
    /// <summary>
    /// Label taken from child index 2 of the source button; its text is parsed as seconds remaining
    /// for timed items that have no direct cooldown source.
    /// </summary>
    private TextMeshProUGUI invokeButtonTimer;
    private TextMeshProUGUI TimerTMP;
    private Image CooldownImage;
    /// <summary>
    /// Gates both the timer label lookup and the cooldown pie.
    /// </summary>
    private bool hasTimerItem;

    // Drag ghost icon
    private GameObject _dragIconGO;

    /// <summary>
    /// Cached Outline on this GameObject; it is found or added the first time the glow turns on,
    /// and after that it is only enabled or disabled.
    /// </summary>
    private UnityEngine.UI.Outline _activeOutline;

    /// <summary>
    /// Static, so one sprite is built on first use and shared by every slot's cooldown pie and
    /// glow.
    /// </summary>
    private static Sprite _whiteSprite;
    /// <summary>
    /// Gives the pie and glow Images a plain white sprite, so their tint colour alone decides how
    /// they look.
    /// </summary>
    private static Sprite GetWhiteSprite()
    {
        if (_whiteSprite == null)
        {
            Texture2D tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    tex.SetPixel(x, y, Color.white);
            // Apply uploads the SetPixel changes to the texture; without it the white pixels would
            // not show.
            tex.Apply();
            // Uses the full 4x4 rect with a centred pivot at 100 pixels per unit.
            _whiteSprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
        }
        return _whiteSprite;
    }

    /// <summary>
    /// Binds the child UI elements once and restores the saved name. The sprite is not restored
    /// here, so a restored slot stays transparent until Update copies the icon from its source
    /// button.
    /// </summary>
    void Awake()
    {
        // Headless server build has no UI — skip the UI-element binding below.
        if (Application.isBatchMode)
        {
            // Disabling the component stops Update, which would otherwise read UI fields that were
            // never bound.
            enabled = false;
            return;
        }
        targetImage = GetComponent<Image>();
        targetButton = GetComponent<Button>();

        // Cooldown pie overlay
        Transform cdTrans = transform.Find("CooldownImage");
        if (cdTrans != null)
        {
            CooldownImage = cdTrans.GetComponent<Image>();
            if (CooldownImage != null)
            {
                // The pie fills radially from the top, runs counter-clockwise and is tinted 65%
                // black; Update sets fillAmount.
                CooldownImage.sprite = GetWhiteSprite();
                CooldownImage.type = Image.Type.Filled;
                CooldownImage.fillMethod = Image.FillMethod.Radial360;
                CooldownImage.fillOrigin = (int)Image.Origin360.Top;
                CooldownImage.fillClockwise = false;
                CooldownImage.color = new Color(0f, 0f, 0f, 0.65f);
                // The pie is not a raycast target, so clicks and drops over it still reach the
                // slot's own Image.
                CooldownImage.raycastTarget = false;
                // Stays hidden until Update sees a remaining cooldown above zero.
                CooldownImage.gameObject.SetActive(false);
            }
        }

        // PlayerPrefs.GetString returns an empty string when nothing was saved, which leaves the
        // slot empty.
        itemName = PlayerPrefs.GetString(Key.ToString());
        if (targetImage != null)
        {
            // The Image stays enabled and raycastable even when empty, hidden only by Color.clear,
            // so an empty slot can still receive OnDrop.
            targetImage.raycastTarget = true;
            targetImage.enabled = true;
            if (!string.IsNullOrEmpty(itemName) && targetImage.sprite != null)
                targetImage.color = Color.white;
            else
                targetImage.color = Color.clear;
        }

        // Only bind direct children
        Transform itemCountDirect = transform.Find("ItemCount");
        // transform.Find with a plain name searches only direct children, and the fallback loop
        // below also walks only direct children.
        if (itemCountDirect != null)
        {
            itemCount = itemCountDirect.GetComponent<TextMeshProUGUI>();
        }
        else
        {
            foreach (Transform child in transform)
            {
                // Skips the timer label and the glow so neither is taken for the count badge; the
                // first other TMP child is used.
                if (child.name == "TimerTMP" || child.name == "ActiveGlow") continue;
                var tmp = child.GetComponent<TextMeshProUGUI>();
                if (tmp != null) { itemCount = tmp; break; }
            }
        }

        // Configure bottom-right badge text — bounded so it never overflows the panel
        if (itemCount != null)
        {
            // Auto-sizing between 3.5 and 6 with no wrapping keeps a long count on one line by
            // shrinking the font.
            itemCount.enableAutoSizing = true;
            itemCount.fontSizeMin = 3.5f;
            itemCount.fontSizeMax = 6f;
            itemCount.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
        }

        Transform timerTransform = transform.Find("TimerTMP");
        if (timerTransform != null)
        {
            TimerTMP = timerTransform.GetComponent<TextMeshProUGUI>();
        }
    }

    /// <summary>
    /// Rebuilds click forwarding. It clears the listeners, resolves invokeButton by itemName if it
    /// is still null, then adds one forwarding listener. SetItem calls it, and Update calls it
    /// repeatedly while the slot is unbound.
    /// </summary>
    public void RebindInvokeButton()
    {
        if (targetButton == null)
        {
            // Fetched again if Awake left it null.
            targetButton = GetComponent<Button>();
        }
        if (targetButton == null)
        {
            return;
        }

        // Reset the whole list first so this is always a single-shot rebind.
        targetButton.onClick.RemoveAllListeners();

        // Rebind only when SlotButtons is ready — never latch invokeButton to a null.
        if (invokeButton == null && CanvasController != null
            && CanvasController.SlotButtons != null
            && !string.IsNullOrEmpty(itemName))
        {
            // Takes the first non-null entry whose Name equals itemName; for example, "Rocket"
            // binds the first SlotButtons entry named "Rocket".
            var matchesItem = CanvasController.SlotButtons.Find(x =>
                x != null && x.Name == itemName);
            if (matchesItem != null && matchesItem.gameObject != null)
            {
                invokeButton = matchesItem.gameObject.GetComponent<Button>();
            }
        }

        // Skipping forwarding to itself prevents a click from invoking its own onClick again and
        // again.
        if (invokeButton != null && invokeButton != targetButton)
        {
            targetButton.onClick.AddListener(() =>
            {
                // Checked again at click time because the lambda reads the field, and SetItem may
                // have replaced it since the listener was added.
                if (invokeButton != null && invokeButton != targetButton)
                {
                    invokeButton.onClick.Invoke();
                }
            });
        }
    }

    /// <summary>
    /// Binds a payload. It records the name, source button and timer flag, saves the name and shows
    /// the sprite, then rebuilds forwarding and the glow. btn may be null; RebindInvokeButton then
    /// looks the button up by name.
    /// </summary>
    public void SetItem(string name, Button btn, Sprite spr, bool hasTimer)
    {
        itemName = name;
        invokeButton = btn;
        hasTimerItem = hasTimer;

        // Persist so the slot survives market navigation / re-selection
        if (Key != KeyCode.None)
        {
            PlayerPrefs.SetString(Key.ToString(), itemName);
            // Save writes the prefs to disk at once instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();
        }

        if (targetImage != null)
        {
            targetImage.sprite = spr;
            targetImage.enabled = true;
            targetImage.raycastTarget = true;
            // A null sprite leaves the Image enabled but transparent.
            targetImage.color = (spr != null) ? Color.white : Color.clear;
        }

        RebindInvokeButton();
        UpdateActiveHighlight();

        if (invokeButton != null)
        {
            // The first TMP label in the source button's hierarchy is taken as its count; Update
            // keeps copying it each frame.
            invokeButtonItemCount = invokeButton.GetComponentInChildren<TextMeshProUGUI>();
            // Bottom-right badge = source button's count; never copy its full name.
            if (this.itemCount != null && invokeButtonItemCount != null)
                this.itemCount.text = invokeButtonItemCount.text;

            // The child count check keeps GetChild(2) from throwing on buttons with two or fewer
            // children.
            if (hasTimerItem && invokeButton.transform.childCount > 2)
            {
                invokeButtonTimer = invokeButton.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
            }
        }

        if (TimerTMP != null)
        {
            // Moving the timer and then the count to last sibling draws both above the glow and
            // the pie, with the count on top.
            TimerTMP.transform.SetAsLastSibling();
        }

        if (itemCount != null)
        {
            itemCount.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Shows the glow only for Gunpowder and Armor, following the matching flag on
    /// CanvasController. For example, "Armor" with isArmor true shows it, and any other name hides
    /// it. Update calls this every frame.
    /// </summary>
    private void UpdateActiveHighlight()
    {
        // Only Gunpowder and Armor slots highlight; other item types never glow
        if (string.IsNullOrEmpty(itemName) || (itemName != "Gunpowder" && itemName != "Armor"))
        {
            SetActiveGlow(false);
            return;
        }

        // Highlight reflects the current toggle state on the controller.
        bool isActive = false;
        if (itemName == "Gunpowder")
            isActive = (CanvasController != null && CanvasController.isGunpowder);
        else if (itemName == "Armor")
            isActive = (CanvasController != null && CanvasController.isArmor);

        SetActiveGlow(isActive);
    }

    /// <summary>
    /// Finds or creates a child named ActiveGlow and shows or hides it together with an Outline on
    /// the slot.
    /// </summary>
    private void SetActiveGlow(bool active)
    {
        Transform glow = transform.Find("ActiveGlow");
        if (active)
        {
            if (glow == null)
            {
                GameObject go = new GameObject("ActiveGlow", typeof(RectTransform), typeof(Image));
                go.transform.SetParent(transform, false);
                // As first sibling it renders behind the slot's other children, such as the count
                // and timer labels.
                go.transform.SetAsFirstSibling();
                // Stretch to fill the whole slot
                RectTransform rt = go.GetComponent<RectTransform>();
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.sizeDelta = Vector2.zero;
                Image img = go.GetComponent<Image>();
                img.sprite = GetWhiteSprite();
                // A 14% alpha green that is not a raycast target, so it tints the slot without
                // blocking clicks or drops.
                img.color = new Color(0.15f, 1f, 0.35f, 0.14f);
                img.raycastTarget = false;
                glow = go.transform;
            }
            glow.gameObject.SetActive(true);

            // Icon-only outline — never recolor TMP text (leave its color as-is)
            if (_activeOutline == null) _activeOutline = GetComponent<Outline>();
            if (_activeOutline == null) _activeOutline = gameObject.AddComponent<Outline>();
            _activeOutline.effectColor = new Color(0.10f, 1f, 0.35f, 0.95f);
            _activeOutline.effectDistance = new UnityEngine.Vector2(1.5f, -1.5f);
            _activeOutline.enabled = true;
            // The icon is forced opaque only when a sprite exists.
            if (targetImage != null && targetImage.sprite != null)
            {
                targetImage.enabled = true;
                targetImage.color = Color.white;
            }
        }
        else
        {
            if (glow != null) glow.gameObject.SetActive(false);
            if (_activeOutline != null) _activeOutline.enabled = false;
            if (targetImage != null)
            {
                targetImage.enabled = true;
                // The off state restores the normal rule: opaque when both sprite and name are
                // set, transparent otherwise.
                targetImage.color = (targetImage.sprite != null && !string.IsNullOrEmpty(itemName)) ? Color.white : Color.clear;
            }
        }
    }

    #region Drag & Drop (drag/drop the slot's OWN payload)
    //
    // Payload is whatever ability/toggle this slot is bound to, NOT an inventory item.
    //
    // Clicks still invoke exactly as before. Dragging just changes WHICH slot a given ability
    // is bound to, leaving the other slot EMPTY rather than cloning it there too (no duplicate).
    //

    public void ClearSlot()
    {
        // Empties the payload by resetting fields, hiding the glow and pie, deleting the saved
        // pref, removing forwarding and blanking the labels; the Image stays raycastable for later
        // drops.
        itemName = "";
        invokeButton = null;
        invokeButtonItemCount = null;
        invokeButtonTimer = null;
        hasTimerItem = false;
        SetActiveGlow(false);

        if (Key != KeyCode.None)
        {
            // With the pref removed, the next Awake restores nothing for this Key.
            PlayerPrefs.DeleteKey(Key.ToString());
            PlayerPrefs.Save();
        }

        if (targetImage != null)
        {
            targetImage.sprite = null;
            targetImage.color = Color.clear;
            targetImage.enabled = true;
            targetImage.raycastTarget = true;
        }

        if (targetButton != null)
        {
            // With its listeners gone, a click on the empty slot does nothing.
            targetButton.onClick.RemoveAllListeners();
        }

        if (itemCount != null)
        {
            itemCount.text = "";
        }
        if (TimerTMP != null)
        {
            TimerTMP.text = "";
        }
        if (CooldownImage != null)
        {
            CooldownImage.gameObject.SetActive(false);
        }
    }

    // ── item slot drag / drop (payload moves between toolbar/combat slots) ───

    /// <summary>
    /// UI configuration mode active and this slot belongs to a movable panel → drag the panel instead of the item.
    /// Checks the assigned CanvasController first, then CanvasController.Instance.
    /// </summary>
    private MovableUIObject GetConfigDragTarget()
    {
        // Uses the assigned controller's flag first, then falls back to the static Instance when
        // the field is null or its flag is off.
        bool cfg = CanvasController != null && CanvasController.SettingsConfiguration_bool;
        // The field shares its type's name, so CanvasController.Instance here binds to the type's
        // static member and works even when the field is null.
        if (!cfg && CanvasController.Instance != null)
            cfg = CanvasController.Instance.SettingsConfiguration_bool;
        if (!cfg) return null;

        MovableUIObject mov = GetComponentInParent<MovableUIObject>();
        // Returns a panel only when one exists above the slot and reports its config drag as
        // active; otherwise item dragging goes ahead.
        if (mov == null || !mov.IsConfigDragActive()) return null;
        return mov;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // In config mode the whole panel moves and no item drag starts.
        MovableUIObject configTarget = GetConfigDragTarget();
        if (configTarget != null) { configTarget.OnBeginDrag(eventData); return; }
        // An empty or icon-less slot starts no drag; _dragIconGO stays null, so OnDrag does
        // nothing.
        if (string.IsNullOrEmpty(itemName) || targetImage == null || targetImage.sprite == null) return;

        Canvas canvas = GetComponentInParent<Canvas>();
        Canvas rootCanvas = canvas != null ? canvas.rootCanvas : null;
        // The ghost goes under the root canvas rather than the slot's own panel, or under the
        // hierarchy root if there is no canvas.
        Transform dragParent = rootCanvas != null ? rootCanvas.transform : transform.root;

        _dragIconGO = new GameObject("DraggedItemIcon", typeof(RectTransform),
                                      typeof(CanvasRenderer), typeof(Image), typeof(CanvasGroup));
        _dragIconGO.transform.SetParent(dragParent, worldPositionStays: true);
        // As last sibling it draws above the rest of that canvas.
        _dragIconGO.transform.SetAsLastSibling();

        RectTransform rt = _dragIconGO.GetComponent<RectTransform>();
        // Fixed at 40x40, with aspect preserved and 85% opacity.
        rt.sizeDelta = new Vector2(40f, 40f);

        Image img = _dragIconGO.GetComponent<Image>();
        img.sprite = targetImage.sprite;
        img.preserveAspect = true;
        img.raycastTarget = false;
        img.color = new Color(1f, 1f, 1f, 0.85f);

        CanvasGroup cg = _dragIconGO.GetComponent<CanvasGroup>();
        // Both the Image and the CanvasGroup ignore raycasts, so the pointer finds the object
        // under the ghost and drops reach the slot beneath it.
        cg.blocksRaycasts = false;
        cg.alpha = 0.85f;

        // Uses the screen-space mouse position; OnDrag repeats this each move.
        _dragIconGO.transform.position = Input.mousePosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        MovableUIObject configTarget = GetConfigDragTarget();
        if (configTarget != null) { configTarget.OnDrag(eventData); return; }
        // No ghost means the drag began on an empty slot.
        if (_dragIconGO == null) return;
        _dragIconGO.transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        MovableUIObject configTarget = GetConfigDragTarget();
        if (configTarget != null) { configTarget.OnEndDrag(eventData); return; }
        if (_dragIconGO != null)
        {
            Destroy(_dragIconGO);
            _dragIconGO = null;
        }

        // Releasing over nothing, or over an object with no ItemSlot or TradeSlotDropTarget among
        // its parents, clears this slot, so dragging an icon off the bar removes it.
        if (eventData.pointerEnter == null ||
            (eventData.pointerEnter.GetComponentInParent<ItemSlot>() == null &&
             eventData.pointerEnter.GetComponentInParent<LeagueOfSea.Trade.TradeSlotDropTarget>() == null))
        {
            ClearSlot();
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        // pointerDrag is the object where the drag began; null means nothing is being carried.
        GameObject dragged = eventData.pointerDrag;
        if (dragged == null) return;

        ItemSlot otherSlot = dragged.GetComponent<ItemSlot>();
        if (otherSlot != null && otherSlot != this)
        {
            // The source payload is copied before any SetItem call, because SetItem overwrites it
            // on either slot.
            string tmpName = otherSlot.itemName;
            Button tmpInvoke = otherSlot.invokeButton;
            Sprite tmpSprite = otherSlot.targetImage != null ? otherSlot.targetImage.sprite : null;
            bool tmpHasTimer = otherSlot.hasTimerItem;

            // An empty source carries nothing, so the drop is ignored.
            if (string.IsNullOrEmpty(tmpName)) return;

            // To an occupied slot → SWAP the two payloads.
            if (!string.IsNullOrEmpty(itemName))
            {
                // Saves this slot's payload first. If this slot holds Rocket and the source holds
                // Armor, this slot becomes Armor and the source becomes Rocket.
                string tempName = itemName;
                Button tempInvoke = invokeButton;
                Sprite tempSprite = targetImage != null ? targetImage.sprite : null;
                bool tempHasTimer = hasTimerItem;

                SetItem(tmpName, tmpInvoke, tmpSprite, tmpHasTimer);
                otherSlot.SetItem(tempName, tempInvoke, tempSprite, tempHasTimer);
            }
            else
            {
                // To an EMPTY slot → MOVE: put it here, clear the source (no
                // clone left behind). Matches how item/skill slots behave.
                SetItem(tmpName, tmpInvoke, tmpSprite, tmpHasTimer);
                // ClearSlot also deletes the source's saved pref, so only this slot's Key keeps
                // the name.
                otherSlot.ClearSlot();
            }
            return;
        }

        // Otherwise the source must be a Button on the dragged object or one of its parents;
        // without one the drop is ignored.
        Button srcButton = dragged.GetComponent<Button>();
        if (srcButton == null) srcButton = dragged.GetComponentInParent<Button>();
        if (srcButton == null) return;

        // ItemName supplies the name and timer flag; without it the slot binds the button with an
        // empty name.
        ItemName srcItem = srcButton.GetComponent<ItemName>();

        // Fall back to the dragger's own sprite when the button has no icon Image.
        Image srcImg = srcButton.GetComponent<Image>();
        Sprite iconSprite = srcImg != null ? srcImg.sprite : null;
        if (iconSprite == null)
        {
            ItemDragger draggerIcon = dragged.GetComponent<ItemDragger>();
            if (draggerIcon != null) iconSprite = draggerIcon.GetMySprite();
        }

        string name = srcItem != null ? srcItem.Name : "";
        bool hasTimer = srcItem != null && srcItem.HasTimerItem;

        // The source button stays where it is; unlike a slot-to-slot move, nothing at the source
        // is cleared.
        SetItem(name, srcButton, iconSprite, hasTimer);
    }

    #endregion

    /// <summary>
    /// Each frame it pauses while any input field has focus. Otherwise it late-binds the source
    /// button, keeps the icon, glow, count and pie in sync, then checks the hotkey.
    /// </summary>
    void Update()
    {
        // Headless server build has no UI bindings — every path
        // below dereferences UI fields that Awake() skipped (enabled=false).
        if (Application.isBatchMode) return;
        // A focused field in CanvasController.Inputfields skips the whole frame, so typing a bound
        // key does not fire the slot and the visuals pause until focus leaves.
        bool isInputFieldFocused = false;
        if (CanvasController != null && CanvasController.Inputfields != null && CanvasController.Inputfields.inputFields != null)
        {
            foreach (var inputField in CanvasController.Inputfields.inputFields)
            {
                if (inputField != null && inputField.isFocused)
                {
                    isInputFieldFocused = true;
                }
            }
        }

        if (isInputFieldFocused)
        {
            return;
        }

        // Late-bind the ability button once the slot buttons are available
        if (!string.IsNullOrEmpty(itemName) && invokeButton == null && CanvasController != null && CanvasController.SlotButtons != null)
        {
            // Retried every frame until a SlotButtons entry named itemName appears; this is how a
            // name restored in Awake gets its button and icon.
            RebindInvokeButton();
            if (invokeButton != null)
            {
                Image srcIcon = invokeButton.gameObject.GetComponent<Image>();
                if (srcIcon != null && targetImage != null)
                {
                    targetImage.sprite = srcIcon.sprite;
                    targetImage.enabled = true;
                    targetImage.color = Color.white;
                }
                // Sets the timer flag and label from the source button's metadata, as SetItem
                // does.
                ItemName metadata = invokeButton.GetComponent<ItemName>();
                if (metadata != null)
                {
                    hasTimerItem = metadata.HasTimerItem;
                    if (hasTimerItem && invokeButton.transform.childCount > 2)
                    {
                        invokeButtonTimer = invokeButton.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
                    }
                }
                invokeButtonItemCount = invokeButton.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        if (targetImage != null)
        {
            targetImage.enabled = true;
            // Follows the same visibility rule as Awake: transparent unless both a name and a
            // sprite are present.
            if (string.IsNullOrEmpty(itemName) || targetImage.sprite == null)
            {
                if (targetImage.color != Color.clear)
                    targetImage.color = Color.clear;
            }
            else
            {
                if (targetImage.color != Color.white)
                    targetImage.color = Color.white;
            }
        }

        // Runs every frame so the glow follows isGunpowder and isArmor when they change elsewhere.
        UpdateActiveHighlight();

        if (invokeButton != null)
        {
            if (invokeButtonItemCount != null && itemCount != null)
            {
                // Follow source-button count (e.g. Armor "1" could change); sync every frame while slot is bound
                itemCount.text = invokeButtonItemCount.text;
            }

            // Cooldown pie — Rocket / SpeedStone read their cooldowns from AttackSystem;
            // other timed items parse the source button's timer label.
            if (hasTimerItem && CooldownImage != null)
            {
                // Remaining starts at 0, so a timed item with no readable source keeps the pie
                // hidden.
                float remaining = 0f;
                // Duration is 10 seconds for every source, so the fill is remaining/10. For
                // example, 4 seconds left fills 0.4 of the circle, and 15 seconds clamps to a full
                // circle.
                float duration = 10f;

                // The AttackSystem supplies the Rocket and SpeedStone cooldowns; other timed items
                // fall through to parsing the label.
                AttackSystem atk = CanvasController != null ? CanvasController.EnsureAttackSystem() : null;

                if (itemName == "Rocket" && atk != null)
                {
                    remaining = (float)atk._rocketCooldown;
                    duration = 10f;
                }
                else if (itemName == "SpeedStone" && atk != null && atk.PlayerMovementController != null)
                {
                    remaining = (float)atk.PlayerMovementController.speedUpCooldownTimer;
                    duration = 10f;
                }
                else if (invokeButtonTimer != null && float.TryParse(invokeButtonTimer.text, out float parsed))
                {
                    // Reached only when the label parses as a float; any other text leaves
                    // remaining at 0.
                    remaining = parsed;
                    duration = 10f;
                }

                if (remaining > 0f)
                {
                    CooldownImage.gameObject.SetActive(true);
                    // The fill settings are applied again each time the pie is shown.
                    CooldownImage.type = Image.Type.Filled;
                    CooldownImage.fillMethod = Image.FillMethod.Radial360;
                    CooldownImage.fillOrigin = (int)Image.Origin360.Top;
                    CooldownImage.fillClockwise = false;
                    CooldownImage.fillAmount = Mathf.Clamp01(remaining / duration);

                    // The radial pie shows the countdown; keep TimerTMP empty.
                    if (TimerTMP != null) TimerTMP.text = "";
                }
                else
                {
                    // At zero or below the pie is hidden; TimerTMP is cleared in both branches.
                    CooldownImage.gameObject.SetActive(false);
                    if (TimerTMP != null) TimerTMP.text = "";
                }
            }
        }

        // Keyboard shortcuts are desktop only.
        if (Application.isMobilePlatform) return;

        // The hotkey fires only on desktop, only with no input field focused, and only once
        // invokeButton is bound.
        if (Input.GetKeyDown(Key) && invokeButton != null)
        {
            invokeButton.onClick.Invoke();
        }
    }
}
