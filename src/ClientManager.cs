using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using LeagueOfSea.Trade;
using Mirror;
using Mirror.SimpleWeb;
using NativeWebSocket;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using System.Text;

public class ClientManager : NetworkBehaviour
{
    public CanvasController CanvasController;
    public DatabaseController DatabaseController;
    public CustomNetworkManager NetworkManager;
    public TMP_InputField RegisterEmailINP, RegisterUsernameINP, RegisterPasswordINP;
    public TextMeshProUGUI RegisterErrorTMP;
    public TMP_InputField LoginUsernameINP, LoginPasswordINP;
    public TextMeshProUGUI LoginErrorTMP;
    public GameObject RegisterPage, LoginPage, LoginMainPage, GamePage;
    public TextMeshProUGUI OnlineTMP, TotalTMP;
    public Version VersionC;
    public bool IsDevelop;
    public ServerInfo ServerInfo;
    public string GameServerIp;
    public GameObject DevelopmentServerOBJ;
    public NetworkManagerHUD NetworkManagerHUD;
    public NpcSpawnSystem NpcSpawnSystem;

    public UnityEngine.UI.Button LoginButton;
    public UnityEngine.UI.Button RegisterButton;

    private string country, isp;
    public string ip, mac;

    private void Awake()
    {
        Application.runInBackground = true;
    }

    private void Update()
    {
        HandleTabNavigation();
    }

    private void HandleTabNavigation()
    {
        if (LoginPage != null && LoginPage.activeInHierarchy)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (LoginUsernameINP != null && LoginUsernameINP.isFocused)
                {
                    if (LoginPasswordINP != null)
                    {
                        LoginPasswordINP.Select();
                        LoginPasswordINP.ActivateInputField();
                    }
                }
                else if (LoginPasswordINP != null && LoginPasswordINP.isFocused)
                {
                    if (LoginUsernameINP != null)
                    {
                        LoginUsernameINP.Select();
                        LoginUsernameINP.ActivateInputField();
                    }
                }
                else
                {
                    if (LoginUsernameINP != null)
                    {
                        LoginUsernameINP.Select();
                        LoginUsernameINP.ActivateInputField();
                    }
                }
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Login();
            }
        }
        else if (RegisterPage != null && RegisterPage.activeInHierarchy)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                bool isShiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                if (!isShiftDown)
                {
                    if (RegisterEmailINP != null && RegisterEmailINP.isFocused)
                    {
                        if (RegisterUsernameINP != null)
                        {
                            RegisterUsernameINP.Select();
                            RegisterUsernameINP.ActivateInputField();
                        }
                    }
                    else if (RegisterUsernameINP != null && RegisterUsernameINP.isFocused)
                    {
                        if (RegisterPasswordINP != null)
                        {
                            RegisterPasswordINP.Select();
                            RegisterPasswordINP.ActivateInputField();
                        }
                    }
                    else if (RegisterPasswordINP != null && RegisterPasswordINP.isFocused)
                    {
                        if (RegisterEmailINP != null)
                        {
                            RegisterEmailINP.Select();
                            RegisterEmailINP.ActivateInputField();
                        }
                    }
                    else
                    {
                        if (RegisterEmailINP != null)
                        {
                            RegisterEmailINP.Select();
                            RegisterEmailINP.ActivateInputField();
                        }
                    }
                }
                else
                {
                    if (RegisterPasswordINP != null && RegisterPasswordINP.isFocused)
                    {
                        if (RegisterUsernameINP != null)
                        {
                            RegisterUsernameINP.Select();
                            RegisterUsernameINP.ActivateInputField();
                        }
                    }
                    else if (RegisterUsernameINP != null && RegisterUsernameINP.isFocused)
                    {
                        if (RegisterEmailINP != null)
                        {
                            RegisterEmailINP.Select();
                            RegisterEmailINP.ActivateInputField();
                        }
                    }
                    else if (RegisterEmailINP != null && RegisterEmailINP.isFocused)
                    {
                        if (RegisterPasswordINP != null)
                        {
                            RegisterPasswordINP.Select();
                            RegisterPasswordINP.ActivateInputField();
                        }
                    }
                    else
                    {
                        if (RegisterPasswordINP != null)
                        {
                            RegisterPasswordINP.Select();
                            RegisterPasswordINP.ActivateInputField();
                        }
                    }
                }
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Register();
            }
        }
    }

    private void Start()
    {
        if (Application.isBatchMode)
            return;

        if (CanvasController.LeagueOfSeaFadeOut != null && CanvasController.LeagueOfSeaFadeOut.DisableObject != null)
        {
            CanvasController.LeagueOfSeaFadeOut.DisableObject.SetActive(false);
        }

        if (IsDevelop)
        {
            DevelopmentServerOBJ.SetActive(true);
        }

        // Geliştirici başlatması - aktif
        if (IsDevelop)
        {
            NpcSpawnSystem.NpcCount = 1;
            NpcSpawnSystem.MonsterCount = 1;
            NetworkManagerHUD.enabled = true;
        }

        if (PlayerPrefs.HasKey("Username") && PlayerPrefs.HasKey("Password"))
        {
            if (LoginUsernameINP != null) LoginUsernameINP.text = PlayerPrefs.GetString("Username");
            if (LoginPasswordINP != null) LoginPasswordINP.text = PlayerPrefs.GetString("Password");
        }

        LoginButton.interactable = true;
        RegisterButton.interactable = true;

        if (RegisterButton != null)
        {
            RegisterButton.onClick.RemoveAllListeners();
            RegisterButton.onClick.AddListener(() => { Register(); });
        }

        CheckVersion();
    }

    public void Login()
    {
        if (string.IsNullOrEmpty(LoginUsernameINP.text) || string.IsNullOrEmpty(LoginPasswordINP.text))
            return;

        NetworkManager.gameObject.GetComponent<NetworkManagerHUD>().enabled = false;

        // Bulut RPG oyun sunucusuna Client olarak bağlan
        GameServerIp = "203.0.113.10";
        NetworkManager.networkAddress = GameServerIp;
        
        if (!NetworkClient.isConnected && !NetworkClient.active)
        {
            Debug.Log("[ClientManager] Frankfurt bulut oyun sunucusuna (" + GameServerIp + ") Client modunda baglaniliyor...");
            NetworkManager.StartClient();
        }

        StartCoroutine(LoginIENUM());
    }

    IEnumerator LoginIENUM()
    {
        CanvasController.LoadingGOLogin.SetActive(true);

        // WebSocket yoksa bağlantıyı başlat.
        if (CanvasController.ClientSocketController.WebSocket == null)
        {
            CanvasController.ClientSocketController.InitializeWebSocket();
        }

        // Mirror gerçek bağlantısını bekle + WebSocket açılmasını bekle (max 3s, 100ms polls)
        float wsWait = 0f;
        while ((CanvasController.ClientSocketController.WebSocket == null
                || CanvasController.ClientSocketController.WebSocket.State != NativeWebSocket.WebSocketState.Open)
                && wsWait < 3f)
        {
            wsWait += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        float netWait = 0f;
        while (!NetworkClient.isConnected && netWait < 3f)
        {
            netWait += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        if (!NetworkClient.isConnected)
        {
            CanvasController.LoadingGOLogin.SetActive(false);
            LoginErrorTMP.text = TradeLocalizer.Get("auth.login_failed");
            yield break;
        }

        LoginMessage lm = new LoginMessage()
        {
            Username = LoginUsernameINP.text,
            Password = LoginPasswordINP.text,
            Country = country,
            Isp = isp,
            Ip = ip,
            Mac = mac
        };

        string jsonString = JsonUtility.ToJson(lm);
        CanvasController.ClientSocketController.Send("player_data", jsonString, LoginCallback);
    }

    void LoginCallback(string result)
    {
        try
        {
            var response = JsonConvert.DeserializeObject<WebSocketResponse>(result);

            if (response != null && response.success)
            {
                // Extract player data from WebSocketResponse
                var playerDataJson = JsonConvert.SerializeObject(response.data);
                
                DatabaseController.PlayerData playerData = JsonConvert.DeserializeObject<DatabaseController.PlayerData>(playerDataJson);
                NetworkClient.Send(new ClientDataMessage()
                {
                    Map = playerData.Map,
                    Position = playerData.Position,
                    Id = playerData.Id,
                    Nickname = playerData.Nickname
                });

                SetData(JsonConvert.SerializeObject(response.data));
            }
            else
            {
                LoginErrorTMP.text = response != null && !string.IsNullOrEmpty(response.error) ? response.error : TradeLocalizer.Get("auth.login_failed");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[ClientManager] LoginCallback hatası: " + ex);
            LoginErrorTMP.text = TradeLocalizer.Get("auth.login_error", ex.Message);
        }
        finally
        {
            // Loading kapat
            if (CanvasController != null && CanvasController.LoadingGOLogin != null)
            {
                CanvasController.LoadingGOLogin.SetActive(false);
            }
        }
    }

    public ushort GetServerPort()
    {
        try
        {
            if (NetworkManager != null)
            {
                PortTransport portTransport = NetworkManager.KcpTransport as PortTransport;
                if (portTransport != null)
                {
                    return portTransport.Port;
                }
            }
        }
        catch { }
        return 7777;
    }

    bool IsServerRunningLocally(ushort port = 7777)
    {
        try
        {
            if (Socket.OSSupportsIPv6)
            {
                using (var socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.DualMode = true;
                    socket.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
                    return false;
                }
            }
            else
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, port));
                    return false;
                }
            }
        }
        catch (SocketException)
        {
            return true;
        }
        catch
        {
            return false;
        }
    }

    public void SetData(string data)
    {
        SavedAccountsManager.SaveAccount(LoginUsernameINP.text, LoginPasswordINP.text);

        PlayerPrefs.SetString("Username", LoginUsernameINP.text);
        PlayerPrefs.SetString("Password", LoginPasswordINP.text);

        DatabaseController.gameObject.SetActive(true);
        DatabaseController.LoadDataFromClient(data);
    }

    public void StartGame(string key)
    {
        if (key != "STG")
        {
            return;
        }

        LoginMainPage.SetActive(false);
        GamePage.SetActive(true);
    }

    public void PageLogin()
    {
        RegisterPage.SetActive(false);
        LoginPage.SetActive(true);
    }

    public void PageRegister()
    {
        LoginPage.SetActive(false);
        RegisterPage.SetActive(true);
    }

    public void Register()
    {
        StartCoroutine(RegisterIENUM());
    }

    private bool IsAllowedEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return false;

        email = email.Trim().ToLowerInvariant();
        var parts = email.Split('@');
        if (parts.Length != 2)
            return false;

        if (string.IsNullOrWhiteSpace(parts[0]) || string.IsNullOrWhiteSpace(parts[1]))
            return false;

        return parts[1].Contains(".");
    }

    IEnumerator RegisterIENUM()
    {
        RegisterErrorTMP.text = "";

        string email = RegisterEmailINP != null ? RegisterEmailINP.text.Trim() : "";
        string username = RegisterUsernameINP != null ? RegisterUsernameINP.text.Trim() : "";
        string password = RegisterPasswordINP != null ? RegisterPasswordINP.text.Trim() : "";

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            RegisterErrorTMP.text = TradeLocalizer.Get("auth.fill_all");
            yield break;
        }

        if (!IsAllowedEmail(email))
        {
            RegisterErrorTMP.text = TradeLocalizer.Get("auth.invalid_email");
            yield break;
        }

        if (username.Length < 3 || username.Length > 20)
        {
            RegisterErrorTMP.text = TradeLocalizer.Get("auth.user_len");
            yield break;
        }

        if (password.Length < 6 || password.Length > 20)
        {
            RegisterErrorTMP.text = TradeLocalizer.Get("auth.pass_len");
            yield break;
        }

        if (username.Contains(",") || username.Contains("+") || username.Contains(":"))
        {
            RegisterErrorTMP.text = TradeLocalizer.Get("auth.user_chars");
            yield break;
        }

        CanvasController.LoadingGOLogin.SetActive(true);

        // HTTP ile Register — WebSocket'ten bağımsız çalışır.
        string url = CanvasController.ServerInfo.ServerIp + "api/player/register";
        string json = JsonConvert.SerializeObject(new { username = username, password = password, email = email });
        using (UnityWebRequest uwr = new UnityWebRequest(url, "POST"))
        {
            byte[] jsonToSend = Encoding.UTF8.GetBytes(json);
            uwr.uploadHandler = new UploadHandlerRaw(jsonToSend);
            uwr.downloadHandler = new DownloadHandlerBuffer();
            uwr.SetRequestHeader("Content-Type", "application/json");
            uwr.timeout = 7;

            yield return uwr.SendWebRequest();

            CanvasController.LoadingGOLogin.SetActive(false);

            if (uwr.result == UnityWebRequest.Result.Success)
            {
                // Kayıt başarılı — login sayfasına geç
                PageLogin();
                if (LoginUsernameINP != null) LoginUsernameINP.text = username;
                if (LoginPasswordINP != null) LoginPasswordINP.text = password;
                if (LoginErrorTMP != null) LoginErrorTMP.text = TradeLocalizer.Get("auth.reg_success");
            }
            else
            {
                // HTTP hata — body oku, yoksa zaman aşımı/bağlantı hatası
                string body = uwr.downloadHandler != null ? uwr.downloadHandler.text : "";
                if (!string.IsNullOrEmpty(body))
                {
                    try
                    {
                        var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);
                        if (dict != null && dict.TryGetValue("error", out object errMsg))
                        {
                            RegisterErrorTMP.text = errMsg.ToString();
                            yield break;
                        }
                    }
                    catch { }
                }
                RegisterErrorTMP.text = !string.IsNullOrEmpty(uwr.error) ? uwr.error : TradeLocalizer.Get("auth.reg_failed");
            }
        }
    }

    public IEnumerator SetLocalizedText(TextMeshProUGUI targetText, string key, params object[] args)
    {
        var operation = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("Localization", key, args);
        yield return operation;
        
        if (operation.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded && !string.IsNullOrEmpty(operation.Result))
        {
            targetText.text = operation.Result;
        }
        else
        {
            targetText.text = key; // Fallback
        }
    }



    void RegisterCallback(string response)
    {
        CanvasController.LoadingGOLogin.SetActive(false);

        try
        {
            var result = JsonConvert.DeserializeObject<WebSocketResponse>(response);
            
            if (result != null && result.success)
            {
                // Register successful
                PageLogin();
                LoginUsernameINP.text = RegisterUsernameINP.text;
                LoginPasswordINP.text = RegisterPasswordINP.text;
                LoginErrorTMP.text = TradeLocalizer.Get("auth.reg_success");
            }
            else
            {
                string msg = result != null ? (!string.IsNullOrEmpty(result.error) ? result.error : result.message) : TradeLocalizer.Get("auth.reg_failed");
                RegisterErrorTMP.text = msg;
            }
        }
        catch (System.Exception e)
        {
            RegisterErrorTMP.text = TradeLocalizer.Get("auth.reg_error", e.Message);
        }
    }

    private void CheckVersion()
    {
#if UNITY_WEBGL
        if (!Application.isBatchMode)
            StartCoroutine(CheckVersionIENUMWEBGL());
#else
        if (!Application.isBatchMode)
            StartCoroutine(CheckVersionIENUM());
#endif
    }

    IEnumerator CheckVersionIENUMWEBGL()
    {
        CanvasController.LoadingGOLogin.SetActive(true);

        mac = "WEBGL_USER";
        ip = "1.1.1.1";

        // Doğrudan Sunucuya Giriş İzni (VPN Bypass)
        UnityWebRequest www = UnityWebRequest.Get(CanvasController.ServerInfo.ServerIp + "version");
        yield return www.SendWebRequest();

        ServerStatus s = JsonUtility.FromJson<ServerStatus>(www.downloadHandler.text);

        if (s != null)
        {
            OnlineTMP.text = s.Online;
            TotalTMP.text = s.Total;
        }

        if (s != null && VersionC.VersionData != s.Version)
        {
            if (!IsDevelop)
            {
                LoginButton.interactable = false;
                RegisterButton.interactable = false;

                StartCoroutine(SetLocalizedText(RegisterErrorTMP, "VersionError"));
                StartCoroutine(SetLocalizedText(LoginErrorTMP, "VersionError"));
            }
        }
        else
        {
            LoginButton.interactable = true;
            RegisterButton.interactable = true;
        }

        CanvasController.LoadingGOLogin.SetActive(false);

        // WebGL'de mobil buton kilidi
#if !UNITY_ANDROID && !UNITY_IOS
        if (!Application.isMobilePlatform)
        {
            LoginButton.interactable = false;
            RegisterButton.interactable = false;

            StartCoroutine(SetLocalizedText(RegisterErrorTMP, "WebOnlyMobile"));
            StartCoroutine(SetLocalizedText(LoginErrorTMP, "WebOnlyMobile"));
        }
#endif
    }

    IEnumerator CheckVersionIENUM()
    {
        CanvasController.LoadingGOLogin.SetActive(true);

        var www1 = UnityWebRequest.Get("http://ip-api.com/json/?fields=status,country,isp,org,proxy,hosting,query");
        www1.timeout = 3;
        yield return www1.SendWebRequest();

        if (www1.result == UnityWebRequest.Result.Success)
        {
            var requestResult = www1.downloadHandler.text;
            var request = JsonUtility.FromJson<IPApiResponse>(requestResult);

            if (request.status == "success" && !request.proxy)
            {
                country = request.country;
                isp = request.isp;
                ip = request.query;

                NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
                if (Application.isMobilePlatform)
                    mac = "ANDROID";
                else if (Application.platform == RuntimePlatform.WebGLPlayer)
                    mac = "WEBGL_USER";
                else if (!Application.isBatchMode)
                    mac = networks.Where(nic => nic.OperationalStatus == OperationalStatus.Up && (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();

                var www = UnityWebRequest.Get(CanvasController.ServerInfo.ServerIp + "version");
                yield return www.SendWebRequest();

                ServerStatus s = JsonUtility.FromJson<ServerStatus>(www.downloadHandler.text);

                if (OnlineTMP != null && s != null) OnlineTMP.text = s.Online;
                if (TotalTMP != null && s != null) TotalTMP.text = s.Total;

                if (s != null && VersionC.VersionData != s.Version)
                {
                    if (!IsDevelop)
                    {
                        LoginButton.interactable = false;
                        RegisterButton.interactable = false;

                        StartCoroutine(SetLocalizedText(RegisterErrorTMP, "VersionError"));
                        StartCoroutine(SetLocalizedText(LoginErrorTMP, "VersionError"));
                    }
                }
                else
                {
                    LoginButton.interactable = true;
                    RegisterButton.interactable = true;
                }
            }
            else
            {
                StartCoroutine(SetLocalizedText(RegisterErrorTMP, "CantLoginVpn"));
                StartCoroutine(SetLocalizedText(LoginErrorTMP, "CantLoginVpn"));
            }
        }
        else // No Internet, Local Play.
        {
            country = "NONE";
            isp = "NONE";
            ip = "NONE";

            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
            if (Application.isMobilePlatform)
                mac = "ANDROID";
            else if (Application.platform == RuntimePlatform.WebGLPlayer)
                mac = "WEBGL_USER";
            else if (!Application.isBatchMode)
                mac = networks.Where(nic => nic.OperationalStatus == OperationalStatus.Up && (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();

            var www = UnityWebRequest.Get(CanvasController.ServerInfo.ServerIp + "version");
            yield return www.SendWebRequest();

            ServerStatus s = null;

            try
            {
                if (www.downloadHandler != null && !string.IsNullOrEmpty(www.downloadHandler.text))
                {
                    s = JsonUtility.FromJson<ServerStatus>(www.downloadHandler.text);
                }
            }
            catch
            {
                // Ignore JSON errors if server is unreachable or returns invalid data
            }

            if (s != null)
            {
                if (OnlineTMP != null) OnlineTMP.text = s.Online;
                if (TotalTMP != null) TotalTMP.text = s.Total;
            }

            if (s != null && VersionC.VersionData != s.Version)
            {
                if (!IsDevelop)
                {
                    LoginButton.interactable = false;
                    RegisterButton.interactable = false;

                    StartCoroutine(SetLocalizedText(RegisterErrorTMP, "VersionError"));
                    StartCoroutine(SetLocalizedText(LoginErrorTMP, "VersionError"));
                }
            }
            else
            {
                LoginButton.interactable = true;
                RegisterButton.interactable = true;
            }
        }

        CanvasController.LoadingGOLogin.SetActive(false);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}

[Serializable]
public class ServerStatus
{
    public string Online;
    public string Version;
    public string Total;
}

[Serializable]
public class IPApiResponse
{
    public string status;
    public string country;
    public string isp;
    public string org;
    public bool proxy;
    public bool hosting;
    public string query;
}
