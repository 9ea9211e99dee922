/*
 * Runs the in-game global and fleet chat over Mirror. A client turns its input into a rich-text
 * line and a plain "Name: text" line and sends both by command. The server checks the sender, then
 * either relays the line to every client by RPC or routes a "/w" whisper to the sender's and
 * receiver's connections. Each channel keeps a rolling list of recent lines, capped at 32 whenever
 * a line is appended, and rebuilds its input field from that list on every new line. Ordinary
 * lines are also forwarded to a WebSocket, an HTTP endpoint and a second socket controller, and
 * the synced ChatActivity flag opens or closes the global channel.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;
using LeagueOfSea.Trade;
using System;

public class ChatController : NetworkBehaviour
{
    public CanvasController CanvasController;

    public GameObject GlobalChatGO;
    public GameObject FleetChatGO;

    public TMP_InputField GlobalChatINP;
    public TMP_InputField FleetChatINP;

    public TextMeshProUGUI GlobalChatGOText;
    public TextMeshProUGUI FleetChatGOText;

    public TMP_InputField MessageInput;

    /// <summary>
    /// Selects the channel that SendMessage posts to. The two switch methods always set exactly one
    /// of these to true.
    /// </summary>
    public bool GlobalChatBool = true;
    public bool FleetChatBool = false;

    /// <summary>
    /// Rolling display buffers, one per channel. Every line appended after Start ends with "\n", so
    /// joining the entries in order gives the field text.
    /// </summary>
    public List<string> GlobalChatMessages = new List<string>();
    public List<string> FleetChatMessages = new List<string>();

    public GameObject ChatClickPageGO;
    /// <summary>
    /// Server-synced switch for the global channel. While it is false, global lines are neither
    /// sent nor shown, but whispers still pass. The hook posts an opened or closed notice on
    /// clients when the value changes.
    /// </summary>
    [SyncVar(hook = nameof(ChatActivityHook))]
    public bool ChatActivity = false;

    public GameObject AnnouncementServerGO;
    public TextMeshProUGUI AnnouncementServerTMP;

    public Scrollbar GlobalChatScrollbar;
    public Scrollbar FleetChatScrollbar;

    void Start()
    {
        // In batch mode the server opens global chat and returns before any UI setup, so none of
        // the UI fields below are touched.
        if (Application.isBatchMode)
        {
            ChatActivity = true;
            return;
        }

        // A banned player gets the ban notice in both channels, and no submit listener is added,
        // so pressing Enter never calls SendMessage.
        if (CanvasController.isBanned)
        {
            GlobalChatINP.text = "";
            FleetChatINP.text = "";

            GlobalChatMessages.Add(CanvasController.Localize("YouBanned"));
            GlobalChatMessages.Add(CanvasController.Localize("YouBannedDate", CanvasController.DatabaseController.ChatBanDate.ToString()));
            GlobalChatMessages.Add(CanvasController.Localize("YouBannedMessage", CanvasController.DatabaseController.ChatBanMessage));

            FleetChatMessages.Add(CanvasController.Localize("YouBanned"));
            FleetChatMessages.Add(CanvasController.Localize("YouBannedDate", CanvasController.DatabaseController.ChatBanDate.ToString()));
            FleetChatMessages.Add(CanvasController.Localize("YouBannedMessage", CanvasController.DatabaseController.ChatBanMessage));

            GlobalChatINP.text += CanvasController.Localize("YouBanned");
            GlobalChatINP.text += CanvasController.Localize("YouBannedDate", CanvasController.DatabaseController.ChatBanDate.ToString());
            GlobalChatINP.text += CanvasController.Localize("YouBannedMessage", CanvasController.DatabaseController.ChatBanMessage);

            FleetChatINP.text += CanvasController.Localize("YouBanned");
            FleetChatINP.text += CanvasController.Localize("YouBannedDate", CanvasController.DatabaseController.ChatBanDate.ToString());
            FleetChatINP.text += CanvasController.Localize("YouBannedMessage", CanvasController.DatabaseController.ChatBanMessage);
        }

        else
        {
            GlobalChatMessages.Add(CanvasController.Localize("ChatConnectionSuccessful"));
            FleetChatMessages.Add(CanvasController.Localize("ChatConnectionSuccessful"));

            GlobalChatINP.text += CanvasController.Localize("ChatConnectionSuccessful");
            FleetChatINP.text += CanvasController.Localize("ChatConnectionSuccessful");

            // Only registered for players who are not banned. The submitted string is ignored
            // because SendMessage reads MessageInput.text itself.
            MessageInput.onSubmit.AddListener(x => { SendMessage(); });
        }

        // Sets both chat scrollbars to 0 after the initial text is written.
        GlobalChatScrollbar.value = 0;
        FleetChatScrollbar.value = 0;

        // LanguageController's event is static, so the handler is removed again in OnDestroy.
        // Without that, a destroyed controller would keep receiving language changes.
        LanguageController.OnGlobalLanguageChanged += OnLanguageChanged;
        RefreshLocalization();
    }

    /// <summary>
    /// OnEnable can run before Start, which is why RefreshLocalization null-checks both labels.
    /// </summary>
    void OnEnable() => RefreshLocalization();

    void OnDestroy()
    {
        LanguageController.OnGlobalLanguageChanged -= OnLanguageChanged;
    }

    void OnLanguageChanged(string _)
    {
        RefreshLocalization();
    }

    public void RefreshLocalization()
    {
        if (GlobalChatGOText != null)
            GlobalChatGOText.text = TradeLocalizer.Get("chat.global");

        if (FleetChatGOText != null)
            FleetChatGOText.text = TradeLocalizer.Get("chat.fleet");
    }

    public void SwitchToGlobalChat()
    {
        GlobalChatBool = true;
        FleetChatBool = false;
        GlobalChatGO.SetActive(true);
        FleetChatGO.SetActive(false);
        // The active tab label turns yellow and the other turns white.
        GlobalChatGOText.color = Color.yellow;
        FleetChatGOText.color = Color.white;
    }

    public void SwitchToFleetChat()
    {
        GlobalChatBool = false;
        FleetChatBool = true;
        GlobalChatGO.SetActive(false);
        FleetChatGO.SetActive(true);
        GlobalChatGOText.color = Color.white;
        FleetChatGOText.color = Color.yellow;
    }

    /// <summary>
    /// Removes anything shaped like a tag that begins with a letter, or with "/" and then a letter,
    /// so only the markup SendMessage adds reaches other players. Example: "&lt;b&gt;hi&lt;/b&gt;
    /// 3&lt;5" becomes "hi 3&lt;5", because "&lt;5" does not start with a letter.
    /// </summary>
    private string SanitizeRichText(string input)
    {
        string pattern = @"<\s*/?[a-zA-Z][a-zA-Z0-9\-]*[^>]*>"; 

        return System.Text.RegularExpressions.Regex.Replace(input, pattern, "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The guards run in this order: empty input, kicked or banned, fleet channel without a fleet,
    /// closed global chat, then a "[CM]:" marker. Any of them stops the send. Only the "[CM]:" case
    /// also clears the field.
    /// </summary>
    public void SendMessage()
    {
        string message = "";
        string text = "";

        if (MessageInput.text.Length < 1)
            return;

        if (CanvasController.isKicked || CanvasController.isBanned)
            return;

        if (CanvasController.PPlayerC.Fleet == "" && FleetChatBool)
            return;

        // When global chat is closed, input containing "/w" still passes, so whispers keep
        // working.
        if(GlobalChatBool && !MessageInput.text.Contains("/w") && !ChatActivity)
            return;

        if (MessageInput.text.Contains("[CM]:"))
        {
            MessageInput.text = "";
            return;
        }

        string sanitizedMessage = SanitizeRichText(MessageInput.text);

        // The display line wraps the name in a link tag, and in a fleet tag when the player has a
        // fleet. Clients show this string as it is.
        if (CanvasController.PPlayerC.Fleet != "")
        {
            message = $"<color=#FFFF00>[{CanvasController.PPlayerC.Fleet}] </color><link=\"{CanvasController.PPlayerC.Name}\">{CanvasController.PPlayerC.Name}: <color=white>{sanitizedMessage}</color></link>";
        }

        else
        {
            message = $"<link=\"{CanvasController.PPlayerC.Name}\">{CanvasController.PPlayerC.Name}: <color=white>{sanitizedMessage}</color></link>";
        }

        // This plain form is what the server validates and parses for whispers. Example: Name
        // "Ann" with input "/w Bob: hi" gives "Ann: /w Bob: hi".
        text = $"{CanvasController.PPlayerC.Name}: {sanitizedMessage}";

        // Dispatch to the web chat bridge (client-side)
        int pId = CanvasController.PPlayerC != null ? CanvasController.PPlayerC.Id : 0;
        string pName = CanvasController.PPlayerC != null ? CanvasController.PPlayerC.Name : "Korsan";
        string fl = CanvasController.PPlayerC != null ? CanvasController.PPlayerC.Fleet : "";
        string ch = FleetChatBool ? "fleet" : "global";

        // Whisper text is never forwarded to the web services.
        if (!sanitizedMessage.Contains("/w"))
            DispatchChatToWeb(pId, pName, fl, ch, sanitizedMessage);

        SendMessageCMD(CanvasController.PPlayerC.Id.ToString(), message, text, GlobalChatBool, FleetChatBool, CanvasController.PPlayerC.Fleet);
        MessageInput.text = "";
    }

    [Command(requiresAuthority = false)]
    void SendMessageCMD(string id, string text, string serverText, bool globalChatBool, bool fleetChatBool, string fleet, NetworkConnectionToClient sender = null)
    {
        // A line goes out under its sender's own id, name and fleet only; Mirror gives the sender of a command that came from a client.
        Player senderPlayer = sender != null && sender.identity != null ? sender.identity.GetComponent<Player>() : null;
        // The sender must exist, the id must equal their own Id, the plain text must start with
        // "Name:", and on the fleet channel the fleet must be their own. Example: Player 7 "Ann"
        // sending id "8" or text "Bob: hi" is dropped. When sender is null, these checks are
        // skipped.
        if (sender != null && (senderPlayer == null || id != senderPlayer.Id.ToString() || !serverText.StartsWith(senderPlayer.Name + ":")
            || (fleetChatBool && fleet != senderPlayer.Fleet)))
            return;
        SendMessageSERVER(id, text, serverText, globalChatBool, fleetChatBool, fleet);
    }

    [Server]
    void SendMessageSERVER(string id, string text, string serverText, bool globalChatBool, bool fleetChatBool, string fleet)
    {
        // A "/w" anywhere in the plain text turns the line into a whisper, so it is not broadcast.
        if (serverText.Contains("/w"))
            SendWhisperMessageRegex(serverText);

        else
            SendMessageRPC(text, globalChatBool, fleetChatBool, fleet);

        // Forwards to the web services only on a server that is not also a client. On a host,
        // SendMessage has already forwarded the line from the client side. Example: "Ann: a: b"
        // splits at the first colon into name "Ann" and text "a: b".
        if (!this.isClient && !serverText.Contains("/w"))
        {
            string channel = fleetChatBool ? "fleet" : "global";

            int colonIdx = serverText.IndexOf(':');
            // If there is no colon, or the colon is at index 0, the name falls back to "Korsan"
            // and the whole string is kept as the text.
            string pName = colonIdx > 0 ? serverText.Substring(0, colonIdx).Trim() : "Korsan";
            string cleanText = colonIdx > 0 ? serverText.Substring(colonIdx + 1).Trim() : serverText;

            int pId = 0;
            // If id does not parse, TryParse leaves pId at 0.
            int.TryParse(id, out pId);

            DispatchChatToWeb(pId, pName, fleet, channel, cleanText);
        }
    }

    /// <summary>
    /// Runs on every client. A global line needs ChatActivity to be true. A fleet line is shown
    /// only where the local player's Fleet equals the fleet argument.
    /// </summary>
    [ClientRpc]
    public void SendMessageRPC(string text, bool globalChatBool, bool fleetChatBool, string fleet)
    {
        if (CanvasController.isKicked || CanvasController.isBanned)
            return;

        if (globalChatBool)
        {
            if(!ChatActivity)
                return;

            GlobalChatINP.text = "";

            GlobalChatMessages.Add(text + "\n");
            // The 33rd line pushes out the oldest one, so the buffer stays at 32.
            if (GlobalChatMessages.Count > 32)
                GlobalChatMessages.RemoveAt(0);

            for (int i = 0; i < GlobalChatMessages.Count; i++)
                GlobalChatINP.text += GlobalChatMessages[i];

            // Moves the caret to the end so the newest line is in view.
            GlobalChatINP.MoveTextEnd(false);
        }

        else if (fleetChatBool && CanvasController.PPlayerC.Fleet == fleet)
        {
            FleetChatINP.text = "";

            FleetChatMessages.Add(text + "\n");
            if (FleetChatMessages.Count > 32)
                FleetChatMessages.RemoveAt(0);

            for (int i = 0; i < FleetChatMessages.Count; i++)
                FleetChatINP.text += FleetChatMessages[i];

            FleetChatINP.MoveTextEnd(false);
        }

        else if (text == "/CLEARCHAT")
        {
            GlobalChatINP.text = "";
            GlobalChatMessages.Clear();
        }
    }

    /// <summary>
    /// JsonUtility serializes only [Serializable] classes with public fields. The field names
    /// become the JSON keys.
    /// </summary>
    [Serializable]
    private class WebChatMessage
    {
        public string name;
        public string fleet;
        public string channel;
        public string message;
    }

    [Serializable]
    private class HttpChatPayload
    {
        public int playerId;
        public string playerName;
        public string fleet;
        public string channel;
        public string message;
    }

    /// <summary>
    /// Makes three independent attempts: the client socket, an HTTP POST and the
    /// WebSocketController. Each has its own empty catch, so one failing does not stop the others,
    /// and a line can arrive by all three. Empty messages are skipped.
    /// </summary>
    private void DispatchChatToWeb(int pId, string pName, string fleet, string channel, string message)
    {
        if (string.IsNullOrEmpty(message)) return;

        // 1) Dispatch via WebSocket if the client socket is open
        try
        {
            // Sends only while the NativeWebSocket connection reports Open, so a closing or
            // connecting socket is skipped.
            if (CanvasController != null && CanvasController.ClientSocketController != null && CanvasController.ClientSocketController.WebSocket != null && CanvasController.ClientSocketController.WebSocket.State == NativeWebSocket.WebSocketState.Open)
            {
                CanvasController.ClientSocketController.Send("send_chat_message", JsonUtility.ToJson(new WebChatMessage
                {
                    name = pName,
                    fleet = fleet,
                    channel = channel,
                    message = message
                }), null);
            }
        }
        catch { }

        // 2) Send HTTP POST fallback 
        try
        {
            StartCoroutine(SendChatHttpCoroutine(pId, pName, fleet, channel, message));
        }
        catch { }

        // 3) Dispatch through the WebSocketController
        try
        {
            if (CanvasController != null && CanvasController.WebSocketController != null)
            {
                // Example payload: "[global]:7:Ann: hello".
                CanvasController.WebSocketController.SendTheMessage($"[{channel}]:{pId}:{pName}: {message}");
            }
        }
        catch { }
    }

    /// <summary>
    /// Posts JSON to ServerIp plus "api/chat/message", so ServerIp needs a trailing "/". The
    /// response is buffered but never read. The using block disposes the request after it
    /// completes.
    /// </summary>
    private IEnumerator SendChatHttpCoroutine(int pId, string pName, string fleet, string channel, string message)
    {
        string json = JsonUtility.ToJson(new HttpChatPayload
        {
            playerId = pId,
            playerName = pName,
            fleet = fleet,
            channel = channel,
            message = message
        });
        using (UnityWebRequest req = new UnityWebRequest(CanvasController.ServerInfo.ServerIp + "api/chat/message", "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(json);
            req.uploadHandler = new UploadHandlerRaw(bodyRaw);
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            // Suspends the coroutine until the request finishes or fails.
            yield return req.SendWebRequest();
        }
    }

    /// <summary>
    /// Shows the line in the local buffer first. On the server it then also broadcasts through
    /// SendMessageRPC with fleet "ADMINISTRATOR". For a fleet broadcast, that RPC shows the line
    /// only to clients whose Fleet equals that string.
    /// </summary>
    public void DisplayAdminBroadcast(string formattedText, bool isFleet)
    {
        if (isFleet)
        {
            FleetChatINP.text = "";
            FleetChatMessages.Add(formattedText + "\n");
            if (FleetChatMessages.Count > 32)
                FleetChatMessages.RemoveAt(0);
            foreach (string m in FleetChatMessages)
                FleetChatINP.text += m;
            FleetChatINP.MoveTextEnd(false);
        }
        else
        {
            GlobalChatINP.text = "";
            GlobalChatMessages.Add(formattedText + "\n");
            if (GlobalChatMessages.Count > 32)
                GlobalChatMessages.RemoveAt(0);
            foreach (string m in GlobalChatMessages)
                GlobalChatINP.text += m;
            GlobalChatINP.MoveTextEnd(false);
        }

        if (isServer)
            SendMessageRPC(formattedText, !isFleet, isFleet, "ADMINISTRATOR");
    }

    /// <summary>
    /// Splits "sender: /w receiver: text". Example: "Ann: /w Bob: hi there" gives Ann, Bob and "hi
    /// there". Names cannot contain ':'. Input without the second colon, such as "Ann: /w Bob hi",
    /// does not match and is dropped.
    /// </summary>
    [Server]
    void SendWhisperMessageRegex(string message)
    {
        string pattern = @"([^:]+):\s*/w\s*([^:]+):\s*(.+)";
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
        System.Text.RegularExpressions.Match match = regex.Match(message);

        if (match.Success)
        {
            string sender = match.Groups[1].Value.Trim();
            string receiver = match.Groups[2].Value.Trim();
            string text = match.Groups[3].Value.Trim();

            SendWhisperMessageServer(sender, receiver, text);
        }
    }

    [Server]
    void SendWhisperMessageServer(string sender, string receiver, string message)
    {
        //Goes through the connections and finds the game objects of sender and receiver
        GameObject senderGO = null, receiverGO = null;
        // Scans every live connection and matches players by Name. If two players share a name,
        // the last one found wins.
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn == null || conn.identity == null || conn.identity.gameObject == null)
                continue;

            Player connPlayer = conn.identity.gameObject.GetComponent<Player>();
            if (connPlayer != null)
            {
                if (connPlayer.Name == sender)
                {
                    senderGO = conn.identity.gameObject;
                }
                if (connPlayer.Name == receiver)
                {
                    receiverGO = conn.identity.gameObject;
                }
            }
        }

        //End the function if senderGO is null
        if (senderGO == null)
            return;

        //Send back a "receiver not online" message if receiverGO is null
        if (receiverGO == null)
        {
            // SendWhisperMessageRPC looks for this exact " is not online." suffix to swap in the
            // localized notice.
            string msg = receiver + " is not online.";
            NetworkIdentity senderNetid = senderGO.GetComponent<NetworkIdentity>();
            if (senderNetid != null && senderNetid.connectionToClient != null)
                SendWhisperMessageRPC(senderNetid.connectionToClient, msg);
        }

        else
        {
            // The sender's copy names the receiver and links to them. The receiver's copy below
            // names and links to the sender.
            string msg = "<link=\"" + receiver + "\"><color=#EFC0FF>You to " + receiver + ":</color> <color=white>" + message + "</color></link>";
            NetworkIdentity senderNetid = senderGO.GetComponent<NetworkIdentity>();
            if (senderNetid != null && senderNetid.connectionToClient != null)
                SendWhisperMessageRPC(senderNetid.connectionToClient, msg);

            string msg2 = "<link=\"" + sender + "\"><color=#BF00FF>From " + sender + " to you:</color> <color=white>" + message + "</color></link>";
            NetworkIdentity receiverNetid = receiverGO.GetComponent<NetworkIdentity>();
            if (receiverNetid != null && receiverNetid.connectionToClient != null)
                SendWhisperMessageRPC(receiverNetid.connectionToClient, msg2);
        }
    }

    /// <summary>
    /// Runs only on the client that owns conn. It always writes into the global buffer, whichever
    /// tab is active and whatever ChatActivity is.
    /// </summary>
    [TargetRpc]
    void SendWhisperMessageRPC(NetworkConnectionToClient conn, string text)
    {
        if (CanvasController.isKicked || CanvasController.isBanned)
            return;

        // Example: "Bob is not online." is cut to "Bob" and passed to the "NotOnline" localization
        // key.
        if (text.Contains("is not online."))
        {
            text = text.Replace(" is not online.", "");
            text = CanvasController.Localize("NotOnline", text);
        }

        GlobalChatINP.text = "";
        GlobalChatMessages.Add(text + "\n");
        if (GlobalChatMessages.Count > 32)
            GlobalChatMessages.RemoveAt(0);

        for (int i = 0; i < GlobalChatMessages.Count; i++)
            GlobalChatINP.text += GlobalChatMessages[i];

        GlobalChatINP.MoveTextEnd(false);
    }

    /// <summary>
    /// Finds the player object by name, for example "P7" for id "7". If it is missing, the call
    /// returns; otherwise the kick goes to that player's own connection.
    /// </summary>
    [Server]
    public void KickedSERVER(string playerid)
    {
        GameObject player = GameObject.Find("P" + playerid);
        if (player == null)
            return;

        player.GetComponent<Player>().RPCKicked(player.GetComponent<NetworkIdentity>().connectionToClient);
    }

    [Server]
    public void BannedSERVER(string playerid)
    {
        GameObject player = GameObject.Find("P" + playerid);
        if (player == null)
            return;

        player.GetComponent<Player>().RPCBanned(player.GetComponent<NetworkIdentity>().connectionToClient);
    }

    /// <summary>
    /// Appends the localized kick notice to both channels. isKicked is set last, and from then on
    /// the RPCs and SendMessage ignore this client.
    /// </summary>
    public void Kicked()
    {
        string text = CanvasController.Localize("KickedFromMod");
        GlobalChatINP.text = "";

        GlobalChatMessages.Add(text + "\n");
        if (GlobalChatMessages.Count > 32)
            GlobalChatMessages.RemoveAt(0);

        for (int i = 0; i < GlobalChatMessages.Count; i++)
            GlobalChatINP.text += GlobalChatMessages[i];

        GlobalChatINP.MoveTextEnd(false);

        FleetChatINP.text = "";

        FleetChatMessages.Add(text + "\n");
        if (FleetChatMessages.Count > 32)
            FleetChatMessages.RemoveAt(0);

        for (int i = 0; i < FleetChatMessages.Count; i++)
            FleetChatINP.text += FleetChatMessages[i];

        FleetChatINP.MoveTextEnd(false);

        CanvasController.isKicked = true;
    }

    /// <summary>
    /// Same as Kicked but sets isBanned. Because the submit listener stays registered,
    /// SendMessage's own ban check is what blocks sending.
    /// </summary>
    public void Banned()
    {
        string text = CanvasController.Localize("BannedFromMod");
        GlobalChatINP.text = "";

        GlobalChatMessages.Add(text + "\n");
        if (GlobalChatMessages.Count > 32)
            GlobalChatMessages.RemoveAt(0);

        for (int i = 0; i < GlobalChatMessages.Count; i++)
            GlobalChatINP.text += GlobalChatMessages[i];

        GlobalChatINP.MoveTextEnd(false);

        FleetChatINP.text = "";

        FleetChatMessages.Add(text + "\n");
        if (FleetChatMessages.Count > 32)
            FleetChatMessages.RemoveAt(0);

        for (int i = 0; i < FleetChatMessages.Count; i++)
            FleetChatINP.text += FleetChatMessages[i];

        FleetChatINP.MoveTextEnd(false);

        CanvasController.isBanned = true;
    }

    /// <summary>
    /// Runs on clients when ChatActivity changes. The opened or closed notice goes only to the
    /// global buffer.
    /// </summary>
    public void ChatActivityHook(bool oldValue, bool newValue)
    {
        if(newValue == false)
        {
            string text = CanvasController.Localize("ChatClosed");
            GlobalChatINP.text = "";

            GlobalChatMessages.Add(text + "\n");
            if (GlobalChatMessages.Count > 32)
                GlobalChatMessages.RemoveAt(0);

            for (int i = 0; i < GlobalChatMessages.Count; i++)
                GlobalChatINP.text += GlobalChatMessages[i];

            GlobalChatINP.MoveTextEnd(false);
        }

        else
        {
            string text = CanvasController.Localize("ChatOpened");
            GlobalChatINP.text = "";

            GlobalChatMessages.Add(text + "\n");
            if (GlobalChatMessages.Count > 32)
                GlobalChatMessages.RemoveAt(0);

            for (int i = 0; i < GlobalChatMessages.Count; i++)
                GlobalChatINP.text += GlobalChatMessages[i];

            GlobalChatINP.MoveTextEnd(false);
        }
    }

    public void CloseChatClickPage()
    {
        ChatClickPageGO.SetActive(false);
    }

    [Server]
    public void MakeAnnouncementServer(string msg)
    {
        MakeAnnouncementServerRPC(msg);
    }

    [ClientRpc]
    public void MakeAnnouncementServerRPC(string msg)
    {
        AnnouncementServerTMP.text = CanvasController.Localize(msg);
        AnnouncementServerGO.SetActive(true);
    }

    /// <summary>
    /// Hides the announcement panel and clears its text.
    /// </summary>
    public void CloseAnnouncementServerGO()
    {
        AnnouncementServerGO.SetActive(false);
        AnnouncementServerTMP.text = "";
    }

    /// <summary>
    /// Uses the same "P" + id lookup as KickedSERVER but calls KickGameRPC on that player's
    /// connection.
    /// </summary>
    [Server]
    public void KickGameSERVER(string playerid)
    {
        GameObject player = GameObject.Find("P" + playerid);
        if (player == null)
            return;

        player.GetComponent<Player>().KickGameRPC(player.GetComponent<NetworkIdentity>().connectionToClient);
    }

    [Server]
    public void ClearChatSERVER()
    {
        ClearChatRPC();
    }

    [ClientRpc]
    public void ClearChatRPC()
    {
        if (CanvasController.isKicked || CanvasController.isBanned)
            return;

        GlobalChatINP.text = "";
        GlobalChatMessages.Clear();
    }

    // SyncVar accessors (what Mirror's weaver generates)
    public bool NetworkChatActivity { get => ChatActivity; set { if (ChatActivity == value) return; bool old = ChatActivity; ChatActivity = value; ChatActivityHook(old, value); } }
}
