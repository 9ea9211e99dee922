using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class LanguageController : MonoBehaviour
{
    public static LanguageController Instance { get; private set; }

    /// <summary>PlayerPrefs Language ile uyumlu; Locale yokken ama kayıtlıyken bile doğru kod.</summary>
    public static string GetCurrentLanguageCode()
    {
        // The selected locale wins over the saved preference; PlayerPrefs is read only when no
        // locale with a non-empty code is selected yet.
        var locale = LocalizationSettings.SelectedLocale;
        if (locale != null && !string.IsNullOrEmpty(locale.Identifier.Code))
            return locale.Identifier.Code;
        return PlayerPrefs.GetString("Language", "tr");
    }

    /// <summary>Sahne/UI objeleri disabled iken localization geç kalsa bile dil parametrelerini hemen yayin.</summary>
    public static void NotifyLanguageChanged(string languageCode)
    {
        // Empty or null codes fall back to "tr", so listeners never receive an empty code.
        if (string.IsNullOrEmpty(languageCode))
            languageCode = "tr";
        OnGlobalLanguageChanged?.Invoke(languageCode);
    }

    public event Action<string> OnLanguageChanged;

    /// <summary>Inactive UI objelerine bile dil degisimi gider. Parametre = Locale::Code (ornek: tr, en, de, fr, pl, pt-BR, it, sq-AL).</summary>
    public static event Action<string> OnGlobalLanguageChanged;
    public GameObject ChooseLanguagePage;

    private string _pendingLanguageCode;
    private bool _subscribedInitCompleted;

    /// <summary>
    /// The first instance becomes the singleton; later instances leave Instance unchanged and are
    /// not destroyed.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
    }

    private System.Collections.IEnumerator Start()
    {
        // Waits for localization setup so the saved code can be matched against the available
        // locales.
        yield return LocalizationSettings.InitializationOperation;

        // İlk açılışta dil seçilmemiş ise otomatik "tr" kaydet.
        if (!PlayerPrefs.HasKey("Language"))
        {
            PlayerPrefs.SetString("Language", "tr");
            PlayerPrefs.Save();
        }

        // Start sonunda kayıtlı dili uygula.
        SetLanguage(PlayerPrefs.GetString("Language", "tr"));
    }

    /// <summary>
    /// Dil degistir ve kaydet. Inactive (disabled) GameObject'te coroutine calismaz; bu durumda anlik uygular veya dil hazir olunca uygular.
    /// </summary>
    public void SetLanguage(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode))
            languageCode = "tr";

        // Kept so that a later, delayed apply uses the latest requested code, not the one from an
        // earlier call.
        _pendingLanguageCode = languageCode;
        PlayerPrefs.SetString("Language", languageCode);
        PlayerPrefs.Save();

        // Localization zaten hazirsa aninda uygula (disabled obje sorun degil).
        if (LocalizationSettings.InitializationOperation.IsDone)
        {
            // The code actually applied can differ from the request, for example "pt" resolving to
            // "pt-BR", so listeners receive the resolved code.
            var applied = ApplyLocaleImmediate(languageCode);
            OnLanguageChanged?.Invoke(applied);
            OnGlobalLanguageChanged?.Invoke(applied);
            return;
        }

        // Localization henuz hazir degilse: tiklanan kodla hemen bildir (kullanici tikladigi dili gosterir).
        OnLanguageChanged?.Invoke(languageCode);
        OnGlobalLanguageChanged?.Invoke(languageCode);

        // Coroutines cannot start on an inactive object, so an inactive controller hooks the init
        // completion instead.
        if (isActiveAndEnabled)
        {
            StartCoroutine(SetLanguageRoutine(languageCode));
            return;
        }

        // The flag stops repeated calls from stacking handlers; only the last pending code gets
        // applied.
        if (!_subscribedInitCompleted)
        {
            _subscribedInitCompleted = true;
            LocalizationSettings.InitializationOperation.Completed += _ => OnLocalizationInitialized();
        }
    }

    private void OnLocalizationInitialized()
    {
        // Clearing the flag lets a later inactive call subscribe again.
        _subscribedInitCompleted = false;
        if (!string.IsNullOrEmpty(_pendingLanguageCode))
        {
            var applied = ApplyLocaleImmediate(_pendingLanguageCode);
            OnLanguageChanged?.Invoke(applied);
            OnGlobalLanguageChanged?.Invoke(applied);
        }
    }

    /// <summary>
    /// Locale'i aninda uygular (coroutine yok). Inactive (disabled) objede de calisir.
    /// Kullanici hangi dili sectiyse PlayerPrefs ve tum listenerlar onu kullanmali; fallback uygulanirsa gercek yerel kod kaydedilir.
    /// </summary>
    private string ApplyLocaleImmediate(string languageCode)
    {
        var availableLocales = LocalizationSettings.AvailableLocales?.Locales;
        if (availableLocales == null)
            return languageCode;

        // An exact case-insensitive match is tried first; a prefix match follows, so "sq" finds
        // "sq-AL".
        var locale = availableLocales.Find(x =>
            string.Equals(x.Identifier.Code, languageCode, StringComparison.OrdinalIgnoreCase));
        if (locale == null)
            locale = availableLocales.Find(x =>
                x.Identifier.Code.StartsWith(languageCode, StringComparison.OrdinalIgnoreCase));
        if (locale != null)
        {
            LocalizationSettings.SelectedLocale = locale;
            // The resolved code overwrites the requested one in PlayerPrefs, so the next start
            // loads the exact locale code.
            PlayerPrefs.SetString("Language", locale.Identifier.Code);
            PlayerPrefs.Save();
            return locale.Identifier.Code;
        }
        // If no locale matches, the requested code is returned unchanged and the selected locale
        // stays as it was.
        return languageCode;
    }

    private System.Collections.IEnumerator SetLanguageRoutine(string languageCode)
    {
        if (!LocalizationSettings.InitializationOperation.IsDone)
            yield return LocalizationSettings.InitializationOperation;

        // A newer request made during the wait overrides the code this coroutine was started with.
        string toApply = !string.IsNullOrEmpty(_pendingLanguageCode) ? _pendingLanguageCode : languageCode;
        var applied = ApplyLocaleImmediate(toApply);
        OnLanguageChanged?.Invoke(applied);
        OnGlobalLanguageChanged?.Invoke(applied);
    }

    public void OpenChooseLanguagePage()
    {
        if (ChooseLanguagePage != null)
        {
            ChooseLanguagePage.SetActive(true);
        }
    }
    public void CloseChooseLanguagePage()
    {
        if (ChooseLanguagePage != null)
        {
            ChooseLanguagePage.SetActive(false);
        }
    }


}
