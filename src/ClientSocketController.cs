/*
 * Keeps one reconnecting WebSocket connection for the client, queues outgoing action messages and
 * routes each reply to a callback registered under the same action name. Send only enqueues.
 * FlushQueue, started in Start, drains one queued message every 50 ms once the socket is open.
 * SendImmediate wraps each message as an action plus a camel-cased data object and registers its
 * callback. Incoming frames are raised when Update or PumpWS dispatch the socket's queue, and the
 * message handler matches them by action. Helpers decrypt AES payloads and test reply text for a
 * success flag.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NativeWebSocket;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Plain data holder for a player's profile and cumulative combat counters; nothing in this file
/// reads or fills it.
/// </summary>
public class Profile
{
    public int Id;
    public string Nickname;
    public string Design;
    public long Tp;
    public long Ep;
    public long Bp;
    public long KilledPlayer;
    public long KilledNpc;
    public long PlayerDamage;
    public long NpcDamage;
    public long TowerDamage;
    public long TotalDead;
    public string RegistrationDate;
}

/// <summary>
/// Carries a result string and a status string; the controller below does not use it.
/// </summary>
public class CodeResponse
{
    public string result;
    public string status;
}

public class ClientSocketController : MonoBehaviour
{
    public bool ShouldConnect = true;
    public CanvasController CanvasController;
    public ClientManager ClientManager;
    public WebSocket WebSocket;
    /// <summary>
    /// Holds at most one active callback per action, and the next reply with that action consumes
    /// it. Extra callbacks for the same action wait in waitingCallbacks in FIFO order, so the first
    /// reply goes to the earliest callback, the second reply to the next one, and so on.
    /// </summary>
    private Dictionary<string, Action<string>> actionCallbacks = new Dictionary<string, Action<string>>();
    private Dictionary<string, Queue<Action<string>>> waitingCallbacks = new Dictionary<string, Queue<Action<string>>>();

    private WebSocketOpenEventHandler onOpenHandler;
    private WebSocketErrorEventHandler onErrorHandler;
    private WebSocketCloseEventHandler onCloseHandler;
    private WebSocketMessageEventHandler onMessageHandler;

    private struct PendingMessage
    {
        public string action;
        public string datajson;
        public Action<string> callback;
    }

    /// <summary>
    /// Send fills this queue and only FlushQueue drains it; while the socket is closed, entries
    /// simply wait here.
    /// </summary>
    private Queue<PendingMessage> messageQueue = new Queue<PendingMessage>();
    public void InitializeWebSocket()
    {
        if (!ShouldConnect)
            return;

        // Removing the old socket's handlers before closing it keeps its close event from
        // scheduling yet another reconnect.
        CleanupWebSocket();

        WebSocket = new WebSocket(CanvasController.ServerInfo.ServerIp.Replace("http", "ws"));

        // Both the error and close handlers retry after one second through ReconnectWebSocket,
        // which rebuilds the socket from scratch.
        onErrorHandler = (string e) =>
        {
            if (Application.isBatchMode)
                Debug.LogError($"ClientSocketController Error: {e}");
            Invoke(nameof(ReconnectWebSocket), 1f);
        };

        onCloseHandler = (WebSocketCloseCode e) =>
        {
            if (Application.isBatchMode)
                Debug.LogWarning("ClientSocketController closed, reconnecting...");
            Invoke(nameof(ReconnectWebSocket), 1f);
        };

        onOpenHandler = () =>
        {
            if (Application.isBatchMode)
                Debug.Log("ClientSocketController connected!");
        };

        onMessageHandler = (bytes) =>
        {
            string message = Encoding.UTF8.GetString(bytes);
            try
            {
                WebSocketResponse response = JsonConvert.DeserializeObject<WebSocketResponse>(message);


                // The server pushes admin chat broadcasts without a matching request, so they
                // bypass the callback tables; channel "fleet" is passed as true and anything else
                // as false.
                if (response is { action: not null } && response.action == "chat_broadcast")
                {
                    BroadcastMessage broadcastMessage = JsonConvert.DeserializeObject<BroadcastMessage>(message);
                    if (broadcastMessage != null && broadcastMessage.data != null && !string.IsNullOrEmpty(broadcastMessage.data.text))
                    {
                        if (CanvasController != null && CanvasController.ChatController != null)
                        {
                            CanvasController.ChatController.DisplayAdminBroadcast(broadcastMessage.data.text, broadcastMessage.data.channel == "fleet");
                        }
                    }
                    return;
                }

                // The callback is removed after it runs and the next waiting one, if any, is
                // promoted, so a reply fires one callback. A null action that reaches this lookup
                // throws, and like a JSON error the message is then dropped by the empty catch.
                if (actionCallbacks.TryGetValue(response.action, out var call))
                {
                    call?.Invoke(message);
                    actionCallbacks.Remove(response.action);
                    if (waitingCallbacks.TryGetValue(response.action, out var next) && next.Count > 0)
                        actionCallbacks[response.action] = next.Dequeue();
                }
            }
            catch
            {
            }
        };

        WebSocket.OnOpen += onOpenHandler;
        WebSocket.OnError += onErrorHandler;
        WebSocket.OnClose += onCloseHandler;
        WebSocket.OnMessage += onMessageHandler;
        WebSocket.Connect();
    }

    /// <summary>
    /// Nothing is sent directly; the message waits for FlushQueue, so calls made before the
    /// connection opens are kept and later sent in order.
    /// </summary>
    public void Send(string action, string datajson, Action<string> callback = null)
    {
        messageQueue.Enqueue(new PendingMessage
        {
            action = action,
            datajson = datajson,
            callback = callback
        });
    }

    private void SendImmediate(string action, string datajson, Action<string> callback)
    {
        // Does nothing when the socket is not open; FlushQueue checks the state before dequeuing,
        // so a queued message is not lost here.
        if (WebSocket is { State: WebSocketState.Open })
        {
            Dictionary<string, object> dataObject = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(datajson))
            {
                Dictionary<string, object> parsedData = JsonConvert.DeserializeObject<Dictionary<string, object>>(datajson);

                foreach (KeyValuePair<string, object> kvp in parsedData)
                {
                    // Only the first letter of each top-level key is lowered, e.g. {"UserId":5}
                    // becomes {"userId":5}; nested keys keep their case.
                    string camelCaseKey = char.ToLowerInvariant(kvp.Key[0]) + kvp.Key.Substring(1);
                    dataObject[camelCaseKey] = kvp.Value;
                }
            }

            var fullMessage = new WebSocketMessage
            {
                action = action,
                data = dataObject
            };

            string fullMessageJson = JsonConvert.SerializeObject(fullMessage);

            // The callback is registered before sending, so a fast reply finds it. A request sent
            // without a callback still gets a reply, and that reply consumes whatever callback is
            // registered for the action.
            if (callback != null)
            {
                if (actionCallbacks.ContainsKey(action))
                {
                    if (!waitingCallbacks.TryGetValue(action, out var waiting))
                    {
                        waiting = new Queue<Action<string>>();
                        waitingCallbacks[action] = waiting;
                    }
                    waiting.Enqueue(callback);
                }
                else
                {
                    actionCallbacks[action] = callback;
                }
            }

            WebSocket.SendText(fullMessageJson);
        }
    }

    /// <summary>
    /// Runs as a fire-and-forget loop until isFlushing is cleared on quit and sends at most one
    /// message per 50 ms tick, so a backlog of 10 messages takes about half a second.
    /// </summary>
    private async void FlushQueue()
    {
        isFlushing = true;
        while (isFlushing)
        {
            if (WebSocket is { State: WebSocketState.Open } && messageQueue.Count > 0)
            {
                var msg = messageQueue.Dequeue();
                SendImmediate(msg.action, msg.datajson, msg.callback);
            }

            await Task.Delay(50); 
        }
    }

    private void CleanupWebSocket()
    {
        if (WebSocket != null)
        {
            try
            {
                if (onOpenHandler != null) WebSocket.OnOpen -= onOpenHandler;
                if (onErrorHandler != null) WebSocket.OnError -= onErrorHandler;
                if (onCloseHandler != null) WebSocket.OnClose -= onCloseHandler;
                if (onMessageHandler != null) WebSocket.OnMessage -= onMessageHandler;

                // Only open or connecting sockets are closed; the finally block drops the
                // reference even if unsubscribing or closing throws.
                if (WebSocket.State == WebSocketState.Open ||
                    WebSocket.State == WebSocketState.Connecting)
                {
                    WebSocket.Close();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error cleaning up WebSocket: " + ex.Message);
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
        isFlushing = false;
        CancelInvoke();
        CleanupWebSocket();
    }
    
    private void Start()
    {
        // Connects automatically only in batch mode or when ClientManager.IsDevelop is set;
        // otherwise Send keeps queueing until InitializeWebSocket is called. The flush loop and
        // the dispatch pump start either way.
        if (Application.isBatchMode || ClientManager.IsDevelop)
            InitializeWebSocket();

        FlushQueue();
        // PumpWS repeats the dispatch every 0.1 s, starting two seconds after Start.
        InvokeRepeating(nameof(PumpWS), 2, 0.1f);
    }

    private void Update()
    {
        // Received messages and socket events are raised from this call, so the handlers above run
        // on the main thread.
        WebSocket?.DispatchMessageQueue();
    }

    private void PumpWS()
    {
        WebSocket?.DispatchMessageQueue();
    }

    /// <summary>
    /// Decodes the base64 input and decrypts it with AES in CBC mode with PKCS7 padding, using a
    /// fixed key and IV built from UTF-8 strings, then returns the UTF-8 plaintext. Invalid base64
    /// or bad padding throws to the caller.
    /// </summary>
    public string DecryptMessage(string msg)
    {
        byte[] cipherText = Convert.FromBase64String(msg);
        byte[] key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
        byte[] iv = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");
        using Aes aes = Aes.Create();
        aes.Key = key;
        aes.IV = iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using ICryptoTransform decryptor = aes.CreateDecryptor();
        byte[] plainBytes = decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
        return Encoding.UTF8.GetString(plainBytes);
    }

    public bool CheckSuccess(string msg)
    {
        // Searches the text instead of parsing JSON: any "success": true anywhere in the string
        // counts, with optional whitespace after the colon, including inside nested objects.
        return Regex.IsMatch(msg, "\"success\":\\s*true");
    }

    /// <summary>
    /// Set by FlushQueue when it starts and cleared in OnApplicationQuit to end its loop.
    /// </summary>
    private bool isFlushing = false;
}
