/*
 * Lays out the game canvas and its settings panels, and localizes their text. The minimap's
 * stretched rect is turned into a fixed top-right rect, and its images are wrapped in a padded
 * clipping viewport. When the screen size changes, the canvas scaler is rescaled, the camera
 * viewport is rebuilt and the map panels are pulled back inside the canvas. The camera width and
 * height dropdowns set the viewport rect first and then call CameraSizeChanged. That method reads
 * the zoom slider and the resulting viewport height to size the minimap, the coordinate grids and
 * the coordinate cells, so the rect must be final before it runs. Other handlers relabel item and
 * market entries, resolve localized strings with fallbacks, toggle panels, close item menus after
 * item use, send nickname changes over the socket and save camera settings to PlayerPrefs.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Localization.Settings;
using TMPro;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using LeagueOfSea.Trade;

/// <summary>
/// Central UI/settings controller. Handles panel visibility, item menus,
/// localised text lookup, camera settings, and language fallbacks.
/// </summary>
public partial class CanvasController : MonoBehaviour
{
    /// <summary>Convert a stretched minimap rect to a fixed top-right anchor, keeping any saved position.</summary>
    private void ConvertMinimapToTopRightAnchor(RectTransform rt, MovableUIObject[] allMovables)
    {
        if (rt == null)
            return;
        // Counts as stretched when the anchors differ by more than 0.001 on either axis; a rect
        // that already has point anchors returns here, so a second call does nothing.
        var isStretched = Mathf.Abs(rt.anchorMax.x - rt.anchorMin.x) > 0.001f || Mathf.Abs(rt.anchorMax.y - rt.anchorMin.y) > 0.001f;
        if (!isStretched)
            return;
        // Only rects whose anchorMax reaches at least 0.7 horizontally and 0.4 vertically are
        // converted, meaning ones stretched toward the upper right; any other stretched rect is
        // left as it is.
        if (rt.anchorMax.x < 0.7f || rt.anchorMax.y < 0.4f)
            return;

        // Rebuilds the rect's edges in an 800 by 450 space as anchor fraction times size plus
        // offset. For example, anchorMin.x 0.75 with offsetMin.x 10 gives a left edge of 610, and
        // anchorMax.x 1 with offsetMax.x -10 gives a right edge of 790, so the width is 180.
        float extWorldLeft = rt.anchorMin.x * 800f + rt.offsetMin.x;
        float extWorldBottom = rt.anchorMin.y * 450f + rt.offsetMin.y;
        // Width and height are floored at 20, so a collapsed or inverted rect still ends up with a
        // visible size.
        float extW = Mathf.Max(20f, (rt.anchorMax.x * 800f + rt.offsetMax.x) - extWorldLeft);
        float extH = Mathf.Max(20f, (rt.anchorMax.y * 450f + rt.offsetMax.y) - extWorldBottom);
        float extPivotWorldX = extWorldLeft + extW * rt.pivot.x;
        float extPivotWorldY = extWorldBottom + extH * rt.pivot.y;
        // With both anchors at (1,1), anchoredPosition is measured from the top-right corner
        // (800,450), so the default is the pivot point minus that corner. Continuing the example
        // with pivot.x 0.5, the pivot x is 700 and the default x is -100.
        Vector2 defaultPos = new Vector2(extPivotWorldX - 800f, extPivotWorldY - 450f);
        bool hasSavedPos = false;
        if (allMovables != null)
        {
            for (int i = 0; i < allMovables.Length; i++)
            {
                var mv = allMovables[i];
                if (mv == null || mv.rectTransform != rt)
                    continue;
                // A movable with no saveKey falls back to "UIPos_" plus the object name; only the
                // presence of both the _X and the _Y entries counts as a saved position, and their
                // values are not read here.
                string key = !string.IsNullOrEmpty(mv.saveKey) ? mv.saveKey : "UIPos_" + rt.gameObject.name;
                if (PlayerPrefs.HasKey(key + "_X") && PlayerPrefs.HasKey(key + "_Y"))
                {
                    hasSavedPos = true;
                    break;
                }
            }
        }
        // The world position is captured before the anchors and size change, because re-anchoring
        // can move the rect on screen; restoring it keeps a placement that has already been
        // applied.
        Vector3 savedWorldPos = rt.position;

        rt.anchorMin = new Vector2(1f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.sizeDelta = new Vector2(extW, extH);
        if (hasSavedPos)
            rt.position = savedWorldPos;
        else
            rt.anchoredPosition = defaultPos;

        // Every movable bound to this rect gets the computed default, whether or not it has a
        // saved position.
        if (allMovables != null)
        {
            for (int i = 0; i < allMovables.Length; i++)
            {
                var mv = allMovables[i];
                if (mv == null || mv.rectTransform != rt)
                    continue;
                mv.defaultPosition = defaultPos;
                mv.hasDefaultPosition = true;
            }
        }
    }

    /// <summary>Crop the minimap images inside a padded RectMask2D viewport.</summary>
    private void WrapMinimapContentsWithMask(Transform minimapRoot, float padX, float padY)
    {
        if (minimapRoot == null)
            return;
        // An existing MinimapViewport child means the images are already wrapped; returning keeps
        // repeated calls from nesting a second mask.
        if (minimapRoot.Find("MinimapViewport") != null)
            return;

        Transform waterTr = minimapRoot.Find("RawImageWater");
        Transform minimapTr = minimapRoot.Find("RawImageMinimap");
        if (waterTr == null && minimapTr == null)
            return;

        // The viewport takes the lowest sibling index of the two images, so it draws where they
        // did. For example, water at index 2, minimap at index 3 and 5 children give index 2.
        int insertIndex = minimapRoot.childCount;
        if (waterTr != null)
            insertIndex = Mathf.Min(insertIndex, waterTr.GetSiblingIndex());
        if (minimapTr != null)
            insertIndex = Mathf.Min(insertIndex, minimapTr.GetSiblingIndex());

        GameObject viewportGo = new GameObject("MinimapViewport", typeof(RectTransform), typeof(RectMask2D));
        RectTransform vRt = viewportGo.transform as RectTransform;
        vRt.SetParent(minimapRoot, false);
        vRt.SetSiblingIndex(insertIndex);
        vRt.anchorMin = Vector2.zero;
        vRt.anchorMax = Vector2.one;
        // The offsets inset the viewport by padX and padY on every side, so the RectMask2D clips
        // anything within that margin of the root's edges.
        vRt.offsetMin = new Vector2(padX, padY);
        vRt.offsetMax = new Vector2(-padX, -padY);
        vRt.localScale = Vector3.one;

        // worldPositionStays is true, so the images keep their on-screen placement and only the
        // clipping changes.
        if (waterTr != null)
            waterTr.SetParent(vRt, true);
        if (minimapTr != null)
            minimapTr.SetParent(vRt, true);
    }

    // ===================== SCREEN / RESIZE =====================

    /// <summary>Handles responsive screen scaling, camera layout, and UI repositioning.</summary>
    private void HandleResponsiveScreenResize()
    {
        // The size is recorded before the validity check; a zero or negative dimension then
        // returns before anything is rescaled.
        _lastScreenWidth = Screen.width;
        _lastScreenHeight = Screen.height;
        if (_lastScreenWidth <= 0 || _lastScreenHeight <= 0)
            return;

        Transform canvasTr = GetGameCanvasTransform() ?? transform;
        float aspect = (float)_lastScreenWidth / _lastScreenHeight;

        CanvasScaler scaler = canvasTr.GetComponent<CanvasScaler>();
        if (scaler != null && scaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
        {
            scaler.referenceResolution = new Vector2(800f, 450f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // Matches on height when the screen is wider than 800/450 (about 1.778) and on width
            // otherwise; for example, 2560 by 1080 has an aspect of 2.37, so the match value is 1.
            // This applies only when the scaler uses ScaleWithScreenSize.
            scaler.matchWidthOrHeight = (aspect > (800f / 450f)) ? 1f : 0f;
        }

        // Forces a canvas update so the canvas rect sizes read by the camera handlers and the
        // clamps below reflect the new scale.
        Canvas.ForceUpdateCanvases();

        // Each width and height handler ends by calling CameraSizeChanged itself, so sizing can
        // run up to three times in one resize.
        if (CameraMain != null)
        {
            if (CameraWidthDropdown != null)
                CameraWidthChanged();
            if (CameraHeightDropdown != null)
                CameraHeightChanged();
            if (PlayerCameraControllerC != null && CameraSizeSlider2 != null && MinimapSquareGO != null)
                CameraSizeChanged();
        }

        RectTransform canvasRt = canvasTr as RectTransform;
        if (canvasRt != null)
        {
            // The panels are found by direct child name; a missing one comes back null and is
            // skipped by the clamp's null check.
            ClampRectInsideCanvas(canvasTr.Find("FullScreenMinimap") as RectTransform, canvasRt, 2f);
            ClampRectInsideCanvas(canvasTr.Find("ExtraMap") as RectTransform, canvasRt, 2f);
            ClampRectInsideCanvas(canvasTr.Find("Map") as RectTransform, canvasRt, 2f);
        }
    }

    /// <summary>Ensure a RectTransform stays fully within the canvas bounds.</summary>
    private void ClampRectInsideCanvas(RectTransform rt, RectTransform canvasRt, float margin)
    {
        if (rt == null || canvasRt == null)
            return;

        // GetWorldCorners fills bottom-left at index 0 and top-right at index 2, which are the
        // only corners compared.
        Vector3[] itemCorners = new Vector3[4];
        Vector3[] canvasCorners = new Vector3[4];
        rt.GetWorldCorners(itemCorners);
        canvasRt.GetWorldCorners(canvasCorners);

        Vector3 minBound = canvasCorners[0] + new Vector3(margin, margin, 0);
        Vector3 maxBound = canvasCorners[2] - new Vector3(margin, margin, 0);

        Vector3 offset = Vector3.zero;
        // The left edge is checked before the right, so an item wider than the inset canvas is
        // aligned to the left boundary. For example, with margin 2, a canvas left at 0 and an item
        // left at -10, the item moves right by 12.
        if (itemCorners[0].x < minBound.x) offset.x = minBound.x - itemCorners[0].x;
        else if (itemCorners[2].x > maxBound.x) offset.x = maxBound.x - itemCorners[2].x;
        if (itemCorners[0].y < minBound.y) offset.y = minBound.y - itemCorners[0].y;
        else if (itemCorners[2].y > maxBound.y) offset.y = maxBound.y - itemCorners[2].y;

        // The shift is applied in world space, the same space as the corners.
        if (offset != Vector3.zero)
            rt.position += offset;
    }

    // ===================== TRADE / TICKET ENTRIES =====================

    private void RefreshSpawnedTradeAndTicketEntries()
    {
        // Both the desktop and the Android item menus are relabeled. The market TradeItem entry
        // reuses the item title key but has its own description key.
        UpdateItemMenuEntryName(ItemMenuGO, "PirateTicket", TradeLocalizer.Get("item.PirateTicket"));
        UpdateItemMenuEntryName(ItemMenuGO, "TradeItem", TradeLocalizer.Get("item.TradeItem"));
        UpdateItemMenuEntryName(ItemMenuGOAndroid, "PirateTicket", TradeLocalizer.Get("item.PirateTicket"));
        UpdateItemMenuEntryName(ItemMenuGOAndroid, "TradeItem", TradeLocalizer.Get("item.TradeItem"));

        if (MarketGO != null)
        {
            // The search includes inactive children, so a hidden market can still be relabeled;
            // the entries are looked up by name directly under the scroll content.
            ScrollRect scroll = MarketGO.GetComponentInChildren<ScrollRect>(true);
            if (scroll != null && scroll.content != null)
            {
                UpdateMarketEntryTexts(scroll.content.Find("PirateTicket"),
                    TradeLocalizer.Get("market.pirate_ticket_title"),
                    TradeLocalizer.Get("market.pirate_ticket_desc"));
                UpdateMarketEntryTexts(scroll.content.Find("TradeItem"),
                    TradeLocalizer.Get("item.TradeItem"),
                    TradeLocalizer.Get("market.trade_item_desc"));
            }
        }
    }

    private void UpdateItemMenuEntryName(GameObject menuRoot, string entryName, string localizedTitle)
    {
        if (menuRoot == null)
            return;
        Transform entryTr = null;
        // Includes inactive objects, so entries in a closed menu are found.
        Transform[] allTransforms = menuRoot.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < allTransforms.Length; i++)
        {
            // Takes the first transform with the entry name whose parent has a different name, so
            // in a nested pair with the same name the outer object is chosen.
            if (allTransforms[i] != null && allTransforms[i].name == entryName &&
                allTransforms[i].parent != null && allTransforms[i].parent.name != entryName)
            {
                entryTr = allTransforms[i];
                break;
            }
        }
        if (entryTr == null)
            return;
        // The label is searched in three places in turn: a direct HarpoonName child, one under a
        // child with the same name as the entry, then one under a PirateTicket child.
        Transform nameTr = entryTr.Find("HarpoonName");
        if (nameTr == null)
        {
            Transform child = entryTr.Find(entryName);
            if (child != null) nameTr = child.Find("HarpoonName");
        }
        if (nameTr == null)
        {
            Transform child = entryTr.Find("PirateTicket");
            if (child != null) nameTr = child.Find("HarpoonName");
        }
        if (nameTr != null)
        {
            TextMeshProUGUI label = nameTr.GetComponent<TextMeshProUGUI>();
            if (label != null)
                label.text = localizedTitle;
        }
    }

    private void UpdateMarketEntryTexts(Transform entryTr, string title, string desc)
    {
        if (entryTr == null)
            return;
        // Expects an ItemName child for the title and a "Text (TMP)" child for the description; a
        // missing child or label is skipped without error.
        Transform nameTr = entryTr.Find("ItemName");
        if (nameTr != null)
        {
            TextMeshProUGUI label = nameTr.GetComponent<TextMeshProUGUI>();
            if (label != null) label.text = title;
        }
        Transform descTr = entryTr.Find("Text (TMP)");
        if (descTr != null)
        {
            TextMeshProUGUI label = descTr.GetComponent<TextMeshProUGUI>();
            if (label != null) label.text = desc;
        }
    }

    // ===================== SETTINGS TOGGLE =====================

    public void SettingsConfiguration()
    {
        // Flips the open flag, and the configuration elements and both damage panels follow it.
        if (SettingsConfiguration_bool)
        {
            SettingsConfiguration_bool = false;
            // Closing hides both damage panels, matching what opening shows.
            foreach (var elem in ConfigurationUIElements)
                elem.SetActive(false);
            DamageInfo1Config.SetActive(false);
            DamageInfo2Config.SetActive(false);
        }
        else
        {
            SettingsConfiguration_bool = true;
            foreach (var elem in ConfigurationUIElements)
                elem.SetActive(true);
            DamageInfo1Config.SetActive(true);
            DamageInfo2Config.SetActive(true);
        }
        // The fullscreen button follows the new flag, so it is visible only while the settings are
        // open.
        UISettingsFullscreenButtonGO.SetActive(SettingsConfiguration_bool);
    }

    private void CloseDamageInfoUIs()
    {
        DamageInfo1Config.SetActive(false);
    }

    public void GunpowderActivatorDeactivator(string key, bool isGunpowder, int value)
    {
        // Any other key leaves both objects unchanged; value is not read.
        if (key == "PrivateKeyForFunction")
        {
            // The two gunpowder objects are always shown or hidden together.
            if (isGunpowder == true)
            {
                GunpowderUI.SetActive(true);
                GunpowderUI2.SetActive(true);
                return;
            }
            GunpowderUI.SetActive(false);
            GunpowderUI2.SetActive(false);
        }
    }

    public void ArmorActivatorDeactivator(string key, bool isArmor, int value)
    {
        // Mirrors the gunpowder handler: the exact key is required, and the two armor objects
        // switch together.
        if (key == "PrivateKeyForFunction")
        {
            if (isArmor == true)
            {
                ArmorUI.SetActive(true);
                ArmorUI2.SetActive(true);
                return;
            }
            ArmorUI.SetActive(false);
            ArmorUI2.SetActive(false);
        }
    }

    // ===================== UI PANEL EVENTS =====================

    /// <summary>Trigger gunpowder upgrade from UI buttons.</summary>
    public void UIGunpowder()
    {
        // On PirateMap the button does nothing at all, neither the upgrade nor the menu closing.
        if (DatabaseController != null && ((string)DatabaseController.Map) == "PirateMap")
            return;
        PAttackSystemC.GunpowderVoid();
        // While ItemMenuLocked is set, the menus stay open after use; otherwise both menus are
        // hidden and both open flags are cleared.
        if (!ItemMenuLocked)
        {
            if (ItemMenuGO != null)
                ItemMenuGO.SetActive(false);
            IsItemMenuOpen = false;
            if (ItemMenuGOAndroid != null)
                ItemMenuGOAndroid.SetActive(false);
            IsItemMenuOpenAndroid = false;
        }
    }

    /// <summary>Persist gunpowder upgrade through the attack system.</summary>
    public void UIGunpowderPlayerPrefs()
    {
        PAttackSystemC.GunpowderVoidPlayerPrefs();
    }

    /// <summary>Persist armor upgrade through the attack system.</summary>
    public void UIArmorPlayerPrefs()
    {
        PAttackSystemC.ArmorVoidPlayerPrefs();
    }

    /// <summary>Trigger armor upgrade from UI buttons.</summary>
    public void UIArmor()
    {
        if (DatabaseController != null && ((string)DatabaseController.Map) == "PirateMap")
            return;
        PAttackSystemC.ArmorVoid();
        if (!ItemMenuLocked)
        {
            if (ItemMenuGO != null)
                ItemMenuGO.SetActive(false);
            IsItemMenuOpen = false;
            if (ItemMenuGOAndroid != null)
                ItemMenuGOAndroid.SetActive(false);
            IsItemMenuOpenAndroid = false;
        }
    }

    /// <summary>Trigger speed item use from UI buttons.</summary>
    public void Speed(string key)
    {
        // The menus are closed before SpeedUp is called, whereas the gunpowder and armor handlers
        // act first and close afterwards.
        if (Player == null)
            return;
        if (DatabaseController != null && ((string)DatabaseController.Map) == "PirateMap")
            return;
        if (!ItemMenuLocked)
        {
            if (ItemMenuGO != null)
                ItemMenuGO.SetActive(false);
            IsItemMenuOpen = false;
            if (ItemMenuGOAndroid != null)
                ItemMenuGOAndroid.SetActive(false);
            IsItemMenuOpenAndroid = false;
        }
        PPlayerMovementControllerC.SpeedUp(key, false, 1, 2, "3");
    }

    /// <summary>Returns the next design EP threshold for the player.</summary>
    public long CalculateNextDesignEp()
    {
        long epForNextShipModelChange = 0;
        int i;
        // Scans from the end for the highest index whose Ep the player has reached, counting only
        // entries that are elite and not admin.
        i = DesignFeaturesList.Count - 1;
        for (; i >= 0; i--)
        {
            if ((long)DatabaseController.Ep >= DesignFeaturesList[i].Ep && DesignFeaturesList[i].EliteShip == true && DesignFeaturesList[i].AdminShip == false)
            {
                break;
            }
        }
        // Returns the Ep of the entry after the match. If nothing matched, i is -1 and the first
        // entry is used. For example, with Ep values [0,100,500] and a player Ep of 150, i is 1
        // and the result is 500. With a player Ep of 600, index 3 is out of range and the catch
        // returns 600.
        try
        {
            epForNextShipModelChange = DesignFeaturesList[i + 1].Ep;
            // A next threshold of 0 is also replaced by the player's current Ep.
            if (epForNextShipModelChange == 0)
                epForNextShipModelChange = (long)DatabaseController.Ep;
        }
        catch (Exception)
        {
            epForNextShipModelChange = (long)DatabaseController.Ep;
        }
        return epForNextShipModelChange;
    }

    /// <summary>Retrieve a localized string by key with formatting args.</summary>
    public string Localize(string key, params object[] args)
    {
        string localized = null;
        try
        {
            // Reads from the "Localization" table; any exception is swallowed and leaves localized
            // null, which the fallbacks below then handle.
            var stringDB = new UnityEngine.Localization.LocalizedString("Localization", key);
            stringDB.Arguments = args;
            localized = stringDB.GetLocalizedString();
        }
        catch { }

        // For sq, use the sq-AL table when the selected locale is not sq or the text is missing
        string langCode = LanguageController.GetCurrentLanguageCode();
        if (!string.IsNullOrEmpty(langCode) && langCode.StartsWith("sq", StringComparison.OrdinalIgnoreCase))
        {
            var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;
            // The sq-AL table is forced when no locale is selected or the selected locale is not
            // Albanian, even if the lookup above returned text.
            bool shouldForce = locale == null || !locale.Identifier.Code.StartsWith("sq", StringComparison.OrdinalIgnoreCase);
            // A result starting with "No translation" is treated as missing, the same as null or
            // empty.
            bool missingOrSkeleton = string.IsNullOrEmpty(localized) ||
                                     localized.StartsWith("No translation", StringComparison.OrdinalIgnoreCase);
            if (shouldForce || missingOrSkeleton)
            {
                // An empty fallback result does not return here; control falls through to the
                // general fallback.
                string ggFallback = TradeLocalizer.GetUnityTableFallback("sq-AL", key, args);
                if (!string.IsNullOrEmpty(ggFallback))
                    return ggFallback;
            }
        }

        // The general fallback uses the current language code, including an empty one.
        if (string.IsNullOrEmpty(localized) || localized.StartsWith("No translation", StringComparison.OrdinalIgnoreCase))
        {
            string csvFallback = TradeLocalizer.GetUnityTableFallback(langCode, key, args);
            if (!string.IsNullOrEmpty(csvFallback))
                return csvFallback;
        }

        // Only null becomes the key; an empty but non-null result is returned as is.
        return localized ?? key;
    }

    /// <summary>Async version of Localize for TextMeshPro targets.</summary>
    public System.Collections.IEnumerator SetLocalizedText(TextMeshProUGUI targetText, string key, params object[] args)
    {
        // Runs only when driven as a coroutine; the yield waits for the async lookup to finish
        // before the text is set.
        var op = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("Localization", key, args);
        yield return op;
        if (op.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
        {
            targetText.text = op.Result;
        }
        else
        {
            Debug.LogError("Localization Error: " + key);
            // On failure the raw key is shown and an error is logged.
            targetText.text = key;  // Show raw key as fallback
        }
    }

    /// <summary>Check whether a localization key exists in the table.</summary>
    public bool KeyExists(string key)
    {
        // True when the Localization table has an entry for the key, even if that entry's text is
        // empty.
        return LocalizationSettings.StringDatabase.GetTable("Localization").GetEntry(key) != null;
    }

    /// <summary>Quit the game application.</summary>
    public void CloseGame()
    {
        Application.Quit();
    }

    /// <summary>Open the fleet upgrade info page panel.</summary>
    public void OpenFleetUpgradeInfoPage()
    {
        FleetUpgradeInfoPage.SetActive(true);
    }

    /// <summary>Close the fleet upgrade info page panel.</summary>
    public void CloseFleetUpgradeInfoPage()
    {
        FleetUpgradeInfoPage.SetActive(false);
    }

    /// <summary>Send nickname change request to the server.</summary>
    public void ChangeNicknameVoid()
    {
        // Accepted nicknames are 3 to 20 characters and not whitespace only; a nickname that is
        // too long also gets the NicknameTooShort message.
        if (UIChangeNicknameIF.text.Length < 3 || UIChangeNicknameIF.text.Length == 0 || string.IsNullOrWhiteSpace(UIChangeNicknameIF.text) || UIChangeNicknameIF.text.Length > 20)
        {
            UIChangeNicknameResult.text = Localize("NicknameTooShort");
            return;
        }
        // Commas, plus signs and colons are rejected.
        if (UIChangeNicknameIF.text.Contains(",") || UIChangeNicknameIF.text.Contains("+") || UIChangeNicknameIF.text.Contains(":"))
        {
            UIChangeNicknameResult.text = Localize("NicknameInvalidCharacters");
            return;
        }
        // Newtonsoft serializes the Tuple as {"Item1": id, "Item2": nickname}, which is sent as
        // the update_nickname payload.
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Tuple<int, string>(DatabaseController.Id.Value, UIChangeNicknameIF.text));
        ClientSocketController.Send("update_nickname", json, RegisterCallback);
    }

    private void RegisterCallback(string response)
    {
        // Success shows NicknameChanged. The exact server text "Nickname already exist!" maps to a
        // localized message, and any other data is shown raw; data that is not a string sets the
        // text to null.
        WebSocketResponse wsResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<WebSocketResponse>(response);
        if (wsResponse.success == true)
        {
            UIChangeNicknameResult.text = Localize("NicknameChanged");
            return;
        }
        if ((wsResponse.data as string) == "Nickname already exist!")
        {
            UIChangeNicknameResult.text = Localize("NicknameAlreadyExist");
            return;
        }
        UIChangeNicknameResult.text = (wsResponse.data as string);
    }

    /// <summary>Update camera speed from settings slider.</summary>
    public void CameraSpeedChanged()
    {
        if (PlayerCameraControllerC == null)
            return;
        float speedCount = CameraSpeedSlider.value;
        PlayerCameraControllerC.speed = speedCount;
        // Shows the value as a truncated percentage, so 0.755 shows as 75; the raw float is saved
        // under CameraSpeed.
        CameraSpeedCount.text = ((int)(speedCount * 100f)).ToString();
        PlayerPrefs.SetFloat("CameraSpeed", speedCount);
    }

    /// <summary>
    /// Update camera zoom level and recalculate minimap and grid scale.
    /// </summary>
    public void CameraSizeChanged()
    {
        if (PlayerCameraControllerC == null || CameraSizeSlider2 == null || CameraMain == null)
            return;

        // The slider value is used directly as the orthographic size and saved under CameraSize.
        float newCameraValue = CameraSizeSlider2.value;
        PlayerCameraControllerC.orthoSize = newCameraValue;
        CameraMain.orthographicSize = newCameraValue;
        PlayerPrefs.SetFloat("CameraSize", newCameraValue);

        const float minSlider = 0.09f;
        const float maxSlider = 0.15f;
        const float minScale = 1.997675f;
        const float maxScale = 3.053646f;
        const float minScaleY = 1.266405f;
        const float maxScaleY = 1.884946f;

        // t maps the slider range 0.09 to 0.15 onto 0 to 1. Mathf.Lerp clamps t, so values outside
        // the range hold the end scales. For example, 0.12 gives t = 0.5 and a minimap x scale of
        // about 2.5257 before the aspect fix.
        float t = (newCameraValue - minSlider) / (maxSlider - minSlider);
        float mmMapScale = Mathf.Lerp(minScale, maxScale, t);
        float mmMapScaleY = Mathf.Lerp(minScaleY, maxScaleY, t);
        const float mmMapScaleZ = 0.9106905f;
        // Camera aspect relative to 16:9, clamped to 0.4 to 2.5. The aspect depends on the
        // viewport rect, so the width dropdown feeds into this x scale.
        float MMapAspectFix = Mathf.Clamp(CameraMain.aspect / (16f / 9f), 0.4f, 2.5f);
        if (MinimapSquareGO != null)
            MinimapSquareGO.transform.localScale = new Vector3(mmMapScale * MMapAspectFix, mmMapScaleY, mmMapScaleZ);

        const float zoomOutThreshold = 0.15f;
        // zoomOutT runs opposite to t: it is 1 at 0.09 and 0 at 0.15, so spacing grows as the
        // orthographic size shrinks. For example, 0.12 gives 0.5 and a column spacing of 37.76
        // times viewportScale.
        float zoomOutT = (zoomOutThreshold - newCameraValue) / (zoomOutThreshold - minSlider);

        float viewportScale = GetViewportScaleFactor();
        float targetCellWidth = Mathf.Lerp(25.32f, 50.20f, zoomOutT) * viewportScale;
        // The left padding follows t, while the spacing and top padding follow zoomOutT.
        float targetLeftPadding = Mathf.Lerp(15f, 16f, t);
        GridLayoutGroup.spacing = new Vector2(targetCellWidth, GridLayoutGroup.spacing.y);
        GridLayoutGroup.padding.left = Mathf.RoundToInt(targetLeftPadding);
        // The rebuild repositions the grid's children in this frame instead of waiting for the
        // next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GridLayoutGroup.GetComponent<RectTransform>());

        float targetVSpacing = Mathf.Lerp(18.44f, 36.60f, zoomOutT) * viewportScale;
        float targetTopPadding = Mathf.Lerp(38f, 150f, zoomOutT);
        GridLayoutGroupVertical.spacing = new Vector2(GridLayoutGroupVertical.spacing.x, targetVSpacing);
        GridLayoutGroupVertical.padding.top = Mathf.RoundToInt(targetTopPadding);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GridLayoutGroupVertical.GetComponent<RectTransform>());

        // The coordinate cell sizes use the same zoomOutT and viewport scale as the grid spacing,
        // so the two stay proportional.
        this.DynamicCoordinateUI.uiCellWidth = Mathf.Lerp(37.00f, 62.00f, zoomOutT) * viewportScale;
        this.DynamicCoordinateUI.uiCellHeight = Mathf.Lerp(30.60f, 52.00f, zoomOutT) * viewportScale;

        GridSetter(zoomOutT);
    }

    private float GetEffectiveViewportHeight()
    {
        Rect r = CameraMain.rect;
        // Only the part of the camera rect inside the 0 to 1 screen band counts. For example, y
        // 0.2 with height 0.9 gives a top of 1, a bottom of 0.2 and an effective height of 0.8.
        float topBoundary = Mathf.Min(r.y + r.height, 1f);
        float bottomBoundary = Mathf.Max(r.y, 0f);
        return topBoundary - bottomBoundary;
    }

    private float GetViewportScaleFactor()
    {
        float effectiveH = GetEffectiveViewportHeight();
        // Linear in the visible height: a height of 1 gives 39.56/37, about 1.069, and 0.8 gives
        // 31.56/37, about 0.853.
        return (40f * effectiveH - 0.44f) / 37f;
    }

    // ===================== CAMERA POSITION/SIZE =====================

    /// <summary>
    /// Camera width dropdown changed — adjust the camera viewport rect horizontally.
    /// </summary>
    public void CameraWidthChanged()
    {
        if (CameraWidthDropdown == null || CameraMain == null) return;

        int val = CameraWidthDropdown.value;
        // Option 0 restores full width, hiding the left image and the CRight object found by its
        // full scene path.
        if (val == 0)
        {
            CameraMain.rect = new Rect(0f, CameraMain.rect.y, 1f, CameraMain.rect.height);
            if (CLeftImage != null)
                CLeftImage.enabled = false;
            GameObject cr = GameObject.Find("Game/Canvas/Full/CRight");
            if (cr != null)
                cr.SetActive(false);
        }
        else
        {
            RectTransform canvasRt = (GetGameCanvasTransform() ?? transform) as RectTransform;
            // The canvas width falls back to 800 when the canvas is missing or 100 wide or less.
            float canvasW = (canvasRt != null && canvasRt.rect.width > 100f) ? canvasRt.rect.width : 800f;
            // Each side panel is 30 plus 25 per step. For example, step 2 on an 800-wide canvas
            // gives an 80-wide panel, x 0.1 and width 640/800 = 0.8, with the panel removed from
            // both sides.
            float panelW = 30f + val * 25f;
            float x1 = Mathf.Clamp(panelW / canvasW, 0f, 0.45f);
            float w2 = Mathf.Clamp((canvasW - panelW * 2f) / canvasW, 0.1f, 1f);

            CameraMain.rect = new Rect(x1, CameraMain.rect.y, w2, CameraMain.rect.height);
        }

        PlayerPrefs.SetInt("CameraWidth", val);

        if (CameraWidthObjects != null)
        {
            foreach (var obj in CameraWidthObjects)
                if (obj != null) obj.SetActive(false);
            // Only the object at the chosen index is activated; index 0 and out-of-range indexes
            // leave all of them hidden.
            if (val > 0 && val < CameraWidthObjects.Count && CameraWidthObjects[val] != null)
                CameraWidthObjects[val].SetActive(true);
        }

        // Unlike the width objects, the left coordinate position also applies for index 0.
        if (LeftCoordinate != null && leftCoordinatePosition != null && val >= 0 && val < leftCoordinatePosition.Count)
        {
            LeftCoordinate.anchoredPosition = leftCoordinatePosition[val];
        }

        // The viewport rect and aspect have changed, so the minimap and grid sizes are recomputed
        // afterwards.
        CameraSizeChanged();
    }

    /// <summary>
    /// Camera height dropdown changed — adjust viewport rect vertically.
    /// </summary>
    public void CameraHeightChanged()
    {
        if (CameraHeightDropdown == null || CameraMain == null) return;

        int val = CameraHeightDropdown.value;
        RectTransform canvasRt = (GetGameCanvasTransform() ?? transform) as RectTransform;
        // The canvas height falls back to 450 under the same 100-unit check as the width.
        float canvasH = (canvasRt != null && canvasRt.rect.height > 100f) ? canvasRt.rect.height : 450f;

        float bottomMargin = 18f;
        // For example, step 2 on a 450-high canvas gives y = 80/450, about 0.178, and height
        // 352/450, about 0.782. The top edge then sits at 432/450 = 0.96, so the 18-unit margin
        // ends up as a strip above the view.
        float panelH = 30f + val * 25f;
        float y1 = Mathf.Clamp(panelH / canvasH, 0f, 0.45f);
        float h2 = Mathf.Clamp((canvasH - bottomMargin - panelH) / canvasH, 0.1f, 1f);

        // Option 0 restores full height and ignores the computed values.
        if (val == 0)
            CameraMain.rect = new Rect(CameraMain.rect.x, 0f, CameraMain.rect.width, 1f);
        else
            CameraMain.rect = new Rect(CameraMain.rect.x, y1, CameraMain.rect.width, h2);

        PlayerPrefs.SetInt("CameraHeight", val);

        foreach (GameObject obj in CameraHeightObjects)
            obj.SetActive(false);
        // Only the object at the chosen index is shown, and none for option 0.
        if (val > 0)
            CameraHeightObjects[val].SetActive(true);

        // Found by name anywhere in the scene; both of its images are shown only when a height
        // step above 0 is chosen.
        GameObject bottomObj = GameObject.Find("Bottom (1)");
        if (bottomObj != null)
        {
            Transform img50 = bottomObj.transform.Find("Image");
            Transform img75 = bottomObj.transform.Find("Image (1)");
            bool showWett = val > 0;
            if (img50 != null) img50.gameObject.SetActive(showWett);
            if (img75 != null) img75.gameObject.SetActive(showWett);
        }

        // Recomputed last because the viewport height feeds the scale factor used for the grid
        // spacing.
        CameraSizeChanged();
    }
}
