// Stand-in for the game's backend server: HTTP and the WebSocket on 127.0.0.1, data in memory, admin lines from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend;

sealed class Conn
{
    public int Number;
    public WebSocket Socket;
    public readonly SemaphoreSlim SendLock = new(1, 1);
    public bool IsJson;   // sent an {"action": ...} frame: ClientSocketController's socket, else WebSocketController's plain-text one
    public int PlayerId;  // set by a successful player_data
}

static class Program
{
    const string Usage = "usage: Backend [--port N] [--version TEXT] [--code NAME=Gold:100,Pearl:5]... [--announcement TEXT]...\n"
        + "standard input: each line goes to every plain-text socket (e.g. [CM]:text, [GAME]kick:5, [GAME]reset0);\n"
        + "'chat_broadcast global|fleet TEXT' pushes chat_broadcast to every action socket.";

    static Store store;
    static readonly ConcurrentDictionary<Conn, byte> conns = new();
    static int connCount;

    static async Task<int> Main(string[] args)
    {
        int port = 8080;
        string version = "1.0";
        var codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var announcements = new List<string>();
        for (int i = 0; i < args.Length; i += 2)
        {
            string option = args[i], value = i + 1 < args.Length ? args[i + 1] : null;
            if (option == "--port" && int.TryParse(value, out int p)) port = p;
            else if (option == "--version" && value != null) version = value;
            else if (option == "--code" && value != null && value.IndexOf('=') > 0) codes[value[..value.IndexOf('=')]] = value[(value.IndexOf('=') + 1)..];
            else if (option == "--announcement" && value != null) announcements.Add(value);
            else
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
        }

        store = new Store(version, codes, announcements);
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        Log($"backend stand-in on http://127.0.0.1:{port}/ and ws://127.0.0.1:{port}/ (version {version}, {codes.Count} gift code(s))");
        _ = Task.Run(ReadAdminLines);

        while (true)
        {
            var context = await listener.GetContextAsync();
            _ = Task.Run(() => Serve(context));
        }
    }

    static void Log(string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss} {text}");

    static async Task Serve(HttpListenerContext context)
    {
        try
        {
            if (context.Request.IsWebSocketRequest)
            {
                await ServeSocket(context);
                return;
            }

            string method = context.Request.HttpMethod, path = context.Request.Url.AbsolutePath.TrimEnd('/');
            string body = await new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
            JObject data = null;
            try { data = body.Trim() == "" ? new JObject() : JObject.Parse(body); } catch (JsonException) { }

            int status;
            JObject reply;
            lock (store)
            {
                (status, reply) = (method, path) switch
                {
                    ("GET", "/version") => (200, new JObject
                    {
                        ["Online"] = conns.Keys.Where(c => c.PlayerId > 0).Select(c => c.PlayerId).Distinct().Count().ToString(),
                        ["Version"] = store.Version,
                        ["Total"] = store.Total.ToString(),
                    }),
                    ("GET", "/api/announcements") => (200, store.Announcements()),
                    ("POST", _) when data == null => (400, new JObject { ["error"] = "Bad JSON!" }),
                    ("POST", "/api/player/register") => store.Register(data),
                    ("POST", "/api/chat/message") => ChatMessage(data),
                    _ => (404, new JObject { ["error"] = "Not found" }),
                };
            }
            Log($"HTTP {method} {path} -> {status} {(reply["error"] != null ? reply["error"] : "")}");

            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
        catch (Exception e)
        {
            Log("error: " + e.Message);
        }
    }

    // ChatController.SendChatHttpCoroutine: {playerId, playerName, fleet, channel, message}.
    static (int, JObject) ChatMessage(JObject d)
    {
        store.AddChat("http", (string)d["channel"], (string)d["playerId"], (string)d["playerName"], (string)d["fleet"], (string)d["message"]);
        return (200, new JObject { ["success"] = true });
    }

    static async Task ServeSocket(HttpListenerContext context)
    {
        var socketContext = await context.AcceptWebSocketAsync(null);
        var conn = new Conn { Number = Interlocked.Increment(ref connCount), Socket = socketContext.WebSocket };
        conns[conn] = 0;
        Log($"WS #{conn.Number} connected");
        try
        {
            var buffer = new byte[16384];
            while (conn.Socket.State == WebSocketState.Open)
            {
                using var frame = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await conn.Socket.ReceiveAsync(buffer, CancellationToken.None);
                    frame.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await conn.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                await OnFrame(conn, Encoding.UTF8.GetString(frame.ToArray()));
            }
        }
        catch (Exception e) when (e is WebSocketException or HttpListenerException or ObjectDisposedException)
        {
        }
        finally
        {
            conns.TryRemove(conn, out _);
            conn.Socket.Dispose();
            Log($"WS #{conn.Number} closed");
        }
    }

    static async Task OnFrame(Conn conn, string text)
    {
        JObject message = null;
        if (text.TrimStart().StartsWith('{'))
            try { message = JObject.Parse(text); } catch (JsonException) { }
        string action = (string)message?["action"];
        if (string.IsNullOrEmpty(action))
        {
            await OnPlainLine(conn, text);
            return;
        }

        conn.IsJson = true;
        Reply reply;
        lock (store)
        {
            try { reply = store.Handle(action, message["data"] as JObject ?? new JObject()); }
            catch (Exception e) { reply = Reply.Fail("Bad request: " + e.Message); }
        }
        if (action == "player_data" && reply.Success) conn.PlayerId = (int)reply.Data["Id"];
        Log($"WS #{conn.Number} {action} -> {(reply.Success ? "success" : "failed: " + reply.Error)}");

        await Send(conn, new JObject
        {
            ["action"] = action, ["success"] = reply.Success, ["data"] = reply.Data, ["error"] = reply.Error,
            ["message"] = reply.Success ? "OK" : reply.Error,
        }.ToString(Formatting.None));
    }

    // WebSocketController's socket: a chat line "[global]:id:name: text" or "[fleet]:..." goes to the other plain-text sockets.
    static async Task OnPlainLine(Conn conn, string text)
    {
        var chat = Regex.Match(text, @"^\[(global|fleet)\]:(\d+):([^:]*): (.*)$", RegexOptions.Singleline);
        if (chat.Success)
            lock (store) store.AddChat("socket", chat.Groups[1].Value, chat.Groups[2].Value, chat.Groups[3].Value, "", chat.Groups[4].Value);
        var others = conns.Keys.Where(c => c != conn && !c.IsJson).ToList();
        Log($"WS #{conn.Number} line to {others.Count} socket(s): {text}");
        foreach (var other in others) await Send(other, text);
    }

    static async Task ReadAdminLines()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "") continue;
            var broadcast = Regex.Match(line, @"^chat_broadcast (global|fleet) (.+)$");
            if (broadcast.Success)
            {
                string channel = broadcast.Groups[1].Value, text = broadcast.Groups[2].Value;
                lock (store) store.AddChat("admin", channel, "", "ADMINISTRATOR", "", text);
                string push = new JObject
                {
                    ["action"] = "chat_broadcast", ["success"] = true,
                    ["data"] = new JObject { ["text"] = text, ["channel"] = channel, ["sender"] = "ADMINISTRATOR" },
                }.ToString(Formatting.None);
                var sockets = conns.Keys.Where(c => c.IsJson).ToList();
                foreach (var c in sockets) await Send(c, push);
                Log($"chat_broadcast to {sockets.Count} socket(s): {text}");
                continue;
            }
            var targets = conns.Keys.Where(c => !c.IsJson).ToList();
            foreach (var c in targets) await Send(c, line);
            Log($"admin line to {targets.Count} socket(s): {line}");
        }
    }

    static async Task Send(Conn conn, string text)
    {
        await conn.SendLock.WaitAsync();
        try
        {
            await conn.Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException or InvalidOperationException)
        {
        }
        finally
        {
            conn.SendLock.Release();
        }
    }
}
