/*
 * Drives the login and register screens. It wires the buttons to ClientManager's Login and
 * Register calls, switches between the two pages, and writes localized text into labels it finds
 * by hierarchy path. It also lists saved accounts as clickable rows, built from a template or in
 * code. Language updates come from three event sources, all routed to ApplyLocalization. The
 * _subscribed flag keeps those handlers from being attached twice, since both OnEnable and Start
 * subscribe. The first saved account prefills empty input fields on Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using LeagueOfSea.Trade;

public class LoginUIController : MonoBehaviour
{
    public ClientManager clientManager;

    [Header("Giriş Alanları")]
    public TMP_InputField usernameInput;
    public TMP_InputField passwordInput;
    public bool isRememberMe = true; 
    public Button rememberMeBtn;
    public Image rememberMeCheckImg; 
    public Button loginButton;
    public TextMeshProUGUI errorTMP; 

    [Header("Sayfa Geçişleri")]
    public GameObject loginPanel;    
    public GameObject registerPanel; 
    public Button openRegisterButton;
    public Button backToLoginButton;

    [Header("Kayıtlı Hesaplar Paneli")]
    public Transform savedAccountsContent;
    public GameObject savedAccountRowTemplate;
    public GameObject emptyAccountsNotice;

    /// <summary>
    /// Guards SubscribeLanguageEvents and UnsubscribeLanguageEvents so they run only once per
    /// enable/disable cycle; OnEnable and Start both subscribe, and OnDisable and OnDestroy both
    /// unsubscribe.
    /// </summary>
    private bool _subscribed;

    private void OnEnable()
    {
        SubscribeLanguageEvents();
        // Refreshes text on every enable, so strings reflect a language chosen while this object
        // was inactive.
        ApplyLocalization(LeagueOfSea.Trade.TradeLocalizer.GetCurrentLanguage());
    }

    private void OnDisable()
    {
        UnsubscribeLanguageEvents();
    }

    private void OnDestroy()
    {
        // If OnDisable already ran, _subscribed is false and this returns at once.
        UnsubscribeLanguageEvents();
    }

    private void SubscribeLanguageEvents()
    {
        if (_subscribed)
            return;

        // Set before attaching, so a second call in the same lifetime returns early and adds no
        // duplicate handler.
        _subscribed = true;
        LanguageController.OnGlobalLanguageChanged += OnLanguageChanged;
        // The instance event is hooked only if the singleton exists at this moment; the static
        // global event and the locale event are hooked regardless.
        if (LanguageController.Instance != null)
            LanguageController.Instance.OnLanguageChanged += OnLanguageChanged;
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    private void UnsubscribeLanguageEvents()
    {
        if (!_subscribed)
            return;

        _subscribed = false;
        LanguageController.OnGlobalLanguageChanged -= OnLanguageChanged;
        // Removing a handler that was never added is a no-op for C# events, so this is harmless if
        // Instance appeared after subscribing.
        if (LanguageController.Instance != null)
            LanguageController.Instance.OnLanguageChanged -= OnLanguageChanged;
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
    }

    private void OnSelectedLocaleChanged(UnityEngine.Localization.Locale locale)
    {
        // Falls back to TradeLocalizer's current language when the locale is null or has an empty
        // code, so ApplyLocalization always gets some language.
        string langCode = locale != null && !string.IsNullOrEmpty(locale.Identifier.Code)
            ? locale.Identifier.Code
            : TradeLocalizer.GetCurrentLanguage();
        ApplyLocalization(langCode);
    }

    private void OnLanguageChanged(string langCode)
    {
        ApplyLocalization(langCode);
    }

    void Start()
    {
        // Repeats the OnEnable subscription in case it was skipped; the _subscribed guard makes
        // this a no-op otherwise.
        SubscribeLanguageEvents();

        if (clientManager == null) 
            clientManager = FindFirstObjectByType<ClientManager>();

        if (loginButton != null && clientManager != null)
        {
            // Listeners are cleared before each AddListener so a handler set in the inspector, or
            // by an earlier Start, does not also fire.
            loginButton.onClick.RemoveAllListeners();
            // The lambda reads clientManager when clicked, not when added, so it uses whatever
            // instance the field holds at that time.
            loginButton.onClick.AddListener(() => clientManager.Login());
        }

        if (rememberMeBtn != null)
        {
            rememberMeBtn.onClick.RemoveAllListeners();
            rememberMeBtn.onClick.AddListener(ToggleRememberMe);
            UpdateRememberMeVisual();
        }

        if (openRegisterButton != null)
        {
            openRegisterButton.onClick.RemoveAllListeners();
            openRegisterButton.onClick.AddListener(ShowRegister);
        }

        if (backToLoginButton != null)
        {
            backToLoginButton.onClick.RemoveAllListeners();
            backToLoginButton.onClick.AddListener(ShowLogin);
        }

        // The register button belongs to ClientManager but is wired here, so this controller owns
        // both submit actions.
        if (clientManager != null && clientManager.RegisterButton != null)
        {
            clientManager.RegisterButton.onClick.RemoveAllListeners();
            clientManager.RegisterButton.onClick.AddListener(() => clientManager.Register());
        }

        ApplyLocalization(LeagueOfSea.Trade.TradeLocalizer.GetCurrentLanguage());

        RefreshSavedAccounts();

        // The first account in the loaded list is treated as the one to prefill. Fields already
        // holding text are left as they are, so typed input is not overwritten.
        List<SavedAccount> accs = SavedAccountsManager.LoadAccounts();
        if (accs.Count > 0)
        {
            SavedAccount active = accs[0];
            if (usernameInput != null && string.IsNullOrEmpty(usernameInput.text))
                usernameInput.text = active.username;
            if (passwordInput != null && string.IsNullOrEmpty(passwordInput.text))
                passwordInput.text = active.password;
        }
    }

    /// <summary>
    /// Applies the localized strings for the given language to the login and register pages at runtime.
    /// </summary>
    public void ApplyLocalization(string langCode)
    {
        // An empty or null code means the current global language, the same fallback
        // OnSelectedLocaleChanged uses.
        if (string.IsNullOrEmpty(langCode))
            langCode = TradeLocalizer.GetCurrentLanguage();

        // Used only as the last fallback for the register root, where a sibling named
        // "RegisterPage" is looked up under the parent.
        Transform canvasRoot = transform.parent != null ? transform.parent : transform;
        Transform loginRoot = loginPanel != null ? loginPanel.transform : transform;
        // Register root resolution order: the registerPanel field, then
        // ClientManager.RegisterPage, then a Find by name that can return null. That is why the
        // register block below checks registerRoot for null.
        Transform registerRoot = registerPanel != null
            ? registerPanel.transform
            : (clientManager != null && clientManager.RegisterPage != null ? clientManager.RegisterPage.transform : canvasRoot.Find("RegisterPage"));

        // Paths are relative to loginRoot and must match the child names exactly. A renamed or
        // moved object is skipped silently by SetTMPByPath, and no error shows.
        SetTMPByPath(loginRoot, "CentralCardsContainer/LeftSavedAccountsCard/LeftTitleTMP",
            TradeLocalizer.GetForLanguage(langCode, "login.saved_accounts"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/LeftSavedAccountsCard/EmptyNotice",
            TradeLocalizer.GetForLanguage(langCode, "login.empty_accounts"));

        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/KaptanGirisiTag",
            TradeLocalizer.GetForLanguage(langCode, "login.tag"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/WelcomeTitle",
            TradeLocalizer.GetForLanguage(langCode, "login.welcome"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/Subtitle",
            TradeLocalizer.GetForLanguage(langCode, "login.subtitle"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/Lbl_User",
            TradeLocalizer.GetForLanguage(langCode, "login.username_lbl"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/LoginUsernameINP/Text Area/Placeholder",
            TradeLocalizer.GetForLanguage(langCode, "login.username_ph"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/Lbl_Pass",
            TradeLocalizer.GetForLanguage(langCode, "login.password_lbl"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/LoginPasswordINP/Text Area/Placeholder",
            TradeLocalizer.GetForLanguage(langCode, "login.password_ph"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/RememberMeBtn/Text",
            TradeLocalizer.GetForLanguage(langCode, "login.remember"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/ForgotPassText",
            TradeLocalizer.GetForLanguage(langCode, "login.forgot"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/YelkenAcBtn/BtnText",
            TradeLocalizer.GetForLanguage(langCode, "login.play_btn"));
        SetTMPByPath(loginRoot, "CentralCardsContainer/RightLoginCard/RegisterLinkBtn/Text",
            TradeLocalizer.GetForLanguage(langCode, "login.register_link"));

        // Placeholders are also set through the input field references, which covers fields that
        // do not sit at the hard-coded paths above.
        if (usernameInput != null && usernameInput.placeholder is TextMeshProUGUI uph)
            uph.text = TradeLocalizer.GetForLanguage(langCode, "login.username_ph");
        if (passwordInput != null && passwordInput.placeholder is TextMeshProUGUI pph)
            pph.text = TradeLocalizer.GetForLanguage(langCode, "login.password_ph");

        if (registerRoot != null)
        {
            SetTMPByPath(registerRoot, "RegisterCard/RegTag",
                TradeLocalizer.GetForLanguage(langCode, "reg.tag"));
            SetTMPByPath(registerRoot, "RegisterCard/RegTitle",
                TradeLocalizer.GetForLanguage(langCode, "reg.title"));
            SetTMPByPath(registerRoot, "RegisterCard/RegSubtitle",
                TradeLocalizer.GetForLanguage(langCode, "reg.subtitle"));
            SetTMPByPath(registerRoot, "RegisterCard/Lbl_Email",
                TradeLocalizer.GetForLanguage(langCode, "reg.email_lbl"));
            SetTMPByPath(registerRoot, "RegisterCard/RegisterEmailINP/Text Area/Placeholder",
                TradeLocalizer.GetForLanguage(langCode, "reg.email_ph"));
            // The register form reuses the login label keys for username and password, so changing
            // those keys changes both pages.
            SetTMPByPath(registerRoot, "RegisterCard/Lbl_RegUser",
                TradeLocalizer.GetForLanguage(langCode, "login.username_lbl"));
            SetTMPByPath(registerRoot, "RegisterCard/RegisterUsernameINP/Text Area/Placeholder",
                TradeLocalizer.GetForLanguage(langCode, "reg.user_ph"));
            SetTMPByPath(registerRoot, "RegisterCard/Lbl_RegPass",
                TradeLocalizer.GetForLanguage(langCode, "login.password_lbl"));
            SetTMPByPath(registerRoot, "RegisterCard/RegisterPasswordINP/Text Area/Placeholder",
                TradeLocalizer.GetForLanguage(langCode, "reg.pass_ph"));
            SetTMPByPath(registerRoot, "RegisterCard/RegisterBtn/BtnText",
                TradeLocalizer.GetForLanguage(langCode, "reg.submit_btn"));
            SetTMPByPath(registerRoot, "RegisterCard/BackToLoginBtn/Text",
                TradeLocalizer.GetForLanguage(langCode, "reg.back_link"));
        }

        // Same redundancy as the login placeholders: ClientManager's own input references are
        // updated even if the path lookups missed them.
        if (clientManager != null)
        {
            if (clientManager.RegisterEmailINP != null && clientManager.RegisterEmailINP.placeholder is TextMeshProUGUI rep)
                rep.text = TradeLocalizer.GetForLanguage(langCode, "reg.email_ph");
            if (clientManager.RegisterUsernameINP != null && clientManager.RegisterUsernameINP.placeholder is TextMeshProUGUI rup)
                rup.text = TradeLocalizer.GetForLanguage(langCode, "reg.user_ph");
            if (clientManager.RegisterPasswordINP != null && clientManager.RegisterPasswordINP.placeholder is TextMeshProUGUI rpp)
                rpp.text = TradeLocalizer.GetForLanguage(langCode, "reg.pass_ph");
        }
    }

    /// <summary>
    /// Writes text to the TextMeshProUGUI on the child at a slash-separated path below root. It
    /// returns without effect for a null root, an empty path, a missing child, or a child with no
    /// TextMeshProUGUI component.
    /// </summary>
    private static void SetTMPByPath(Transform root, string relativePath, string localizedText)
    {
        if (root == null || string.IsNullOrEmpty(relativePath))
            return;

        Transform target = root.Find(relativePath);
        if (target == null)
            return;

        TextMeshProUGUI tmp = target.GetComponent<TextMeshProUGUI>();
        if (tmp != null)
            tmp.text = localizedText;
    }

    public void ToggleRememberMe()
    {
        isRememberMe = !isRememberMe;
        // Stored as 1 or 0 under "RememberMe_Setting" and saved at once, so the choice persists
        // even if the app quits before the next automatic save.
        PlayerPrefs.SetInt("RememberMe_Setting", isRememberMe ? 1 : 0);
        PlayerPrefs.Save();
        UpdateRememberMeVisual();
    }

    private void UpdateRememberMeVisual()
    {
        // The check image is shown or hidden rather than swapped, so its active state mirrors
        // isRememberMe exactly.
        if (rememberMeCheckImg != null)
            rememberMeCheckImg.gameObject.SetActive(isRememberMe);
    }

    /// <summary>
    /// Toggles both this controller's panels and ClientManager's page objects, so the switch works
    /// whichever set is assigned. Text is then reapplied in the current language.
    /// </summary>
    public void ShowRegister()
    {
        if (loginPanel != null) loginPanel.SetActive(false);
        if (registerPanel != null) registerPanel.SetActive(true);
        if (clientManager != null && clientManager.RegisterPage != null) clientManager.RegisterPage.SetActive(true);
        if (clientManager != null && clientManager.LoginPage != null) clientManager.LoginPage.SetActive(false);
        ApplyLocalization(LeagueOfSea.Trade.TradeLocalizer.GetCurrentLanguage());
    }

    public void ShowLogin()
    {
        if (registerPanel != null) registerPanel.SetActive(false);
        if (loginPanel != null) loginPanel.SetActive(true);
        if (clientManager != null && clientManager.RegisterPage != null) clientManager.RegisterPage.SetActive(false);
        if (clientManager != null && clientManager.LoginPage != null) clientManager.LoginPage.SetActive(true);
        ApplyLocalization(LeagueOfSea.Trade.TradeLocalizer.GetCurrentLanguage());
        // Reloads the saved account rows each time the login page is shown, so rows removed or
        // added elsewhere are reflected.
        RefreshSavedAccounts();
    }

    // ======================================================================
    // KAYITLI HESAP SATIRLARI ÜRETİCİSİ VE YÖNETİCİSİ
    // ======================================================================
    public void RefreshSavedAccounts()
    {
        // Without a content parent there is nowhere to place rows, so nothing is cleared or built.
        if (savedAccountsContent == null) return;
        
        // Eski satırları temizle
        for (int i = savedAccountsContent.childCount - 1; i >= 0; i--)
        {
            // Walks children from last to first and skips the template when it lives under the
            // content object, so it survives as the source for Instantiate. Destroy is deferred to
            // the end of the frame, so childCount stays valid during the loop.
            Transform child = savedAccountsContent.GetChild(i);
            if (savedAccountRowTemplate != null && child.gameObject == savedAccountRowTemplate) continue;
            Destroy(child.gameObject);
        }

        List<SavedAccount> accs = SavedAccountsManager.LoadAccounts();
        // The empty notice is active only when the loaded list has zero accounts.
        if (emptyAccountsNotice != null)
            emptyAccountsNotice.SetActive(accs.Count == 0);

        foreach (var acc in accs)
        {
            CreateAccountRow(acc);
        }
    }

    private void CreateAccountRow(SavedAccount acc)
    {
        GameObject obj;
        if (savedAccountRowTemplate != null)
        {
            // The clone is activated because the template may be kept inactive inside the content
            // object so it does not show as a row.
            obj = Instantiate(savedAccountRowTemplate, savedAccountsContent);
            obj.SetActive(true);
        }
        else
        {
            obj = BuildDynamicRowGO();
        }

        // Kullanıcı adını bul ve ayarla
        TextMeshProUGUI textComp = obj.GetComponentInChildren<TextMeshProUGUI>();
        if (textComp != null)
        {
            textComp.text = acc.username;
        }

        // Butonları kontrol et (Ana satır butonu ve sil butonu)
        Button[] buttons = obj.GetComponentsInChildren<Button>();
        if (buttons.Length > 0)
        {
            Button mainBtn = buttons[0];
            mainBtn.onClick.RemoveAllListeners();
            // Each lambda captures its own acc parameter. Clicking a row fills both fields with
            // that account and logs in immediately.
            mainBtn.onClick.AddListener(() =>
            {
                if (usernameInput != null) usernameInput.text = acc.username;
                if (passwordInput != null) passwordInput.text = acc.password;
                if (clientManager != null) clientManager.Login();
            });
        }

        if (buttons.Length > 1)
        {
            Button delBtn = buttons[1];
            delBtn.onClick.RemoveAllListeners();
            delBtn.onClick.AddListener(() =>
            {
                // Removes the account by username, then rebuilds the whole list. The fields are
                // cleared only if they still show the deleted username, so an unrelated name being
                // typed is kept.
                SavedAccountsManager.RemoveAccount(acc.username);
                RefreshSavedAccounts();
                if (usernameInput != null && usernameInput.text == acc.username)
                {
                    usernameInput.text = "";
                    if (passwordInput != null) passwordInput.text = "";
                }
            });
        }
    }

    private GameObject BuildDynamicRowGO()
    {
        // Falls back to layer index 5, Unity's built-in UI layer, when no layer is named "UI".
        int uiLayer = LayerMask.NameToLayer("UI");
        if (uiLayer < 0) uiLayer = 5;

        GameObject row = new GameObject("AccountRow", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        row.transform.SetParent(savedAccountsContent, false);
        row.layer = uiLayer;

        RectTransform rowRT = row.GetComponent<RectTransform>();
        // Only the height of 48 is fixed here. A width of 0 leaves horizontal size to the anchors
        // or to a layout on the parent.
        rowRT.sizeDelta = new Vector2(0f, 48f);

        Image bg = row.GetComponent<Image>();
        // Yarı saydam koyu mavi satır arka planı
        bg.color = new Color(0.08f, 0.14f, 0.20f, 0.9f); 

        // Dış kenar çerçevesi
        Outline outline = row.AddComponent<Outline>();
        outline.effectColor = new Color(0.18f, 0.28f, 0.40f, 0.5f);
        outline.effectDistance = new Vector2(1f, -1f);

        Button rowBtn = row.AddComponent<Button>();
        ColorBlock cb = rowBtn.colors;
        cb.normalColor = Color.white;
        // The highlight tint sits above white and the pressed tint below it, so the row brightens
        // on hover and darkens when pressed.
        cb.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f); 
        cb.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        rowBtn.colors = cb;

        // Nickname metni
        GameObject nameGO = new GameObject("UsernameTMP", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        nameGO.transform.SetParent(row.transform, false);
        nameGO.layer = uiLayer;

        RectTransform nameRT = nameGO.GetComponent<RectTransform>();
        // The username takes the left 70% of the row, inset 16 units from the left edge. The arrow
        // takes 72% to 84% and the delete button 85% to 100%, leaving small gaps between them.
        nameRT.anchorMin = new Vector2(0f, 0f);
        nameRT.anchorMax = new Vector2(0.7f, 1f);
        nameRT.offsetMin = new Vector2(16f, 0f);
        nameRT.offsetMax = Vector2.zero;

        TextMeshProUGUI nameTmp = nameGO.GetComponent<TextMeshProUGUI>();
        nameTmp.fontSize = 14f;
        nameTmp.fontStyle = FontStyles.Bold;
        nameTmp.color = new Color(0.9f, 0.94f, 0.98f);
        nameTmp.alignment = TextAlignmentOptions.MidlineLeft;

        // ">" Ok işareti (Turuncu / Sarı)
        GameObject arrowGO = new GameObject("ArrowTMP", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        arrowGO.transform.SetParent(row.transform, false);
        arrowGO.layer = uiLayer;

        RectTransform arrowRT = arrowGO.GetComponent<RectTransform>();
        arrowRT.anchorMin = new Vector2(0.72f, 0f);
        arrowRT.anchorMax = new Vector2(0.84f, 1f);
        arrowRT.offsetMin = Vector2.zero;
        arrowRT.offsetMax = Vector2.zero;

        TextMeshProUGUI arrowTmp = arrowGO.GetComponent<TextMeshProUGUI>();
        arrowTmp.text = "<b>></b>";
        arrowTmp.fontSize = 17f;
        arrowTmp.color = new Color(0.92f, 0.72f, 0.32f);
        arrowTmp.alignment = TextAlignmentOptions.Center;

        // "X" sil butonu
        GameObject delGO = new GameObject("DeleteBtn", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
        delGO.transform.SetParent(row.transform, false);
        delGO.layer = uiLayer;

        RectTransform delRT = delGO.GetComponent<RectTransform>();
        delRT.anchorMin = new Vector2(0.85f, 0f);
        delRT.anchorMax = new Vector2(1f, 1f);
        delRT.offsetMin = Vector2.zero;
        // A negative right offset pulls the delete button 6 units in from the row's right edge.
        delRT.offsetMax = new Vector2(-6f, 0f);

        Image delImg = delGO.GetComponent<Image>();
        // A fully transparent image gives the delete button a clickable area without drawing a
        // background. Only the X label is visible.
        delImg.color = new Color(0f, 0f, 0f, 0f); 

        GameObject txtGO = new GameObject("DelText", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        txtGO.transform.SetParent(delGO.transform, false);
        txtGO.layer = uiLayer;

        RectTransform txtRT = txtGO.GetComponent<RectTransform>();
        txtRT.anchorMin = Vector2.zero;
        txtRT.anchorMax = Vector2.one;
        txtRT.offsetMin = Vector2.zero;
        txtRT.offsetMax = Vector2.zero;

        TextMeshProUGUI txt = txtGO.GetComponent<TextMeshProUGUI>();
        txt.text = "<b>X</b>";
        txt.fontSize = 12f;
        txt.color = new Color(0.55f, 0.62f, 0.70f);
        txt.alignment = TextAlignmentOptions.Center;

        // The row already sits under savedAccountsContent, so CreateAccountRow needs no
        // reparenting before it fills in text and buttons.
        return row;
    }
}
