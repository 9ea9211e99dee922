/*
 * Maintains a WebSocket connection to the ServerInfo address and turns incoming text into chat and
 * game actions. Start connects only in develop or batch mode, then calls PumpWS every 0.1 seconds
 * so queued socket events are dispatched. OnMessage decodes each message as UTF-8 and passes it to
 * ProcessTheMessage. Error and close events each schedule ReconnectWebSocket one second later,
 * which rebuilds the socket after CleanupWebSocket detaches the old one.
 */
using System;
using NativeWebSocket;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Text;
using System.Text.RegularExpressions;

public class WebSocketController : MonoBehaviour
{
    public CanvasController CanvasController;
    public ClientManager ClientManager;
    public ResetController ResetController;

   
    public WebSocket WebSocket;
    /// <summary>
    /// The handlers are kept in fields so that the exact same delegates can later be unsubscribed
    /// from the old socket.
    /// </summary>
    private WebSocketOpenEventHandler onOpenHandler;
    private WebSocketErrorEventHandler onErrorHandler;
    private WebSocketCloseEventHandler onCloseHandler;
    private WebSocketMessageEventHandler onMessageHandler;

    private void Start()
    {
      
        if (ClientManager.IsDevelop == true || Application.isBatchMode)
        // in Batch mod, main connection to server
        {
            InitializeWebSocket();
            // Polling starts after two seconds and then repeats every 0.1 seconds.
            InvokeRepeating("PumpWS", 2.0f, 0.1f);
        }
     
    }

    private void InitializeWebSocket()
    {
        CleanupWebSocket(); // Before creating a new connection, close any existing connections.

        WebSocket = new WebSocket(CanvasController.ServerInfo.ServerIp.Replace("http", "ws"));

        onErrorHandler = (e) =>
        {
            Debug.LogError("WebSocket Error: " + e);
            Invoke(nameof(ReconnectWebSocket), 1.0f);
        };

        onCloseHandler = (e) =>
        {
            Debug.LogWarning("WebSocket closed, reconnecting...");
            Invoke(nameof(ReconnectWebSocket), 1.0f);
        };

        onMessageHandler = (bytes) =>
        {
            var message = Encoding.UTF8.GetString(bytes);
            ProcessTheMessage(message);

        };

        onOpenHandler = () =>
        {
            Debug.Log("WebSocketController connected!");
        };
     

        WebSocket.OnOpen += onOpenHandler;
        WebSocket.OnError += onErrorHandler;
        WebSocket.OnClose += onCloseHandler;
        WebSocket.OnMessage += onMessageHandler;

        WebSocket.Connect();
    }

    /// <summary>
    /// Handlers are detached before Close, so closing the old socket does not queue another
    /// reconnect. The finally block clears the field even if cleanup throws, which leaves PumpWS
    /// and SendTheMessage with no socket.
    /// </summary>
    private void CleanupWebSocket()
    {
        if (WebSocket != null)
        {
            try
            {
                // Cleaning event handlers
                if (onOpenHandler != null) WebSocket.OnOpen -= onOpenHandler;
                if (onErrorHandler != null) WebSocket.OnError -= onErrorHandler;
                if (onCloseHandler != null) WebSocket.OnClose -= onCloseHandler;
                if (onMessageHandler != null) WebSocket.OnMessage -= onMessageHandler;

                // Close Active connections
                if (WebSocket.State == WebSocketState.Open || WebSocket.State == WebSocketState.Connecting)
                {
                   WebSocket.Close();
                }
            }
            
            catch (Exception e)
            {
                Debug.LogError("Error cleaning up WebSocket: " + e.Message);
            }
            finally
            {
                WebSocket = null;
            }
        }
    }
    private void ReconnectWebSocket()
    {
        InitializeWebSocket();
    }
    private void OnApplicationQuit()
    {
        // CancelInvoke with no arguments also cancels any ReconnectWebSocket still pending.
        CancelInvoke(); // Cancel repeating PumpWS
        CleanupWebSocket();
    }

    void PumpWS()
    {
      
     // The null-conditional call turns polling into a no-op while no socket exists.
     WebSocket?.DispatchMessageQueue();
         
 
    }

    /// <summary>
    /// Messages containing "[CM]:" go to chat moderation handling. Everything else is checked for
    /// the "[GAME]" reset, kick and ban markers, and unmatched text is ignored.
    /// </summary>
    void ProcessTheMessage(string message)
    {
        if (message.Contains("[CM]:"))
        {
           string changedMessage = RegexMessage(message);
            changedMessage = "<color=#FFFF00>" + changedMessage + "</color>";
            // Chat commands are checked on the reformatted text and return before anything is
            // echoed to chat.
            if (changedMessage.Contains("/CLOSECHAT"))
            {
                CanvasController.ChatController.NetworkChatActivity = false;
                return;
            }
            if (changedMessage.Contains("/OPENCHAT"))
            {
                CanvasController.ChatController.NetworkChatActivity = true;
                return;
            }
            if (changedMessage.Contains("/CLEARCHAT"))
            {
                CanvasController.ChatController.ClearChatSERVER();
                return;
            }

            CanvasController.ChatController.SendMessageRPC(changedMessage, true, false, "ADMINISTRATOR");
            string pattern = @"ID:(\d+)";
            // The ID is read from the original message because RegexMessage removes it. For
            // example, "[CM]: ID:42: Bob kicked" yields "42".
            string id = Regex.Match(message, pattern).Groups[1].Value;
            if (id == "") return;
            if (changedMessage.Contains("kicked")) 
            {
                CanvasController.ChatController.KickedSERVER(id);
                return;
            }

            if (changedMessage.Contains("banned"))
            {
                CanvasController.ChatController.BannedSERVER(id);
                return;
            }
        }
        else
        {
            if (message.Contains("[GAME]reset"))
            {
                // Only "[GAME]reset0" resets the game. Any other "[GAME]reset" text is shown as an
                // announcement instead.
                if (message.Contains("[GAME]reset0")) ResetController.ResetGame();
                   else CanvasController.ChatController.MakeAnnouncementServer(message);

                return;
            }

            if (message.Contains("[GAME]kick:"))
            {
                string pattern = @"kick:(\d+)";
                string id = Regex.Match(message, pattern).Groups[1].Value;
                
                if (id == "") return;
                CanvasController.ChatController.KickGameSERVER(id);
                return;
            }

            if (message.Contains("[GAME]ban:"))
            {
                string pattern = @"ban:(\d+)";
                string id = Regex.Match(message, pattern).Groups[1].Value;
                
                if (id == "") return;
                CanvasController.ChatController.KickGameSERVER(id); // KickGameSERVER is enough
                return;
            }
        }
      

    }

    /// <summary>
    /// If the socket is missing or not open, the message is silently dropped.
    /// </summary>
    public void SendTheMessage(string message)
    {
      

        if (WebSocket != null && WebSocket.State == WebSocketState.Open)
        {
            WebSocket.SendText(message);
        }
    }

    /// <summary>
    /// Removes the ID segment and adds "!" at the end. For example, "[CM]: ID:42: Bob kicked"
    /// becomes "[CM]: Bob kicked!". Input that does not match is returned unchanged.
    /// </summary>
    string RegexMessage(string input)
    {
        Match match = Regex.Match(input, @"^(?<prefix>.+?): ID:\d+: (?<username>.+?) (?<action>kicked|banned)");

        if (match.Success)
        {
            string prefix = match.Groups["prefix"].Value;
            string username = match.Groups["username"].Value;
            string action = match.Groups["action"].Value; // "kicked" or "banned"

            string newMessage = prefix + ": " + username + " " + action + "!";

            return newMessage;
        }
            return input;
    }
}
