// Stand-in for Unity's UnityWebRequest and download handlers, handed on to HttpClient on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] bytes;
        public virtual byte[] data => bytes;
        public virtual string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
        internal virtual async Task Receive(HttpContent content, CancellationToken ct) => bytes = await content.ReadAsByteArrayAsync(ct);
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// Stored but never read here; in Unity it decides whether the downloaded texture's pixels
        /// stay readable from script.
        /// </summary>
        readonly bool readable;
        Texture2D tex;
        public DownloadHandlerTexture() : this(false) { }
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }
        public Texture2D texture
        {
            get
            {
                if (tex == null && data != null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(data)) tex = t;
                }
                return tex;
            }
        }
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        public override byte[] data => null;
        public override string text => null;
        internal override async Task Receive(HttpContent content, CancellationToken ct)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            using var fs = File.Create(path);
            await content.CopyToAsync(fs, ct);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
        /// <summary>
        /// Only ever 0 or 1 in this stub, unlike Unity, which reports intermediate download
        /// progress.
        /// </summary>
        public override float progress => webRequest.isDone ? 1 : 0;
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        UnityWebRequestAsyncOperation op;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool isDone => done;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(Run);
            return op;
        }

        async Task Run()
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token);
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            try
            {
                using var req = new HttpRequestMessage(new HttpMethod(method), url);
                foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                responseCode = (long)resp.StatusCode;
                if (downloadHandler != null) await downloadHandler.Receive(resp.Content, cts.Token);
                if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is OperationCanceledException ? (cancel.IsCancellationRequested ? "Request aborted" : "Request timeout")
                    : e is HttpRequestException h ? (h.InnerException is SocketException { SocketErrorCode: SocketError.HostNotFound or SocketError.TryAgain or SocketError.NoData }
                        ? "Cannot resolve destination host" : "Cannot connect to destination host")
                    : e is UriFormatException || e is InvalidOperationException ? "Malformed URL" : e.Message;
            }
            done = true;
        }

        public void Abort() => cancel.Cancel();
        public void Dispose()
        {
            if (!done) cancel.Cancel();
            downloadHandler?.Dispose();
        }
    }
}
