// Stand-in for Unity's UnityWebRequest: real HTTP through HttpClient, to loopback hosts only (any other host fails at once as on a machine with no network).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly string url;
        readonly string method;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        volatile bool disposed;

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public int timeout;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            string full = url != null && !url.Contains("://") ? "http://" + url : url;
            if (!Uri.TryCreate(full, UriKind.Absolute, out Uri uri) || !uri.IsLoopback)
            {
                // The operation comes back already done here, while Unity never completes a
                // request inside SendWebRequest and reports even an unreachable host on a later
                // frame.
                Finish(op, Result.ConnectionError, "Cannot connect to destination host");
                return op;
            }
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Send(uri, op));
            return op;
        }

        async Task Send(Uri uri, UnityWebRequestAsyncOperation op)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), uri);
                if (uploadHandler != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    msg.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                }
                foreach (var h in headers)
                {
                    if (msg.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var resp = await client.SendAsync(msg, cts.Token);
                byte[] body = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                if (downloadHandler != null) downloadHandler.bytes = body;
                int code = (int)resp.StatusCode;
                if (code >= 400) Finish(op, Result.ProtocolError, $"HTTP/1.1 {code} {resp.ReasonPhrase}");
                else Finish(op, Result.Success, null);
            }
            catch (OperationCanceledException)
            {
                Finish(op, Result.ConnectionError, disposed ? "Request aborted" : "Request timeout");
            }
            catch (Exception)
            {
                Finish(op, Result.ConnectionError, "Cannot connect to destination host");
            }
        }

        void Finish(UnityWebRequestAsyncOperation op, Result r, string err)
        {
            error = err;
            result = r;
            Thread.MemoryBarrier();
            op.isDone = true;
        }

        public void Dispose()
        {
            disposed = true;
            if (result == Result.InProgress) cts.Cancel();
        }
    }

    /// <summary>
    /// Unity's UnityWebRequestAsyncOperation has a webRequest property leading back to its request;
    /// this one has no members of its own.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }

    public abstract class UploadHandler
    {
        internal byte[] data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class DownloadHandler
    {
        internal volatile byte[] bytes;
        public string text => bytes == null || bytes.Length == 0 ? "" : Encoding.UTF8.GetString(bytes);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
