// Stand-in for NativeWebSocket's WebSocket: a real client through ClientWebSocket, to loopback hosts only; its events wait in a queue that DispatchMessageQueue delivers on the caller's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public delegate void WebSocketOpenEventHandler();
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

    public enum WebSocketState { Connecting, Open, Closing, Closed }

    public enum WebSocketCloseCode
    {
        NotSet = 0, Normal = 1000, Away = 1001, ProtocolError = 1002, UnsupportedData = 1003, Undefined = 1004, NoStatus = 1005,
        Abnormal = 1006, InvalidData = 1007, PolicyViolation = 1008, TooBig = 1009, MandatoryExtension = 1010, ServerError = 1011, TlsHandshakeFailure = 1015
    }

    public class WebSocket
    {
        readonly Uri uri;
        readonly Dictionary<string, string> headers;
        readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();
        readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        ClientWebSocket socket;

        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        public WebSocket(string url, Dictionary<string, string> headers = null)
        {
            uri = new Uri(url);
            this.headers = headers ?? new Dictionary<string, string>();
        }

        public WebSocketState State
        {
            get
            {
                switch (socket?.State)
                {
                    case System.Net.WebSockets.WebSocketState.Connecting: return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open: return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived: return WebSocketState.Closing;
                    default: return WebSocketState.Closed;
                }
            }
        }

        public async Task Connect()
        {
            try
            {
                // A host that is not loopback fails here as an unreachable server. NativeWebSocket
                // connects to it.
                if (!uri.IsLoopback) throw new WebSocketException("Unable to connect to the remote server");
                socket = new ClientWebSocket();
                foreach (var h in headers) socket.Options.SetRequestHeader(h.Key, h.Value);
                await socket.ConnectAsync(uri, cts.Token).ConfigureAwait(false);
                // OnOpen, OnError and OnClose also wait for DispatchMessageQueue here.
                // NativeWebSocket raises them without the queue.
                events.Enqueue(() => OnOpen?.Invoke());
                await Receive().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                events.Enqueue(() => OnError?.Invoke(ex.Message));
                events.Enqueue(() => OnClose?.Invoke(WebSocketCloseCode.Abnormal));
            }
            finally
            {
                if (socket != null)
                {
                    cts.Cancel();
                    socket.Dispose();
                }
            }
        }

        async Task Receive()
        {
            var closeCode = WebSocketCloseCode.Abnormal;
            var buffer = new ArraySegment<byte>(new byte[8192]);
            try
            {
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    using var ms = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await socket.ReceiveAsync(buffer, cts.Token).ConfigureAwait(false);
                        ms.Write(buffer.Array, buffer.Offset, r.Count);
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await Close().ConfigureAwait(false);
                        closeCode = (WebSocketCloseCode)(int)(r.CloseStatus ?? WebSocketCloseStatus.Empty);
                        break;
                    }
                    byte[] data = ms.ToArray();
                    events.Enqueue(() => OnMessage?.Invoke(data));
                }
            }
            catch (Exception)
            {
                cts.Cancel();
            }
            finally
            {
                events.Enqueue(() => OnClose?.Invoke(closeCode));
            }
        }

        public Task SendText(string message) => Send(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);

        async Task Send(byte[] bytes, WebSocketMessageType type)
        {
            if (State != WebSocketState.Open) return;
            await sendLock.WaitAsync().ConfigureAwait(false);
            try { await socket.SendAsync(new ArraySegment<byte>(bytes), type, true, cts.Token).ConfigureAwait(false); }
            finally { sendLock.Release(); }
        }

        public async Task Close()
        {
            if (State == WebSocketState.Open)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cts.Token).ConfigureAwait(false);
        }

        public void DispatchMessageQueue()
        {
            while (events.TryDequeue(out var e)) e();
        }
    }
}
