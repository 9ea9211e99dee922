using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Settings;
using System.Collections.Generic;

/// <summary>
/// Pill-style language picker; it fills in missing Lang_ buttons in the panel and keeps the pill
/// label in step with language changes.
/// </summary>
public class LanguageDropdownController : MonoBehaviour
{
    [Header("UI Bilesenleri")]
    public Button pillButton;              // Butona basılınca tetikleyeceğimiz buton
    public TextMeshProUGUI pillText;       // Üzerindeki "Türkçe v" yazacağımız TextField
    public GameObject dropdownPanel;       // Dil seçim paneli (LanguageDropDownPanel)

    // Placeholder (geçici) paneldeki dillerin tam isimleri. Hangi kod hangi isim: tr=Türkçe, en=English, de=Deutsch, fr=Français, pl=Polski, pt-BR=Português, it=Italiano, sq-AL=Shqip.
    static readonly Dictionary<string, string> LanguageNames = new Dictionary<string, string>
    {
        { "tr", "Türkçe" },
        { "en", "English" },
        { "de", "Deutsch" },
        { "fr", "Français" },
        { "pl", "Polski" },
        { "pt-BR", "Português" },
        { "it", "Italiano" },
        { "sq-AL", "Shqip" }
    };

    // Panel'de bulunması gereken tüm diller (GameObject adı = Lang_ + code).
    static readonly string[] OrderedLanguageCodes = { "tr", "en", "de", "fr", "pl", "pt-BR", "it", "sq-AL" };

    void Awake()
    {
        // Also called in Start, but _buttonsEnsured makes every call after the first do nothing.
        EnsureLanguageButtons();
        SetupListeners();
    }

    private bool _buttonsEnsured = false;

    void Start()
    {
        // Paneldeki hazır olan butonları otomatik olarak bul.
        // Eğer Editör'deki panelde her buton için obje açılmamışsa, biz ilk butonu şablon alarak kopyalarını çıkarırız.
        EnsureLanguageButtons();
        SetupListeners();
        
        // Dropdown menüden açılmadığı için doğrudan kaydedilen dilden etiketi güncelle
        string savedLang = PlayerPrefs.GetString("Language", "tr");
        UpdatePillLabel(savedLang);

        if (dropdownPanel != null)
            dropdownPanel.SetActive(false);

        // Subscribe to change events
        if (LanguageController.Instance != null)
        {
            // Subscribes only if the controller's Awake has already run; the static event below
            // covers the case where it has not.
            LanguageController.Instance.OnLanguageChanged += OnLanguageChangedHandler;
        }
        // The instance and global events can both fire for one change; the handler only sets text,
        // so a repeat is harmless.
        LanguageController.OnGlobalLanguageChanged += OnLanguageChangedHandler;
    }

    void OnDestroy()
    {
        if (LanguageController.Instance != null)
        {
            LanguageController.Instance.OnLanguageChanged -= OnLanguageChangedHandler;
        }
        LanguageController.OnGlobalLanguageChanged -= OnLanguageChangedHandler;
    }

    private void EnsureLanguageButtons()
    {
        // Runs once; if there is no panel, the method returns without setting the flag.
        if (_buttonsEnsured || dropdownPanel == null)
            return;

        Button[] existingButtons = dropdownPanel.GetComponentsInChildren<Button>(true);
        Button template = null;
        // Scene'de bulunan dil butonlari (Lang_XX) ile tamamlanan koda göre eşleştirme
        Dictionary<string, Button> found = new Dictionary<string, Button>(System.StringComparer.OrdinalIgnoreCase);

        foreach (Button b in existingButtons)
        {
            if (b == null) continue;
            // The code is the object name with "Lang_" stripped, so "Lang_pt-BR" maps to "pt-BR";
            // a button without the prefix keys under its full name.
            string code = b.gameObject.name.Replace("Lang_", "").Trim();
            if (!found.ContainsKey(code))
                found[code] = b;
            // Sablon: Lang_ ile baslayan ilk buton
            if (template == null && b.gameObject.name.StartsWith("Lang_", System.StringComparison.OrdinalIgnoreCase))
                template = b;
        }

        // If no button is named Lang_, the first button found serves as the template for copies.
        if (template == null && existingButtons.Length > 0)
            template = existingButtons[0];
        if (template == null)
        {
            // With no button to copy, nothing can be created, so the step is marked done.
            _buttonsEnsured = true;
            return;
        }

        int created = 0;

        // Ilk butonun pozisyonunu referans al
        RectTransform firstRT = template.GetComponent<RectTransform>();
        float firstY = firstRT != null ? firstRT.anchoredPosition.y : 0f;

        // Varsayilan satir araligi: sablon butonun yuksekligi + padding
        float rowSpacing = 0f;
        // Once var olan butonlarin Y pozisyonlarını topla, aralık hesapla
        List<float> existingYPositions = new List<float>();
        foreach (var kvp in found)
        {
            RectTransform srt = kvp.Value.GetComponent<RectTransform>();
            if (srt != null)
                existingYPositions.Add(srt.anchoredPosition.y);
        }
        existingYPositions.Sort((a, b) => b.CompareTo(a)); // Azalan
        if (existingYPositions.Count > 0)
            firstY = existingYPositions[existingYPositions.Count - 1]; // En asagidaki
        if (existingYPositions.Count >= 2)
            rowSpacing = Mathf.Abs(existingYPositions[0] - existingYPositions[1]);
        // Aralik bulunamadiysa sablon butonun yuksekligini kullan
        if (rowSpacing < 1f && firstRT != null)
            rowSpacing = Mathf.Max(22f, firstRT.rect.height + 4f);

        // Eger LayoutGroup varsa Y'ler otomatik hesaplanir; yoksa manuel
        VerticalLayoutGroup layoutGroup = dropdownPanel.GetComponent<VerticalLayoutGroup>();
        if (layoutGroup != null && firstRT != null)
        {
            rowSpacing = Mathf.Max(rowSpacing, firstRT.rect.height + layoutGroup.spacing);
        }

        foreach (string code in OrderedLanguageCodes)
        {
            // Only codes with no matching button are created, and each new row goes one step
            // further down.
            if (!found.ContainsKey(code))
            {
                GameObject newObj = Object.Instantiate(template.gameObject, dropdownPanel.transform);
                newObj.name = "Lang_" + code;
                newObj.SetActive(true);

                TextMeshProUGUI lbl = newObj.GetComponentInChildren<TextMeshProUGUI>(true);
                if (lbl != null && LanguageNames.TryGetValue(code, out string nativeName))
                    lbl.text = nativeName;

                // Layout group yoksa Y pozisyonunu manuel ayarla
                if (layoutGroup == null)
                {
                    RectTransform nRT = newObj.GetComponent<RectTransform>();
                    if (nRT != null)
                    {
                        Vector2 pos = nRT.anchoredPosition;
                        // The nth new button sits n rows below the lowest existing one; for
                        // example firstY -60, spacing 30 and the second new button give -120.
                        pos.y = firstY - rowSpacing * (created + 1);
                        nRT.anchoredPosition = pos;
                    }
                }
                created++;
            }
        }

        if (created > 0)
        {
            RectTransform panelRT = dropdownPanel.GetComponent<RectTransform>();
            if (panelRT != null)
            {
                // The panel grows by one row for each added button; for example 3 new buttons at
                // spacing 30 add 90.
                float totalNewHeight = rowSpacing * created;
                Vector2 size = panelRT.sizeDelta;
                size.y += totalNewHeight;
                panelRT.sizeDelta = size;

                // Layout group yoksa panelin aşağı kaymaması için pivot'a göre offset
                if (layoutGroup == null && panelRT.pivot.y < 0.9f)
                {
                    Vector2 anchoredPos = panelRT.anchoredPosition;
                    // With pivot 0.5 and 90 added, the panel moves down by 45 and every button
                    // moves up by 45.
                    anchoredPos.y -= totalNewHeight * (1f - panelRT.pivot.y);
                    panelRT.anchoredPosition = anchoredPos;
                    
                    // Yeni butonlari da ayni oranda yukari kaydir
                    Button[] allButtons = dropdownPanel.GetComponentsInChildren<Button>(true);
                    foreach (Button ab in allButtons)
                    {
                        RectTransform abRT = ab.GetComponent<RectTransform>();
                        if (abRT != null)
                        {
                            Vector2 bPos = abRT.anchoredPosition;
                            bPos.y += totalNewHeight * (1f - panelRT.pivot.y);
                            abRT.anchoredPosition = bPos;
                        }
                    }
                }
            }
            // Forces the layout to recalculate now, so the new buttons have their positions before
            // the panel is first shown.
            LayoutRebuilder.ForceRebuildLayoutImmediate(dropdownPanel.GetComponent<RectTransform>());
        }

        _buttonsEnsured = true;
    }

    private void SetupListeners()
    {
        if (pillButton != null)
        {
            // RemoveAllListeners also drops listeners assigned in the Inspector; clearing first
            // keeps repeated setup calls from adding duplicates.
            pillButton.onClick.RemoveAllListeners();
            pillButton.onClick.AddListener(ToggleDropdown);
        }

        if (dropdownPanel != null)
        {
            // EnsureLanguageButtons'u tekrar cagir: Awake'te layout henuz hesaplanmamis olabilir
            EnsureLanguageButtons();

            // Panel içindeki tüm diller için tıklama olayı bağla (EnsureLanguageButtons kopyalarını da içerir)
            Button[] buttons = dropdownPanel.GetComponentsInChildren<Button>(true);
            foreach (Button b in buttons)
            {
                // A button's code comes from its name, so renaming a button changes the language
                // it selects.
                string code = b.gameObject.name.Replace("Lang_", "").Trim();
                // Each button's lambda gets its own copy of the code.
                string capturedCode = code;
                b.onClick.RemoveAllListeners();
                b.onClick.AddListener(() => SelectLanguage(capturedCode));
            }
        }
    }

    private void OnLanguageChangedHandler(string newCode)
    {
        UpdatePillLabel(newCode);
    }

    /// <summary>
    /// Panel'i açıp kapatır.
    /// OnClick'e bunu atayın
    /// </summary>
    public void ToggleDropdown()
    {
        if (dropdownPanel != null)
        {
            bool isActive = !dropdownPanel.activeSelf;
            if (isActive)
            {
                // Panel'in UI da dogru siralandigini garanti et ve event'leri yeniden baglamayi dene
                dropdownPanel.transform.SetAsLastSibling();
                // Listeners are rebound every time the panel opens, to cover buttons added after
                // Awake.
                SetupListeners();
            }
            dropdownPanel.SetActive(isActive);
        }
    }

    /// <summary>
    /// Butona tıklandığında çağrılacak: Dili sistemden değiştirir ve üzerindeki yazıyı günceller.
    /// Butonların OnClick'ine parametre olarak kendi dil kodlarını (ör: "sq-AL") verin.
    /// </summary>
    public void SelectLanguage(string code)
    {
        // The label is updated before the controller runs, so it already shows the clicked
        // language.
        UpdatePillLabel(code);

        if (LanguageController.Instance != null)
        {
            LanguageController.Instance.SetLanguage(code);
        }
        else
        {
            // LanguageController henuz olusturulmamissa sahneden bul
            var lc = FindFirstObjectByType<LanguageController>();
            if (lc != null)
            {
                lc.SetLanguage(code);
            }
            else
            {
                // Son care: PlayerPrefs'e kaydet + Locale'i dogrudan degistir + event tetikle
                PlayerPrefs.SetString("Language", code);
                PlayerPrefs.Save();

                var availableLocales = LocalizationSettings.AvailableLocales?.Locales;
                if (availableLocales != null)
                {
                    // This fallback uses an exact, case-sensitive match, unlike the controller's
                    // prefix matching.
                    var locale = availableLocales.Find(x => x.Identifier.Code == code);
                    if (locale != null)
                        LocalizationSettings.SelectedLocale = locale;
                }
                // The static notify reaches listeners even when no controller instance exists.
                LanguageController.NotifyLanguageChanged(code);
            }
        }

        if (dropdownPanel != null)
        {
            dropdownPanel.SetActive(false); // Dilden sonra da panel kapanır
        }
    }

    /// <summary>
    /// Ana butondaki yazıyı "Türkçe v" gibi dile göre güncelleyen fonksiyon.
    /// Diğer sistemlerden (ör. LanguageController) herhangi bir dil değişiminden sonra çağrılabilir.
    /// </summary>
    public void UpdatePillLabel(string code)
    {
        if (pillText == null) return;

        // Unknown codes show "Türkçe", except codes starting with "sq", which show "Shqip".
        if (!string.IsNullOrEmpty(code) && LanguageNames.TryGetValue(code, out string nativeName))
        {
            pillText.text = nativeName + "  <size=10>v</size>"; // e.g. "English  v" veya "Deutsch  v"
        }
        else if (!string.IsNullOrEmpty(code) && code.StartsWith("sq", System.StringComparison.OrdinalIgnoreCase))
        {
            pillText.text = "Shqip  <size=10>v</size>";
        }
        else
        {
            pillText.text = "Türkçe  <size=10>v</size>";
        }
    }
}
