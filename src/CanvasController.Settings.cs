using LeagueOfSea.Trade;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

/// <summary>
/// The visual effects, auto decline trade and language rows of the settings panel. A row missing
/// from the panel is made from an existing one, as SetupHudScaleSettingUI makes the HUD scale row.
/// </summary>
public partial class CanvasController : MonoBehaviour
{
    private void SetupVisualEffectsSettingUI()
    {
        UISettingsVisualEffectsButtonGO = SetupSettingsToggleRow(UISettingsVisualEffectsButtonGO, "VisualEffects", "settings.vfx",
            new Vector2(53.6f, -87.5f), SettingsVisualEffects);
        if (UISettingsVisualEffectsButtonGO != null)
        {
            UISettingsVisualEffectsButtonGO.SetActive(SettingsVisualEffects_bool);
        }
    }

    private void SetupAutoDeclineTradeSettingUI()
    {
        UISettingsAutoDeclineTradeButtonGO = SetupSettingsToggleRow(UISettingsAutoDeclineTradeButtonGO, "AutoDeclineTrade", "settings.auto_decline_trade",
            new Vector2(53.6f, -107.5f), SettingsAutoDeclineTrade);
        if (UISettingsAutoDeclineTradeButtonGO != null)
        {
            UISettingsAutoDeclineTradeButtonGO.SetActive(SettingsAutoDeclineTrade_bool);
        }
    }

    /// <summary>
    /// SeaMapEnhancer follows the switch through OnVisualEffectsToggled.
    /// </summary>
    public void SettingsVisualEffects()
    {
        if (SettingsVisualEffects_bool)
        {
            SettingsVisualEffects_bool = false;
            PlayerPrefs.SetInt("VisualEffects", 0);
        }
        else
        {
            SettingsVisualEffects_bool = true;
            PlayerPrefs.SetInt("VisualEffects", 1);
        }

        VisualEffectsEnabled = SettingsVisualEffects_bool;
        if (UISettingsVisualEffectsButtonGO != null)
        {
            UISettingsVisualEffectsButtonGO.SetActive(SettingsVisualEffects_bool);
        }
        OnVisualEffectsToggled?.Invoke(SettingsVisualEffects_bool);
    }

    /// <summary>
    /// TradeManager reads SettingsAutoDeclineTrade_bool when an invitation arrives.
    /// </summary>
    public void SettingsAutoDeclineTrade()
    {
        if (SettingsAutoDeclineTrade_bool)
        {
            SettingsAutoDeclineTrade_bool = false;
            PlayerPrefs.SetInt("AutoDeclineTrade", 0);
        }
        else
        {
            SettingsAutoDeclineTrade_bool = true;
            PlayerPrefs.SetInt("AutoDeclineTrade", 1);
        }

        if (UISettingsAutoDeclineTradeButtonGO != null)
        {
            UISettingsAutoDeclineTradeButtonGO.SetActive(SettingsAutoDeclineTrade_bool);
        }
    }

    /// <summary>
    /// The settings panel, three parents up from the sounds checkmark, as SetupHudScaleSettingUI
    /// and RefreshAllInGameLocalizedTexts climb.
    /// </summary>
    private Transform GetSettingsPanel()
    {
        if (UISettingsSoundsButtonGO == null) return null;
        Transform row = UISettingsSoundsButtonGO.transform.parent;
        if (row == null || row.parent == null) return null;
        return row.parent.parent;
    }

    /// <summary>
    /// Wires a toggle row of the settings panel and returns its checkmark. With no checkmark set in
    /// the inspector the row is the panel's child rowName, or else a copy of the sounds row placed
    /// at anchoredPosition. The row's button calls onClick only, and its label comes from
    /// TradeLocalizer, as RefreshAllInGameLocalizedTexts sets it.
    /// </summary>
    private GameObject SetupSettingsToggleRow(GameObject checkmark, string rowName, string labelKey, Vector2 anchoredPosition, UnityAction onClick)
    {
        GameObject row;
        if (checkmark != null)
        {
            if (checkmark.transform.parent == null) return checkmark;
            row = checkmark.transform.parent.gameObject;
        }
        else
        {
            Transform panel = GetSettingsPanel();
            if (panel == null) return null;

            Transform rowTr = panel.Find(rowName);
            if (rowTr != null)
            {
                row = rowTr.gameObject;
            }
            else
            {
                row = UnityEngine.Object.Instantiate(UISettingsSoundsButtonGO.transform.parent.gameObject, panel);
                row.name = rowName;
                RectTransform rowRt = row.GetComponent<RectTransform>();
                if (rowRt != null)
                {
                    rowRt.anchoredPosition = anchoredPosition;
                }
            }

            Transform checkTr = row.transform.Find(UISettingsSoundsButtonGO.name);
            if (checkTr == null) return null;
            checkmark = checkTr.gameObject;
        }

        // Localization copied from the sounds row would turn the label back into its text.
        LocalizeStringEvent[] loc = row.GetComponentsInChildren<LocalizeStringEvent>(true);
        for (int i = 0; i < loc.Length; i++)
        {
            if (loc[i] != null)
            {
                UnityEngine.Object.Destroy(loc[i]);
            }
        }

        TextMeshProUGUI label = row.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label != null)
        {
            label.text = TradeLocalizer.Get(labelKey);
        }

        Button button = row.GetComponentInChildren<Button>(true);
        if (button != null)
        {
            // Listeners set in the inspector (the sounds row's, on a copy) are switched off too.
            int listenerCount = button.onClick.GetPersistentEventCount();
            for (int i = 0; i < listenerCount; i++)
            {
                button.onClick.SetPersistentListenerState(i, UnityEventCallState.Off);
            }
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClick);
        }

        return checkmark;
    }

    /// <summary>
    /// The language row: the panel's "LanguageSetting", or else a copy of the "JoystickSpeed" row
    /// whose slider gives way to a copy of the camera width dropdown. The dropdown lists
    /// TradeLocalizer's languages in its order.
    /// </summary>
    private void SetupLanguageSettingUI()
    {
        Transform panel = GetSettingsPanel();
        if (panel == null) return;

        Transform langRowTr = panel.Find("LanguageSetting");
        GameObject langRow;
        if (langRowTr != null)
        {
            langRow = langRowTr.gameObject;
        }
        else
        {
            Transform joystickSrc = panel.Find("JoystickSpeed");
            if (joystickSrc == null || CameraWidthDropdown == null) return;

            langRow = UnityEngine.Object.Instantiate(joystickSrc.gameObject, panel);
            langRow.name = "LanguageSetting";
            RectTransform langRt = langRow.GetComponent<RectTransform>();
            if (langRt != null)
            {
                langRt.anchoredPosition = new Vector2(53.6f, -127.5f);
            }

            GameObject dropdownGO = UnityEngine.Object.Instantiate(CameraWidthDropdown.gameObject, langRow.transform);
            dropdownGO.name = "LanguageDropdown";
            Slider slider = langRow.GetComponentInChildren<Slider>(true);
            if (slider != null)
            {
                RectTransform sliderRt = slider.GetComponent<RectTransform>();
                RectTransform dropdownRt = dropdownGO.GetComponent<RectTransform>();
                if (sliderRt != null && dropdownRt != null)
                {
                    dropdownRt.anchorMin = sliderRt.anchorMin;
                    dropdownRt.anchorMax = sliderRt.anchorMax;
                    dropdownRt.pivot = sliderRt.pivot;
                    dropdownRt.anchoredPosition = sliderRt.anchoredPosition;
                    dropdownRt.sizeDelta = sliderRt.sizeDelta;
                }
                UnityEngine.Object.Destroy(slider.gameObject);
            }

            Transform countTr = langRow.transform.Find("JoystickSpeedCount");
            if (countTr != null)
            {
                UnityEngine.Object.Destroy(countTr.gameObject);
            }

            // The copy carries the joystick row's drag handler, which does not belong here.
            UIDragForwarder[] dragForwarders = langRow.GetComponentsInChildren<UIDragForwarder>(true);
            for (int i = 0; i < dragForwarders.Length; i++)
            {
                if (dragForwarders[i] != null)
                {
                    UnityEngine.Object.Destroy(dragForwarders[i]);
                }
            }

            LocalizeStringEvent[] loc = langRow.GetComponentsInChildren<LocalizeStringEvent>(true);
            for (int i = 0; i < loc.Length; i++)
            {
                if (loc[i] != null)
                {
                    UnityEngine.Object.Destroy(loc[i]);
                }
            }
        }

        Transform text = langRow.transform.Find("Text");
        if (text != null)
        {
            TextMeshProUGUI tmp = text.GetComponent<TextMeshProUGUI>();
            if (tmp != null)
            {
                tmp.text = TradeLocalizer.Get("settings.language");
            }
        }

        TMP_Dropdown dropdown = langRow.GetComponentInChildren<TMP_Dropdown>(true);
        if (dropdown == null) return;

        // The copied dropdown's inspector listeners (the camera width handler) are switched off.
        int listenerCount = dropdown.onValueChanged.GetPersistentEventCount();
        for (int i = 0; i < listenerCount; i++)
        {
            dropdown.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
        dropdown.onValueChanged.RemoveAllListeners();

        dropdown.options.Clear();
        foreach (string languageName in TradeLocalizer.LanguageDisplayNames)
        {
            dropdown.options.Add(new TMP_Dropdown.OptionData(languageName));
        }

        _languageDropdownInitializing = true;
        dropdown.SetValueWithoutNotify(TradeLocalizer.GetLanguageIndex(LanguageController.GetCurrentLanguageCode()));
        dropdown.RefreshShownValue();
        _languageDropdownInitializing = false;

        dropdown.onValueChanged.AddListener(OnSettingsLanguageDropdownChanged);
        _settingsLanguageDropdown = dropdown;
    }

    /// <summary>
    /// Applies the chosen language through LanguageController; with none in the scene the code is
    /// saved and announced directly, as LanguageDropdownController does.
    /// </summary>
    public void OnSettingsLanguageDropdownChanged(int index)
    {
        if (_languageDropdownInitializing) return;
        if (index < 0 || index >= TradeLocalizer.LanguageCodes.Length) return;

        string code = TradeLocalizer.LanguageCodes[index];
        LanguageController languageController = LanguageController.Instance != null
            ? LanguageController.Instance
            : FindFirstObjectByType<LanguageController>();

        if (languageController != null)
        {
            languageController.SetLanguage(code);
        }
        else
        {
            PlayerPrefs.SetString("Language", code);
            PlayerPrefs.Save();
            LanguageController.NotifyLanguageChanged(code);
        }
    }

    /// <summary>
    /// Every language change, from any picker, refreshes the game's texts once subscribed.
    /// </summary>
    private void SubscribeLanguageEvents()
    {
        if (_languageEventsSubscribed) return;

        LanguageController.OnGlobalLanguageChanged += HandleGlobalLanguageChanged;
        _languageEventsSubscribed = true;
    }

    private void HandleGlobalLanguageChanged(string languageCode)
    {
        RefreshAllInGameLocalizedTexts();
    }

    private void OnDestroy()
    {
        if (_languageEventsSubscribed)
        {
            LanguageController.OnGlobalLanguageChanged -= HandleGlobalLanguageChanged;
            _languageEventsSubscribed = false;
        }
    }
}
