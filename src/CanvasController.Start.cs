/*
 * Sets up the in-game canvas on a client's start. It seeds default preferences and key bindings,
 * then loads the stored settings into toggle flags and their UI. It then rewires the bottom-bar
 * action slots at runtime and routes their clicks to the local player's AttackSystem. Start runs
 * these steps in a fixed order: settings and key bindings first, then the setup helpers, most of
 * them wrapped so an exception only logs a warning, then camera sizing, menu locks and slot
 * rewiring. SetupSeizeButtonRuntime calls SetupSlotAction once per slot, and each call writes the
 * Button and Image it finds or builds into shared fields such as FireButton and RepairImage2. The
 * UI action methods get their target through EnsureAttackSystem, which caches what it finds in
 * PAttackSystemC and Player.
 */
using System;
using System.Linq;
using TMPro;
using Cinemachine;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public partial class CanvasController
{
    /// <summary>
    /// Writes a default key name for each of the ten binding keys, but only when that key is
    /// missing, so a stored user choice is never overwritten. It then parses every stored name into
    /// its KeyCode field.
    /// </summary>
    public void KeyBindingsSetter()
    {
        if (!PlayerPrefs.HasKey("KeyFire"))
        {
            PlayerPrefs.SetString("KeyFire", "F");
        }
        if (!PlayerPrefs.HasKey("KeyStopFire"))
        {
            PlayerPrefs.SetString("KeyStopFire", "E");
        }
        if (!PlayerPrefs.HasKey("KeySeize"))
        {
            PlayerPrefs.SetString("KeySeize", "Q");
        }

        if (!PlayerPrefs.HasKey("KeyRepair"))
        {
            PlayerPrefs.SetString("KeyRepair", "R");
        }
        if (!PlayerPrefs.HasKey("KeyCenter"))
        {
            PlayerPrefs.SetString("KeyCenter", "Space");
        }
        if (!PlayerPrefs.HasKey("KeyGunpowder"))
        {
            PlayerPrefs.SetString("KeyGunpowder", "K");
        }
        if (!PlayerPrefs.HasKey("KeyArmor"))
        {
            PlayerPrefs.SetString("KeyArmor", "J");
        }
        if (!PlayerPrefs.HasKey("KeySpeed"))
        {
            PlayerPrefs.SetString("KeySpeed", "V");
        }
        if (!PlayerPrefs.HasKey("KeyRocket"))
        {
            PlayerPrefs.SetString("KeyRocket", "G");
        }
        if (!PlayerPrefs.HasKey("KeyJump"))
        {
            PlayerPrefs.SetString("KeyJump", "C");
        }
        // Each parse has its own try block. Enum.Parse throws when a name is not a KeyCode member,
        // and the empty catch then leaves that one field at its previous value while the other
        // bindings still load. Each stored string is passed through FirstLetterUpper before
        // parsing; the default "Space", for example, maps to KeyCode.Space.
        try{
            KeyFire = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyFire")));
        }catch{}
        try{
            KeyStopFire = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyStopFire")));
        }catch{}
        try{
            KeySeize = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeySeize")));
        }catch{}
        try{
            KeyRepair = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyRepair")));
        }catch{}
        try{
            KeyCenter = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyCenter")));
        }catch{}
        try{
            KeyGunpowder = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyGunpowder")));
        }catch{}
        try{
            KeyArmor = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyArmor")));
        }catch{}
        try{
            KeySpeed = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeySpeed")));
        }catch{}
        try{
            KeyRocket = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyRocket")));
        }catch{}
        try{
            KeyJump = (KeyCode)Enum.Parse(typeof(KeyCode), FirstLetterUpper(PlayerPrefs.GetString("KeyJump")));
        }catch{}
    }

    /// <summary>
    /// Deleting the ten keys makes the following KeyBindingsSetter call write the defaults again,
    /// so every binding returns to its default value. Save persists the deletions before that
    /// happens.
    /// </summary>
    public void ResetKeyBindings()
    {
        PlayerPrefs.DeleteKey("KeyFire");
        PlayerPrefs.DeleteKey("KeyStopFire");
        PlayerPrefs.DeleteKey("KeySeize");
        PlayerPrefs.DeleteKey("KeyRepair");
        PlayerPrefs.DeleteKey("KeyCenter");
        PlayerPrefs.DeleteKey("KeyGunpowder");
        PlayerPrefs.DeleteKey("KeyArmor");
        PlayerPrefs.DeleteKey("KeySpeed");
        PlayerPrefs.DeleteKey("KeyRocket");
        PlayerPrefs.DeleteKey("KeyJump");
        PlayerPrefs.Save();
        KeyBindingsSetter();
        // FindObjectsByType with no inactive flag returns only active KeyPrefSetter objects. Each
        // of them is told to reset after the bindings have been rewritten.
        foreach (KeyPrefSetter keyPrefSetter in UnityEngine.Object.FindObjectsByType<KeyPrefSetter>(FindObjectsSortMode.None))
        {
            keyPrefSetter.ResetSetter();
        }
    }

    public void Start()
    {
        // Batch mode means the player runs without graphics, so none of the canvas setup below
        // runs there.
        if (Application.isBatchMode)
        {
            return;
        }
        // Creates a PirateMapArena holder object only when none exists in the scene, so repeated
        // starts do not stack controllers.
        if (FindFirstObjectByType<PirateMapArena>() == null)
        {
            new GameObject("PirateMapArenaController").AddComponent<PirateMapArena>();
        }
        // JumpButton defaults to 1 here, before it is read further down to set
        // SettingsExtraMap_bool. A fresh profile therefore starts with that toggle on.
        if(PlayerPrefs.HasKey("JumpButton") == false)
        {
            PlayerPrefs.SetInt("JumpButton", 1);
        }
        SettingsSetter();
        KeyBindingsSetter();
        UISettingsCorners1GO.SetActive(false);
        UISettingsCorners2GO.SetActive(false);
        UISettingsCorners3GO.SetActive(false);
        UISettingsCorners4GO.SetActive(false);
        // With vSyncCount set to 1, frame pacing follows the display's vSync. Mobile builds switch
        // the target frame rate to 60 just below.
        Application.targetFrameRate = 0;
        QualitySettings.vSyncCount = 1;
        if(Application.isMobilePlatform)
        {
            Application.targetFrameRate = 60;
            // A missing MobileUI key reads as 0, so the mobile bars and joystick stay hidden until
            // the setting is saved as 1.
            if(PlayerPrefs.GetInt("MobileUI") == 1)
            {
                BarsAndroid.SetActive(true);
                AndroidControlsJoystick.gameObject.SetActive(true);
            }
            else
            {
                BarsAndroid.SetActive(false);
                AndroidControlsJoystick.gameObject.SetActive(false);
            }
        }
        // The toggles below all follow one pattern: a stored int of 1 means on, and the toggle
        // button's active state mirrors the flag. A missing key reads as 0, meaning off, unless a
        // default is passed, as with Sounds and VisualEffects.
        SettingsFpsLockVSync_bool = PlayerPrefs.GetInt("FpsLockVSync") == 1;
        UISettingsFpsLockVSyncButtonGO.SetActive(SettingsFpsLockVSync_bool);
        // The quality level is forced to index 0 on every start, whatever was stored.
        QualitySettings.SetQualityLevel(0);
        SettingsFpsCounter_bool = PlayerPrefs.GetInt("FpsCounter") == 1;
        UISettingsFpsCounterButtonGO.SetActive(SettingsFpsCounter_bool);
        UISettingsFpsCounterGO.SetActive(SettingsFpsCounter_bool);
        // On mobile, auto-fire is always off and its button hidden, whatever the stored AutoFire
        // value is.
        if(!Application.isMobilePlatform)
        {
            SettingsAutoFire_bool = PlayerPrefs.GetInt("AutoFire") == 1;
            UISettingsAutoFireButtonGO.SetActive(SettingsAutoFire_bool);
        }
        else
        {
            SettingsAutoFire_bool = false;
            UISettingsAutoFireButtonGO.SetActive(false);
        }
        SettingsMiniQuest_bool = PlayerPrefs.GetInt("MiniQuest") == 1;
        UISettingsMiniQuestButtonGO.SetActive(SettingsMiniQuest_bool);
        // The extra-map flag is read from the JumpButton key, which was defaulted to 1 above.
        SettingsExtraMap_bool = PlayerPrefs.GetInt("JumpButton") == 1;
        UISettingsExtraMapButtonGO.SetActive(SettingsExtraMap_bool);
        SettingsSounds_bool = PlayerPrefs.GetInt("Sounds", 1) == 1;
        UISettingsSoundsButtonGO.SetActive(SettingsSounds_bool);
        // Muting works through the global AudioListener volume, so every sound in the scene
        // follows this one setting.
        if(SettingsSounds_bool)
            AudioListener.volume = 1;
        else
            AudioListener.volume = 0;

        SettingsVisualEffects_bool = PlayerPrefs.GetInt("VisualEffects", 1) == 1;
        VisualEffectsEnabled = SettingsVisualEffects_bool;
        // Each setup helper is wrapped so that a thrown exception becomes a warning and the rest
        // of Start still runs.
        try
        {
            SetupVisualEffectsSettingUI();
        }
        catch (Exception e)
        {
            Debug.LogWarning("SetupVisualEffectsSettingUI error: " + e);
        }

        SettingsAutoDeclineTrade_bool = PlayerPrefs.GetInt("AutoDeclineTrade", 0) == 1;
        try
        {
            SetupAutoDeclineTradeSettingUI();
        }
        catch (Exception e)
        {
            Debug.LogWarning("SetupAutoDeclineTradeSettingUI error: " + e);
        }

        try
        {
            SetupLanguageSettingUI();
        }
        catch (Exception e)
        {
            Debug.LogWarning("SetupLanguageSettingUI error: " + e);
        }

        SubscribeLanguageEvents();

        try { SetupHudScaleSettingUI(); }
        catch (Exception e) { Debug.LogWarning("SetupHudScaleSettingUI error: " + e); }

        // Missing camera keys read as 0. These values are assigned before the layout fix and the
        // CameraWidthChanged and CameraHeightChanged calls below, so those calls use the stored
        // choices.
        CameraWidthDropdown.value = PlayerPrefs.GetInt("CameraWidth");
        CameraHeightDropdown.value = PlayerPrefs.GetInt("CameraHeight");
        try { FixMinimapAndResponsiveLayout(); }
        catch (Exception e) { Debug.LogWarning("FixMinimapAndResponsiveLayout error: " + e); }
    
        // CameraSize defaults to 0.1. The stored value drives both the slider and the main
        // camera's orthographic size directly.
        if(!PlayerPrefs.HasKey("CameraSize"))
        {
            PlayerPrefs.SetFloat("CameraSize", 0.1f);
        }
        float cameraSize = PlayerPrefs.GetFloat("CameraSize");
        CameraSizeSlider2.value = cameraSize;
        CameraMain.orthographicSize = cameraSize;

        // ToList copies the dictionary's current values, so features added to DesignFeaturesDict
        // later do not appear in this list.
        DesignFeaturesList = DesignController.DesignFeaturesDict.Values.ToList();

        // Invoke finds the method by its name string after 2 seconds, so renaming
        // CloseDamageInfoUIs would silently stop this call.
        Invoke("CloseDamageInfoUIs", 2);

        CameraWidthChanged();
        CameraHeightChanged();

        ConfigureCountTMP(CurrentCannonTMP);
        ConfigureCountTMP(CurrentCannonTMP2);
        ConfigureCountTMP(CurrentHarpoonTMP);
        ConfigureCountTMP(CurrentHarpoonTMP2);

        // GameObject.Find matches only active objects by name, and every step down the hierarchy
        // is null-checked, so a missing bar or slot group just skips this block.
        GameObject bottomBar = GameObject.Find("Bottom (1)");
        if(bottomBar != null)
        {
            Transform bottomSlots = bottomBar.transform.Find("BottomSlots");
            if(bottomSlots != null)
            {
                Transform blackKeyboardImage = bottomSlots.Find("Image (1)");
                if(blackKeyboardImage != null)
                {
                    // Turning raycastTarget off keeps this image from swallowing clicks meant for
                    // the slots. SetAsLastSibling makes it draw above its siblings.
                    Image blackKeyboardGraphic = blackKeyboardImage.GetComponent<Image>();
                    if(blackKeyboardGraphic != null)
                        blackKeyboardGraphic.raycastTarget = false;
                    blackKeyboardImage.SetAsLastSibling();
                }

                Transform slotTop = bottomSlots.Find("SlotTop");
                if(slotTop != null)
                {
                    // Passing true includes inactive children. Only texts named ItemCount get the
                    // count formatting.
                    foreach(TextMeshProUGUI text in slotTop.GetComponentsInChildren<TextMeshProUGUI>(true))
                    {
                        if(text.gameObject.name == "ItemCount")
                            ConfigureCountTMP(text);
                    }
                }
            }
        }

        // For each menu saved as locked, the lock flag is set before the matching Open call, so
        // the menu reopens already locked.
        if(PlayerPrefs.GetInt("CannonMenuLocked") == 1)
        {
            CannonMenuLocked = true;
            OpenCannonMenu();
        }
        if(PlayerPrefs.GetInt("HarpoonMenuLocked") == 1)
        {
            HarpoonMenuLocked = true;
            OpenHarpoonMenu();
        }
        if(PlayerPrefs.GetInt("ItemMenuLocked") == 1)
        {
            ItemMenuLocked = true;
            OpenItemMenu();
        }
        SetupSeizeButtonRuntime();
        SetupItemMenuPirateTicket();
        SetupItemMenuTradeItem();
        SetupMarketPirateTicket();
        SetupMarketTradeItem();
        InitializeMarketAmountPlaceholders();
        RefreshAllInGameLocalizedTexts();
        ApplyHudElementsScale(PlayerPrefs.GetFloat("HudElementsScale", 1.0f));
        SeaMapEnhancer.EnsureCreated();
    }

    /// <summary>
    /// The whole body sits in one try block, so an exception logs only its message and skips every
    /// step after it.
    /// </summary>
    public void SetupSeizeButtonRuntime()
    {
        try
        {
            GameObject bottomBar = GameObject.Find("Bottom (1)");

            if(bottomBar != null)
            {
                Transform bottomSlots = bottomBar.transform.Find("BottomSlots/SlotBottom");

                if(bottomSlots != null)
                {
                    // Slots 1, 2 and 3 are bound to fire, stop fire and seize. Each lambda calls
                    // the parameterless UI method, which supplies the key that the keyed overload
                    // expects.
                    SetupSlotAction(bottomSlots, 1, "UI/Fire", ref FireImage2, ref FireButton2, () =>
                    {
                        UIFire();
                    });

                    SetupSlotAction(bottomSlots, 2, "UI/StopF", ref FireStopImage2, ref FireStopButton2, () =>
                    {
                        UIFireStop();
                    });

                    SetupSlotAction(bottomSlots, 3, "UI/Seize", ref SeizeImage, ref SeizeButton, () =>
                    {
                        UISeize();
                    });

                    SeizeColor2();

                    // The repair slot is the seventh child by index when there are at least seven
                    // children, and otherwise the child named "Slot (7)". All of its children are
                    // destroyed from last to first; Destroy takes effect at the end of the frame.
                    Transform repairSlot = bottomSlots.childCount >= 7 ? bottomSlots.GetChild(6) : bottomSlots.Find("Slot (7)");

                    if(repairSlot != null)
                    {
                        for(int i = repairSlot.childCount - 1; i >= 0; i--)
                        {
                            Destroy(repairSlot.GetChild(i).gameObject);
                        }
                    }

                    // Repair is wired to slot index 10, not to the seventh slot that was just
                    // emptied.
                    SetupSlotAction(bottomSlots, 10, "UI/Repair", ref RepairImage2, ref RepairButton2, () =>
                    {
                        UIRepair();
                    });

                    // If slot 10 was not found, SetupSlotAction leaves RepairButton2 unchanged,
                    // and this line copies whatever RepairButton2 held before.
                    RepairButton = RepairButton2;

                    Transform bottomSlotTop = bottomBar.transform.Find("BottomSlots/SlotTop");
                    if(bottomSlotTop != null)
                    {
                        // On the top bar's Slot10, an existing Btn_Repair child is destroyed and
                        // the slot Button's runtime listeners are removed. Persistent listeners
                        // set in the inspector are not affected by RemoveAllListeners.
                        Transform topRepairSlot = bottomSlotTop.Find("Slot10");
                        if(topRepairSlot != null)
                        {
                            Transform oldRuntimeTopRepair = topRepairSlot.Find("Btn_Repair");
                            if(oldRuntimeTopRepair != null)
                                Destroy(oldRuntimeTopRepair.gameObject);

                            Button existingTopRepairButton = topRepairSlot.GetComponent<Button>();
                            if(existingTopRepairButton != null)
                            {
                                existingTopRepairButton.onClick.RemoveAllListeners();
                            }
                        }
                    }
                }
            }

            if(SettingsGO != null)
            {
                // The Seize row is looked up under a "Settings" child first and directly under
                // SettingsGO otherwise. It is made active and bound to the KeySeize preference,
                // and its image gets the Seize sprite only when it has no sprite yet.
                Transform settingsRoot = SettingsGO.transform.Find("Settings");
                Transform settingsSeize = settingsRoot != null ? settingsRoot.Find("Seize") : SettingsGO.transform.Find("Seize");

                if(settingsSeize != null)
                {
                    settingsSeize.gameObject.SetActive(true);

                    KeyPrefSetter keyPref = settingsSeize.GetComponentInChildren<KeyPrefSetter>(true);
                    if(keyPref != null)
                        keyPref.Name = "KeySeize";

                    var image = settingsSeize.Find("Image")?.GetComponent<UnityEngine.UI.Image>();
                    if(image != null && image.sprite == null)
                    {
                        Sprite sprite = Resources.Load<Sprite>("UI/Seize");
                        if(sprite != null)
                        {
                            image.sprite = sprite;
                            image.color = Color.white;
                        }
                    }
                }
            }
        }
        catch(Exception ex)
        {
            Debug.LogWarning("[CanvasController] SetupActionButtonsRuntime: " + ex.Message);
        }
    }

    /// <summary>
    /// Finds the slot for slotIndex, makes both the slot and its action image clickable, loads the
    /// sprite and attaches action. It returns the image and button through the ref parameters and
    /// also mirrors them into the matching fields for indexes 1, 2, 3 and 10. If no slot matches,
    /// the method returns early and the ref targets keep their old values.
    /// </summary>
    private void SetupSlotAction(Transform parent, int slotIndex, string spritePath, ref Image targetImage, ref Button targetButton, UnityEngine.Events.UnityAction action)
    {
        try
        {
            Transform slot = null;
            // Searches inside MaskContainer/SlidingContent when that child exists, and directly
            // under parent otherwise.
            Transform slotParent = parent.Find("MaskContainer/SlidingContent") ?? parent;

            // The names are tried in order and the first match wins. For slotIndex 3 the order is
            // "Slot3", "Slot (3)", "Slot 3", "Slot (2)", "Slot 2"; for slotIndex 1 the last two
            // entries are both "Slot".
            string[] possibleNames = new string[]
            {
                "Slot" + slotIndex,
                "Slot (" + slotIndex + ")",
                "Slot " + slotIndex,
                slotIndex == 1 ? "Slot" : "Slot (" + (slotIndex - 1) + ")",
                slotIndex == 1 ? "Slot" : "Slot " + (slotIndex - 1)
            };

            foreach(string possibleName in possibleNames)
            {
                slot = slotParent.Find(possibleName);
                if(slot != null) break;
            }

            // If no exact name matched, this scan compares the first two name forms ignoring case,
            // for example "slot3" or "SLOT 3".
            if(slot == null)
            {
                for(int i = 0; i < slotParent.childCount; i++)
                {
                    Transform child = slotParent.GetChild(i);
                    if(child.name.Equals("Slot" + slotIndex, StringComparison.OrdinalIgnoreCase) ||
                       child.name.Equals("Slot " + slotIndex, StringComparison.OrdinalIgnoreCase))
                    {
                        slot = child;
                        break;
                    }
                }
            }

            if(slot == null) return;

            Image existingImage = slot.GetComponent<Image>();
            if(existingImage != null)
            {
                existingImage.raycastTarget = true;
            }

            // The slot itself also gets a Button if it has none. Its runtime listeners are
            // replaced with action.
            Button button = slot.GetComponent<Button>();
            if(button == null)
            {
                button = slot.gameObject.AddComponent<Button>();
            }
            button.onClick.RemoveAllListeners();
            if(action != null)
                button.onClick.AddListener(action);

            // The action image is searched for as "ActionImage", then under a per-index name, then
            // as the first child that is not an overlay such as CooldownImage, KeyBadge or
            // ItemCount.
            Transform actionImage = slot.Find("ActionImage");

            if(actionImage == null)
            {
                if(slotIndex == 1) actionImage = slot.Find("Btn_Fire");
                else if(slotIndex == 2) actionImage = slot.Find("Btn_CancelFire");
                else if(slotIndex == 3) actionImage = slot.Find("Btn_Seize") ?? slot.Find("Image");
                else if(slotIndex == 10) actionImage = slot.Find("Btn_Repair");
                if(actionImage == null)
                {
                    for(int i = 0; i < slot.childCount; i++)
                    {
                        Transform child = slot.GetChild(i);
                        if(child.name != "CooldownImage" && child.name != "KeyBadge" && child.name != "ItemCount" && child.name != "TimerTMP" && child.name != "Text" && child.name != "KeyINP")
                        {
                            actionImage = child;
                            break;
                        }
                    }
                }
            }

            // When nothing is found, a new child is created with Image and Button and stretched to
            // fill the slot. It is named after the index, for example Btn_Seize for index 3.
            if(actionImage == null)
            {
                GameObject imageObj = new GameObject(slotIndex == 10 ? "Btn_Repair" : slotIndex == 3 ? "Btn_Seize" : slotIndex == 2 ? "Btn_CancelFire" : slotIndex == 1 ? "Btn_Fire" : "ActionImage", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
                imageObj.transform.SetParent(slot, false);
                imageObj.layer = slot.gameObject.layer;

                RectTransform imageRect = imageObj.GetComponent<RectTransform>();
                imageRect.anchorMin = Vector2.zero;
                imageRect.anchorMax = Vector2.one;
                imageRect.offsetMin = Vector2.zero;
                imageRect.offsetMax = Vector2.zero;
                imageRect.anchoredPosition = Vector2.zero;
                imageRect.localScale = Vector3.one;

                actionImage = imageObj.transform;
            }

            Image renderedImage = actionImage.GetComponent<Image>();
            if(renderedImage == null)
            {
                renderedImage = actionImage.gameObject.AddComponent<Image>();
            }

            renderedImage.preserveAspect = true;
            renderedImage.raycastTarget = true;

            // If the sprite path fails to load, the image keeps its current sprite.
            Sprite sprite = Resources.Load<Sprite>(spritePath);
            if(sprite != null)
            {
                renderedImage.sprite = sprite;
            }

            targetImage = renderedImage;

            Button runtimeButton = actionImage.GetComponent<Button>();
            if(runtimeButton == null)
            {
                runtimeButton = actionImage.gameObject.AddComponent<Button>();
            }

            runtimeButton.targetGraphic = renderedImage;

            // Both buttons have their runtime listeners cleared, and action is re-added only when
            // a button has no persistent inspector listeners. This overrides the unconditional add
            // above: a slot button with persistent listeners ends with no runtime listener.
            if(action != null)
            {
                runtimeButton.onClick.RemoveAllListeners();
                if(runtimeButton.onClick.GetPersistentEventCount() == 0)
                    runtimeButton.onClick.AddListener(action);

                if(button != null)
                {
                    button.onClick.RemoveAllListeners();
                    if(button.onClick.GetPersistentEventCount() == 0)
                        button.onClick.AddListener(action);
                }
            }

            // runtimeButton was created above if it was missing, so it is never null here and is
            // always the button that gets returned.
            targetButton = runtimeButton != null ? runtimeButton : button;

            // Fire, stop fire and repair write the same button and image into both of their field
            // pairs, while seize has a single pair.
            if(slotIndex == 1)
            {
                FireButton = targetButton;
                FireButton2 = targetButton;
                FireImage = targetImage;
                FireImage2 = targetImage;
            }
            else if(slotIndex == 2)
            {
                FireStopButton = targetButton;
                FireStopButton2 = targetButton;
                FireStopImage = targetImage;
                FireStopImage2 = targetImage;
            }
            else if(slotIndex == 3)
            {
                SeizeButton = targetButton;
                SeizeImage = targetImage;
            }
            else if(slotIndex == 10)
            {
                RepairButton = targetButton;
                RepairButton2 = targetButton;
                RepairImage = targetImage;
                RepairImage2 = targetImage;
            }
        }
        catch(Exception ex)
        {
            Debug.LogWarning("[CanvasController] SetupSlotAction " + slotIndex + " error: " + ex.Message);
        }
    }

    /// <summary>
    /// These camera buttons pass straight through to the player camera controller.
    /// </summary>
    public void UIMoveTop()
    {
        PlayerCameraControllerC.CameraMoveTop();
    }
    public void UIMoveBottom()
    {
        PlayerCameraControllerC.CameraMoveBottom();
    }
    public void UIMoveRight()
    {
        PlayerCameraControllerC.CameraMoveRight();
    }
    public void UIMoveLeft()
    {
        PlayerCameraControllerC.CameraMoveLeft();
    }
    public void UICenterShip()
    {
        PlayerCameraControllerC.CenterCamera();
    }
    /// <summary>
    /// Each parameterless wrapper passes the literal key to its keyed overload. That overload
    /// returns immediately for any other string.
    /// </summary>
    public void UIFire()
    {
        UIFire("PrivateKeyForFunction");
    }

    public void UIFireStop()
    {
        UIFireStop("PrivateKeyForFunction");
    }

    public void UIRepair()
    {
        UIRepair("PrivateKeyForFunction");
    }

    /// <summary>
    /// Returns the AttackSystem of the local player, trying in order: the cached one, Mirror's
    /// NetworkClient.localPlayer, the cached Player object, and a scan of every Player. The first
    /// three paths that find a local player update the cache.
    /// </summary>
    public AttackSystem EnsureAttackSystem()
    {
        // The cached component is reused only while it still belongs to the local player.
        if(PAttackSystemC != null && PAttackSystemC.netIdentity != null && PAttackSystemC.isLocalPlayer)
        {
            return PAttackSystemC;
        }

        if(NetworkClient.localPlayer != null)
        {
            AttackSystem asLocal = NetworkClient.localPlayer.GetComponent<AttackSystem>();
            if(asLocal != null)
            {
                PAttackSystemC = asLocal;
                Player = NetworkClient.localPlayer.gameObject;
                return asLocal;
            }
        }

        if(Player != null && Player.TryGetComponent<Player>(out Player playerA) && playerA.netIdentity != null && playerA.isLocalPlayer)
        {
            // This path trusts that the local Player object has an AttackSystem; if it does not,
            // null is cached and returned.
            PAttackSystemC = Player.GetComponent<AttackSystem>();
            return PAttackSystemC;
        }

        Player[] players = FindObjectsByType<Player>(FindObjectsSortMode.None);
        foreach(Player playerA1 in players)
        {
            if(playerA1 != null && playerA1.netIdentity != null && playerA1.isLocalPlayer)
            {
                Player = playerA1.gameObject;
                PAttackSystemC = playerA1.GetComponent<AttackSystem>();
                return PAttackSystemC;
            }
        }

        // When no local player is found, the cached system is returned even though it may belong
        // to a non-local player.
        if(PAttackSystemC != null)
        {
            return PAttackSystemC;
        }

        // The last fallback takes any AttackSystem in the scene, which need not be the local
        // player's. The method returns null only when none exists at all.
        AttackSystem asFind = FindFirstObjectByType<AttackSystem>();
        if(asFind != null)
        {
            PAttackSystemC = asFind;
            return asFind;
        }

        return null;
    }
    /// <summary>
    /// Resets the camera dropdowns and HUD scale to their defaults. SetValueWithoutNotify skips
    /// onValueChanged, so each Changed handler is called once explicitly. Save runs last so every
    /// reset value is persisted together.
    /// </summary>
    public void ResetAllUIPositions()
    {
        MovableUIObject.ResetAllUIPositions();
        PlayerPrefs.SetInt("CameraWidth", 0);
        PlayerPrefs.SetInt("CameraHeight", 0);
        if(CameraWidthDropdown != null)
        {
            CameraWidthDropdown.SetValueWithoutNotify(0);
            CameraWidthChanged();
        }
        if(CameraHeightDropdown != null)
        {
            CameraHeightDropdown.SetValueWithoutNotify(0);
            CameraHeightChanged();
        }

        PlayerPrefs.SetFloat("HudElementsScale", 1f);
        if(_hudScaleSlider != null)
            _hudScaleSlider.SetValueWithoutNotify(1f);
        if(_hudScaleValueText != null)
            _hudScaleValueText.text = "100%";
        ApplyHudElementsScale(1f);

        HandleResponsiveScreenResize();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Copies NewTarget into Target and its components before firing, so the shot uses the most
    /// recently chosen target.
    /// </summary>
    public void UIFire(string key)
    {
        if(key != "PrivateKeyForFunction") return;
        AttackSystem asClass = EnsureAttackSystem();
        if(asClass == null)
        {
            return;
        }
        asClass.Target = asClass.NewTarget;
        asClass.SetTargetComponents(asClass.NewTarget);
        asClass.Fire("PrivateKeyForFunction");
    }

    public void UIRocket(string key)
    {
        if(key != "PrivateKeyForFunction") return;
        AttackSystem asClass = EnsureAttackSystem();
        if(asClass == null)
        {
            return;
        }
        // Rockets do nothing on the PirateMap map. Elsewhere the item menus close unless locked,
        // and then the rocket uses NewTarget the same way UIFire does.
        if((DatabaseController != null && (string)DatabaseController.Map == "PirateMap"))
        {
            return;
        }
        if(!ItemMenuLocked)
        {
            if(ItemMenuGO != null) ItemMenuGO.SetActive(false);
            IsItemMenuOpen = false;
            if(ItemMenuGOAndroid != null) ItemMenuGOAndroid.SetActive(false);
            IsItemMenuOpenAndroid = false;
        }
        asClass.Target = asClass.NewTarget;
        asClass.SetTargetComponents(asClass.NewTarget);
        asClass.Rocket("PrivateKeyForFunction");
    }

    /// <summary>
    /// The key parameter defaults to the expected value, so this method can also be called with no
    /// argument.
    /// </summary>
    public void UISeize(string key = "PrivateKeyForFunction")
    {
        if(key != "PrivateKeyForFunction") return;
        AttackSystem asClass = EnsureAttackSystem();
        if(asClass != null)
        {
            asClass.SeizeVoid("PrivateKeyForFunction");
        }
    }

    public void UIFireStop(string key)
    {
        if(key != "PrivateKeyForFunction") return;
        AttackSystem asClass = EnsureAttackSystem();
        if(asClass != null)
        {
            asClass.FireStop("PrivateKeyForFunction");
        }
    }
}
