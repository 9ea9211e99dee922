/*
 * Keeps the in-game HUD text and layout in step with the current language and the player's saved
 * HUD scale. The localization refresh re-runs Unity Localization components, swaps in
 * TradeLocalizer text for "sq" languages when the table result is unusable, and relabels settings
 * rows, chat tabs, market entries and the map jump button by transform path. Child lookups go
 * through one canvas root that is cached after the first successful search. The HUD scale row is
 * cloned from the joystick row, and its slider stores a clamped value in PlayerPrefs. Scaling then
 * resizes and lifts bottom HUD rects relative to bases captured once, so repeated calls never
 * compound.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;
using Mirror;
using LeagueOfSea.Trade;
using UnityEngine.Localization.Components;
using UnityEngine.EventSystems;
using UnityEngine.Events;
#pragma warning disable CS4014

public partial class CanvasController : MonoBehaviour
{
    /// <summary>
    /// Refreshes Unity Localization texts on the active screens.
    /// For Albanian, falls back to manual translations when the selected locale is not Albanian or the table text is missing.
    /// </summary>
    public void RefreshAllInGameLocalizedTexts()
    {
        // 1. Language Detection
        string currentLangCode = LanguageController.GetCurrentLanguageCode();
        // True when the language controller's code begins with "sq" in any letter case; this flag
        // alone decides whether the fallback block below runs at all.
        bool isCyrillic = !string.IsNullOrEmpty(currentLangCode) && currentLangCode.StartsWith("sq", StringComparison.OrdinalIgnoreCase);
        // The null check short-circuits, so a missing selected locale leaves this false and forces
        // the bypass whenever the controller reports "sq".
        bool isEnglish = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale != null &&
                         UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code.StartsWith("sq", StringComparison.OrdinalIgnoreCase);

        // Do we need to patch this string manually? 
        // Yes if Albanian is active, but the selected locale is either NULL or not Albanian!
        bool shouldBypass = isCyrillic && !isEnglish;

        // 2. Refresh Native Unity Localization Components safely with Fallback
        LocalizeStringEvent[] localizedTexts = UnityEngine.Object.FindObjectsByType<LocalizeStringEvent>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        // Inactive objects are included, so hidden screens get refreshed too; components with an
        // empty string reference are skipped entirely.
        foreach (LocalizeStringEvent localizedText in localizedTexts)
        {
            if (localizedText != null && !localizedText.StringReference.IsEmpty)
            {
                // Standard Unity refresh
                try
                {
                    // Errors are swallowed per component so one broken reference cannot stop the
                    // rest of the loop.
                    localizedText.RefreshString();
                }
                catch { }

                // Bypass Fallback for Albanian
                if (isCyrillic)
                {
                    // Runs after the normal refresh, so anything written here replaces whatever
                    // text the table produced.
                    try
                    {
                        // A legacy Text is looked up only when no TMP label is present, so at most
                        // one of the two labels is ever non-null.
                        TextMeshProUGUI tmp = localizedText.GetComponent<TextMeshProUGUI>();
                        Text uiText = (tmp == null) ? localizedText.GetComponent<Text>() : null;

                        // Null when the object has neither label; the emptiness test below then
                        // passes, and the fallback can still reach listeners through
                        // OnUpdateString.
                        string currentTextContent = (tmp != null) ? tmp.text : (uiText != null ? uiText.text : null);

                        // Force execute if table read is resulting empty or "No translation for"!
                        if (shouldBypass || string.IsNullOrEmpty(currentTextContent) || currentTextContent.StartsWith("No translation", StringComparison.OrdinalIgnoreCase))
                        {
                            // The key can be empty when the reference was stored by numeric ID,
                            // which the next block resolves through the table's shared data.
                            string localizationKey = localizedText.StringReference.TableEntryReference.Key;

                            // Resolve key by ID if it's null
                            if (string.IsNullOrEmpty(localizationKey) && localizedText.StringReference.TableEntryReference.KeyId != 0)
                            {
                                // If the table or its shared entry cannot be found, the key stays
                                // empty and this component keeps the result of the normal refresh.
                                var table = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetTable(localizedText.StringReference.TableReference);
                                if (table != null && table.SharedData != null)
                                {
                                    var sharedEntry = table.SharedData.GetEntry(localizedText.StringReference.TableEntryReference.KeyId);
                                    if (sharedEntry != null)
                                    {
                                        localizationKey = sharedEntry.Key;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(localizationKey))
                            {
                                // Use our static dictionary database translation
                                string albanianLabel = TradeLocalizer.GetUnityTableFallback("sq-AL", localizationKey);

                                if (!string.IsNullOrEmpty(albanianLabel))
                                {
                                    if (tmp != null)
                                    {
                                        tmp.text = albanianLabel;
                                    }
                                    if (uiText != null)
                                    {
                                        uiText.text = albanianLabel;
                                    }

                                    // Firing the event lets any other listener bound to this
                                    // component receive the fallback text as well as the label set
                                    // directly above.
                                    localizedText.OnUpdateString?.Invoke(albanianLabel);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        // 3. Manual Component Ref Refreshes
        if (UISettingsSoundsButtonGO != null && UISettingsSoundsButtonGO.transform.parent != null && UISettingsSoundsButtonGO.transform.parent.parent != null && UISettingsSoundsButtonGO.transform.parent.parent.parent != null)
        {
            // Three levels up from the sounds button: row, content, then the panel that holds the
            // named setting rows, which is the same chain SetupHudScaleSettingUI walks.
            var canvasTransform = UISettingsSoundsButtonGO.transform.parent.parent.parent;
            var visualEffects = canvasTransform.Find("VisualEffects");
            if (visualEffects != null)
            {
                var visualEffectsTMP = visualEffects.GetComponentInChildren<TextMeshProUGUI>(true);
                // The true argument includes inactive children, so the label is updated even while
                // the settings panel is hidden.
                if (visualEffectsTMP != null) visualEffectsTMP.text = TradeLocalizer.Get("settings.vfx");
            }
            var autoDecline = canvasTransform.Find("AutoDeclineTrade");
            if (autoDecline != null)
            {
                var autoDeclineTMP = autoDecline.GetComponentInChildren<TextMeshProUGUI>(true);
                if (autoDeclineTMP != null) autoDeclineTMP.text = TradeLocalizer.Get("settings.auto_decline_trade");
            }
            // The slash path looks for a direct child named Text under that row; a missing row or
            // label is skipped silently.
            var languageSetting = canvasTransform.Find("LanguageSetting/Text");
            if (languageSetting != null)
            {
                var languageSettingTMP = languageSetting.GetComponent<TextMeshProUGUI>();
                if (languageSettingTMP != null) languageSettingTMP.text = TradeLocalizer.Get("settings.language");
            }
            // Refresh HUD scale label text
            var hudScaleSetting = canvasTransform.Find("HudScaleSetting/Text");
            if (hudScaleSetting != null)
            {
                var hudScaleTMP = hudScaleSetting.GetComponent<TextMeshProUGUI>();
                if (hudScaleTMP != null) hudScaleTMP.text = TradeLocalizer.Get("settings.hud_scale");
            }
            // Refresh Mobile UI toggle label
            var miniQuestText = canvasTransform.Find("MiniQuest/Text");
            if (miniQuestText != null)
            {
                var miniQuestTMP = miniQuestText.GetComponent<TextMeshProUGUI>();
                if (miniQuestTMP != null) miniQuestTMP.text = TradeLocalizer.Get("settings.mobile_ui");
            }
            // Refresh Reset Layout button label
            var resetLayoutText = canvasTransform.Find("Btn_ResetLayout/Text");
            if (resetLayoutText != null)
            {
                var resetLayoutTMP = resetLayoutText.GetComponent<TextMeshProUGUI>();
                if (resetLayoutTMP != null) resetLayoutTMP.text = TradeLocalizer.Get("settings.reset_layout");
            }
        }

        if (_settingsLanguageDropdown != null)
        {
            // The flag is held up while the dropdown is moved to the current language's index and
            // cleared again right after.
            _languageDropdownInitializing = true;
            int li = TradeLocalizer.GetLanguageIndex(LanguageController.GetCurrentLanguageCode());
            _settingsLanguageDropdown.SetValueWithoutNotify(li);
            // Redraws the caption, which SetValueWithoutNotify does not do on its own.
            _settingsLanguageDropdown.RefreshShownValue();
            _languageDropdownInitializing = false;
        }

        if (ChatController != null)
        {
            try { ChatController.RefreshLocalization(); }
            catch { }
        }
        // Each label is resolved once and written to both chat layouts; SetLocalizedChildText
        // ignores paths that do not exist, so either layout may be missing.
        string globalLabel = TradeLocalizer.Get("chat.global");
        string fleetLabel = TradeLocalizer.Get("chat.fleet");
        SetLocalizedChildText("Chat/GlobalText", globalLabel);
        SetLocalizedChildText("Chat/FleetText", fleetLabel);

        SetLocalizedChildText("Chat2/Global", globalLabel);
        SetLocalizedChildText("Chat2/Fleet", fleetLabel);

        // Each setup is wrapped separately so a failure in one still lets the later ones run.
        try { SetupItemMenuPirateTicket(); } catch { }
        try { SetupItemMenuTradeItem(); } catch { }
        try { SetupMarketPirateTicket(); } catch { }
        try { SetupMarketTradeItem(); } catch { }

        // Unlike the calls above, this one is not wrapped, so an exception here escapes the
        // method.
        RefreshSpawnedTradeAndTicketEntries();

        if (PPlayerC != null)
        {
            MapController mapController = PPlayerC.GetComponent<MapController>();
            if (mapController != null && !string.IsNullOrEmpty(mapController.Map))
            {
                // Only updated when a map name is known, and only on jump panels that are
                // currently active; a hidden panel keeps its old text.
                string jumpTxt = TradeLocalizer.Get("map.jump_to", mapController.Map);
                if (MapJumpTextTMP != null && MapJumpGO != null && MapJumpGO.activeSelf) MapJumpTextTMP.text = jumpTxt;
                if (MapJumpTextTMPFullscreen != null && MapJumpGOFullscreen != null && MapJumpGOFullscreen.activeSelf) MapJumpTextTMPFullscreen.text = jumpTxt;
            }
        }
    }

    /// <summary>
    /// Searches in order: the canvas above SettingsGO, the canvas above MarketGO, then an active
    /// object at "Game/Canvas". The first hit is cached. A null result is not cached, so every
    /// later call searches again until one is found.
    /// </summary>
    private Transform GetGameCanvasTransform()
    {
        // Unity's overloaded null test means a destroyed canvas counts as missing and triggers a
        // new search.
        if (_cachedGameCanvas != null)
        {
            return _cachedGameCanvas;
        }
        if (SettingsGO != null)
        {
            Canvas selfCanvas = SettingsGO.GetComponentInParent<Canvas>(true);
            if (selfCanvas != null)
            {
                _cachedGameCanvas = selfCanvas.transform;
                return _cachedGameCanvas;
            }
        }
           
        if (MarketGO != null)
        {
            Canvas markCanvas = MarketGO.GetComponentInParent<Canvas>(true);
            if (markCanvas != null)
            {
                _cachedGameCanvas = markCanvas.transform;
                return _cachedGameCanvas;
            }
        }
          
        GameObject gameCanvasGo = GameObject.Find("Game/Canvas");
        if (gameCanvasGo != null)
        {
            _cachedGameCanvas = gameCanvasGo.transform;
            return _cachedGameCanvas;
        }
          
        return null;
    }

    /// <summary>
    /// Does nothing for an empty path or empty text. It resolves the path under the game canvas, or
    /// under this object when no canvas is found, and writes only the first TMP label found among
    /// the target's descendants, including inactive ones. The first legacy Text is written only
    /// when no TMP label exists.
    /// </summary>
    private void SetLocalizedChildText(string relativePath, string textValue)
    {
        if (string.IsNullOrEmpty(relativePath) || string.IsNullOrEmpty(textValue))
        {
            return;
        }

        Transform root = GetGameCanvasTransform() ?? transform;
        Transform target = root.Find(relativePath);
        if (target == null)
        {
            return;
        }

        TextMeshProUGUI tmp = target.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmp != null)
        {
            tmp.text = textValue;
            return;
        }

        Text unityText = target.GetComponentInChildren<Text>(true);
        if (unityText != null)
        {
            unityText.text = textValue;
        }
    }

    /// <summary>
    /// On the first run, inputs holding "1" are cleared so the "0" placeholder shows instead; later
    /// runs keep a "1". Whitespace-only text is emptied on every run. Example: text "1" becomes ""
    /// on the first call but stays "1" on the second.
    /// </summary>
    private void InitializeMarketAmountPlaceholders()
    {
        // Returning here leaves _marketAmountsInitialized false, so the one-time clearing of "1"
        // still happens on a later call.
        if (MarketGO == null) return;

        ItemInfo[] itemInfos = MarketGO.GetComponentsInChildren<ItemInfo>(true);
        foreach (ItemInfo itemInfo in itemInfos)
        {
            if (itemInfo == null || itemInfo.PaymentAmountINP == null) continue;

            if (!_marketAmountsInitialized && itemInfo.PaymentAmountINP.text == "1")
            {
                itemInfo.PaymentAmountINP.text = "";
            }
            else if (string.IsNullOrWhiteSpace(itemInfo.PaymentAmountINP.text))
            {
                itemInfo.PaymentAmountINP.text = "";
            }

            // The placeholder is set to "0" whether it is a TMP or a legacy Text graphic.
            if (itemInfo.PaymentAmountINP.placeholder is TextMeshProUGUI phTmp)
            {
                phTmp.text = "0";
            }
            else if (itemInfo.PaymentAmountINP.placeholder is UnityEngine.UI.Text phText)
            {
                phText.text = "0";
            }
        }
        // Set after the loop even when no ItemInfo was found, so later calls never clear a "1"
        // again.
        _marketAmountsInitialized = true;
    }

    /// <summary>
    /// Builds the HUD scale row once by cloning the JoystickSpeed row into the same panel, and
    /// reuses it on later calls. It copies the source rect, removes components inherited from the
    /// joystick row, relabels the row, rebinds the slider to the 0.65 to 1.45 range and applies the
    /// stored scale.
    /// </summary>
    private void SetupHudScaleSettingUI()
    {
        if (UISettingsSoundsButtonGO == null) return;
        Transform row = UISettingsSoundsButtonGO.transform.parent;
        if (row == null) return;
        Transform content = row.parent;
        if (content == null) return;
        Transform panel = content.parent;
        if (panel == null) return;

        Transform joystickSrc = panel.Find("JoystickSpeed");
        if (joystickSrc == null) return;

        Transform hudRowTr = panel.Find("HudScaleSetting");
        // Instantiating only when no row exists keeps repeated calls from adding duplicate rows.
        GameObject hudRow = hudRowTr != null ? hudRowTr.gameObject : UnityEngine.Object.Instantiate(joystickSrc.gameObject, panel);
        hudRow.name = "HudScaleSetting";

        RectTransform hudRt = hudRow.GetComponent<RectTransform>();
        RectTransform srcRt = joystickSrc.GetComponent<RectTransform>();
        if (hudRt != null)
        {
            if (srcRt != null)
            {
                hudRt.anchorMin = srcRt.anchorMin;
                hudRt.anchorMax = srcRt.anchorMax;
                hudRt.pivot = srcRt.pivot;
                hudRt.sizeDelta = srcRt.sizeDelta;
                hudRt.localScale = srcRt.localScale;
            }
            // Place to the right of Mobile UI slider
            hudRt.anchoredPosition = new Vector2(53.6f, -67.5f);
        }

        // Strip leftover JoystickSpeed drag handler and localization, then localize via TradeLocalizer
        UIDragForwarder[] dragForwarders = hudRow.GetComponentsInChildren<UIDragForwarder>(true);
        for (int i = 0; i < dragForwarders.Length; i++)
        {
            if (dragForwarders[i] != null)
            {
                // Destroy takes effect at the end of the frame, so these components still exist
                // for the rest of this call.
                UnityEngine.Object.Destroy(dragForwarders[i]);
            }
        }

        LocalizeStringEvent[] loc = hudRow.GetComponentsInChildren<LocalizeStringEvent>(true);
        for (int i = 0; i < loc.Length; i++)
        {
            if (loc[i] != null)
            {
                // Without this, the Unity refresh would write the joystick text back onto the
                // label that the manual block in RefreshAllInGameLocalizedTexts sets.
                UnityEngine.Object.Destroy(loc[i]);
            }
        }

        Transform text = hudRow.transform.Find("Text");
        if (text != null)
        {
            TextMeshProUGUI tmp = text.GetComponent<TextMeshProUGUI>();
            if (tmp != null)
            {
                tmp.enableAutoSizing = true;
                tmp.fontSizeMin = 3.2f;
                tmp.fontSizeMax = 6f;
                tmp.text = TradeLocalizer.Get("settings.hud_scale");
            }
        }

        // A fresh clone still carries "JoystickSpeedCount" and is renamed here; later calls find
        // it under "HudScaleCount".
        Transform countTr = hudRow.transform.Find("JoystickSpeedCount") ?? hudRow.transform.Find("HudScaleCount");
        if (countTr != null)
        {
            countTr.name = "HudScaleCount";
            _hudScaleValueText = countTr.GetComponent<TextMeshProUGUI>();
        }

        Slider hudSlider = null;
        Transform sliderTr = hudRow.transform.Find("Slider");
        if (sliderTr != null)
        {
            hudSlider = sliderTr.GetComponent<Slider>();
        }
        if (hudSlider == null)
        {
            hudSlider = hudRow.GetComponentInChildren<Slider>(true);
        }

        // Example: a stored 2.0 clamps to 1.45 and shows "145%", and a stored 0.8 shows "80%";
        // with no saved value it uses 1 and shows "100%".
        float hudStored = Mathf.Clamp(PlayerPrefs.GetFloat("HudElementsScale", 1f), 0.65f, 1.45f);
        if (_hudScaleValueText != null)
        {
            _hudScaleValueText.text = Mathf.RoundToInt(hudStored * 100f).ToString() + "%";
        }

        if (hudSlider != null)
        {
            // RemoveAllListeners does not remove listeners set in the inspector, so the cloned
            // joystick ones are switched Off individually.
            int hudListenerCount = hudSlider.onValueChanged.GetPersistentEventCount();
            for (int hi = 0; hi < hudListenerCount; hi++)
            {
                hudSlider.onValueChanged.SetPersistentListenerState(hi, UnityEventCallState.Off);
            }
            hudSlider.onValueChanged.RemoveAllListeners();

            hudSlider.wholeNumbers = false;
            hudSlider.minValue = 0.65f;
            hudSlider.maxValue = 1.45f;
            // Setting the value without notifying keeps this setup from calling the handler and
            // writing PlayerPrefs again.
            hudSlider.SetValueWithoutNotify(hudStored);
            hudSlider.onValueChanged.AddListener(OnHudScaleSliderChanged);
            _hudScaleSlider = hudSlider;
        }

        ApplyHudElementsScale(hudStored);
    }

    /// <summary>
    /// Clamps, saves, relabels and rescales on every slider move. Example: 1.004 saves 1.004 and
    /// shows RoundToInt(100.4) = "100%".
    /// </summary>
    public void OnHudScaleSliderChanged(float value)
    {
        float hudClamped = Mathf.Clamp(value, 0.65f, 1.45f);
        PlayerPrefs.SetFloat("HudElementsScale", hudClamped);
        if (_hudScaleValueText != null)
        {
            _hudScaleValueText.text = Mathf.RoundToInt(hudClamped * 100f).ToString() + "%";
        }
        ApplyHudElementsScale(hudClamped);
    }

    /// <summary>
    /// True when the user manually placed this element with Unlock UI and saved a layout — HUD scale should not override it.
    /// </summary>
    private bool IsMovablePositionSaved(RectTransform rt)
    {
        // The key is the element's saveKey or "UIPos_" plus its object name, and both the _X and
        // _Y entries must exist to count as saved.
        if (rt == null) return false;
        MovableUIObject movable = rt.GetComponent<MovableUIObject>();
        if (movable == null) return false;
        string key = !string.IsNullOrEmpty(movable.saveKey) ? movable.saveKey : "UIPos_" + rt.gameObject.name;
        return PlayerPrefs.HasKey(key + "_X") && PlayerPrefs.HasKey(key + "_Y");
    }

    /// <summary>
    /// Captures reference rect transforms used by HUD scaling.
    /// Safe to call when those objects are inactive.
    /// </summary>
    private void CaptureBaseHudRects()
    {
        // Bases are read only once, so every later scale is applied to the original sizes rather
        // than to already-scaled ones.
        if (_hudBaseCaptured) return;

        Transform root = GetGameCanvasTransform();
        Transform bottom = root != null ? root.Find("Full/Bottom (1)") : null;
        if (bottom == null)
        {
            GameObject bottomGo = GameObject.Find("Bottom (1)");
            if (bottomGo != null) bottom = bottomGo.transform;
        }

        _bottomSlotsRt = bottom != null ? bottom.Find("BottomSlots") as RectTransform : null;
        _hpBarRt = bottom != null ? bottom.Find("HpBar") as RectTransform : null;
        _tpBarRt = bottom != null ? bottom.Find("TpBar") as RectTransform : null;
        _centerButtonRt = null;
        if (bottom != null)
        {
            // Walks backwards and stops at index 1, so it takes the last child named "Image" and
            // never looks at the first child.
            for (int bi = bottom.childCount - 1; bi >= 1; bi--)
            {
                Transform child = bottom.GetChild(bi);
                if (child != null && child.name == "Image")
                {
                    _centerButtonRt = child as RectTransform;
                    break;
                }
            }
        }
        _centerAltRt = bottom != null ? bottom.Find("Center") as RectTransform : null;
        // The assigned BarsPCRect field takes precedence over the path lookup.
        _barsPcHpTpRt = BarsPCRect != null ? BarsPCRect : (root != null ? root.Find("CBottom/BarsPC") as RectTransform : null);
        _canvasCenterRt = root != null ? root.Find("Center") as RectTransform : null;

        // Capture goes ahead only if at least one of these five rects exists; the center alt and
        // canvas center rects alone do not count. Returning without the flag makes the next call
        // try again.
        if (_bottomSlotsRt == null && _hpBarRt == null && _tpBarRt == null && _centerButtonRt == null && _barsPcHpTpRt == null)
        {
            return;
        }

        _baseBottomSlotsScale = _bottomSlotsRt != null ? _bottomSlotsRt.localScale : Vector3.one;
        _baseHpBarScale = _hpBarRt != null ? _hpBarRt.localScale : Vector3.one;
        _baseTpBarScale = _tpBarRt != null ? _tpBarRt.localScale : Vector3.one;
        _baseCenterBtnScale = _centerButtonRt != null ? _centerButtonRt.localScale : Vector3.one;
        _baseCenterAltScale = _centerAltRt != null ? _centerAltRt.localScale : Vector3.one;
        _baseBarsPcHpTpScale = _barsPcHpTpRt != null ? _barsPcHpTpRt.localScale : Vector3.one;
        _baseCanvasCenterScale = _canvasCenterRt != null ? _canvasCenterRt.localScale : Vector3.one;
        _baseBottomSlotsPos = _bottomSlotsRt != null ? _bottomSlotsRt.anchoredPosition : Vector2.zero;
        _baseHpBarPos = _hpBarRt != null ? _hpBarRt.anchoredPosition : Vector2.zero;
        _baseTpBarPos = _tpBarRt != null ? _tpBarRt.anchoredPosition : Vector2.zero;
        _baseCenterBtnPos = _centerButtonRt != null ? _centerButtonRt.anchoredPosition : Vector2.zero;
        // Falls back to 55.83 when the rect is missing or reports a height of 1 or less.
        _baseBottomSlotsHeight = (_bottomSlotsRt != null && _bottomSlotsRt.rect.height > 1f)
            ? _bottomSlotsRt.rect.height
            : 55.83f;
        _baseBottomSlotsPivotY = _bottomSlotsRt != null ? _bottomSlotsRt.pivot.y : 0.5f;

        _hudBaseCaptured = true;
    }

    /// <summary>
    /// Scales the HUD elements (BottomSlots, HpBar, TpBar, center button, center alt, PC bars, canvas center) from captured bases.
    /// </summary>
    /// <param name="scale">Clamped to 0.65–1.45.</param>
    public void ApplyHudElementsScale(float scale)
    {
        // Captures the bases on first use; if nothing was found, the method does nothing.
        CaptureBaseHudRects();
        if (!_hudBaseCaptured) return;

        scale = Mathf.Clamp(scale, 0.65f, 1.45f);

        if (_bottomSlotsRt != null)
        {
            _bottomSlotsRt.localScale = _baseBottomSlotsScale * scale;
            // Only reposition when user hasn't manually saved a custom layout via Layout mode.
            if (!IsMovablePositionSaved(_bottomSlotsRt) || Mathf.Abs(_baseBottomSlotsPos.y - 30f) < 15f)
            {
                // Lifts the slots by height × pivotY × (scale − 1), which keeps their bottom edge
                // in place while scaling about the pivot. Example: 55.83 × 0.5 × 0.2 ≈ 5.58 up at
                // a scale of 1.2.
                _bottomSlotsRt.anchoredPosition = new Vector2(
                    _baseBottomSlotsPos.x,
                    _baseBottomSlotsPos.y + _baseBottomSlotsHeight * _baseBottomSlotsPivotY * (scale - 1f)
                );
            }
        }
        // Example at a scale of 1.2: the lift is 55.83 × 0.2 ≈ 11.17 and the spread is 56 × 0.2 =
        // 11.2. At 0.8 the spread stays 0 while the lift is about −11.17, so the bars move down
        // but not inward.
        float anchorLift = _baseBottomSlotsHeight * (scale - 1f);
        float horizontalSpread = 56f * Mathf.Max(0f, scale - 1f);

        if (_hpBarRt != null)
        {
            _hpBarRt.localScale = _baseHpBarScale * scale;
            if (!IsMovablePositionSaved(_hpBarRt) || Mathf.Abs(_baseHpBarPos.y - 79.34f) < 15f)
            {
                // The HP bar moves left and the TP bar moves right by the same spread, so the gap
                // between them widens as the center grows.
                _hpBarRt.anchoredPosition = new Vector2(
                    _baseHpBarPos.x - horizontalSpread,
                    _baseHpBarPos.y + anchorLift
                );
            }
        }
        if (_tpBarRt != null)
        {
            _tpBarRt.localScale = _baseTpBarScale * scale;
            if (!IsMovablePositionSaved(_tpBarRt) || Mathf.Abs(_baseTpBarPos.y - 78.94f) < 15f)
            {
                _tpBarRt.anchoredPosition = new Vector2(
                    _baseTpBarPos.x + horizontalSpread,
                    _baseTpBarPos.y + anchorLift
                );
            }
        }
        if (_centerButtonRt != null)
        {
            _centerButtonRt.localScale = _baseCenterBtnScale * scale;
            if (!IsMovablePositionSaved(_centerButtonRt) || Mathf.Abs(_baseCenterBtnPos.y - 82.91f) < 15f)
            {
                _centerButtonRt.anchoredPosition = new Vector2(
                    _baseCenterBtnPos.x,
                    _baseCenterBtnPos.y + anchorLift
                );
            }
        }
        // These three rects are only scaled, never repositioned.
        if (_centerAltRt != null)
        {
            _centerAltRt.localScale = _baseCenterAltScale * scale;
        }
        if (_barsPcHpTpRt != null)
        {
            _barsPcHpTpRt.localScale = _baseBarsPcHpTpScale * scale;
        }
        if (_canvasCenterRt != null)
        {
            _canvasCenterRt.localScale = _baseCanvasCenterScale * scale;
        }
    }

    /// <summary>
    /// Converts and masks the three minimaps once, guarded by a flag, but runs the responsive
    /// resize handling on every call. The movable objects are gathered a single time and shared by
    /// all three conversions.
    /// </summary>
    private void FixMinimapAndResponsiveLayout()
    {
        if (!_minimapLayoutFixed)
        {
            Transform root = GetGameCanvasTransform() ?? transform;
            Transform fullScreenMinimap = root.Find("FullScreenMinimap");
            Transform extraMap = root.Find("ExtraMap");
            // A missing child, or one without a RectTransform, reaches the conversion calls below
            // as null through the "as" casts.
            Transform map = root.Find("Map");

            MovableUIObject[] movableObjects = UnityEngine.Object.FindObjectsByType<MovableUIObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            ConvertMinimapToTopRightAnchor(fullScreenMinimap as RectTransform, movableObjects);
            ConvertMinimapToTopRightAnchor(extraMap as RectTransform, movableObjects);
            ConvertMinimapToTopRightAnchor(map as RectTransform, movableObjects);

            // Mask any direct child Image (map background) so it can't overflow the minimap frame.
            // Inset 2px so a thin outline frame stays visible around the clipped zoom map.
            WrapMinimapContentsWithMask(fullScreenMinimap, 2f, 2f);
            WrapMinimapContentsWithMask(extraMap, 2f, 2f);
            // Tighten small HUD minimap clip (1.5px) so white corners don't peek past rounded frame.
            WrapMinimapContentsWithMask(map, 1.5f, 1.5f);

            // Set even when none of the minimaps were found, so later calls never try the
            // conversion again.
            _minimapLayoutFixed = true;
        }

        // Runs on every call, whether or not the one-time minimap work just happened.
        HandleResponsiveScreenResize();
    }
}
